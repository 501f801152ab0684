/*
 * Groups SDO points under one 16-bit index with a name and description.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen
{
	using System.Collections.Generic;

	public interface ISDOTable
	{
		ushort Index { get; }

		string Name { get; }

		string Description { get; }

		IEnumerable<ISDOPoint> Points { get; }
	}
}
