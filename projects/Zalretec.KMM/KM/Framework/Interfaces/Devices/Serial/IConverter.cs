/*
 * Non-generic converter contract: an enumerable serial communicator with a count and an
 * UpdateDrives call reporting success.
 */
namespace Zalretec.KM.Framework.Interfaces.Devices.Serial
{
	using System.Collections;
	using Zalretec.KM.Framework.Interfaces.Devices.Bus;

	public interface IConverter : ISerialCommunicator, IEnumerable
	{
		int Count { get; }

		bool UpdateDrives();
	}
}
