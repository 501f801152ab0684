/*
 * Enumerable collection of setting points with a count and read and write capability flags.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System.Collections.Generic;

	public interface ISettingsTable : IEnumerable<ISettingPoint>
	{
		int Count { get; }

		bool CanRead { get; }

		bool CanWrite { get; }
	}
}
