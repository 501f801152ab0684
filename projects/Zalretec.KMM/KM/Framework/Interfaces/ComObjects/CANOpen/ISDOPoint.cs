/*
 * Contract for one CANopen SDO entry. It covers index, name, size, data type, access mode, scaling
 * factor, unit and description, along with the last value and its timestamp. It also has an
 * optional code-to-text list, and Update and Write operations that report success as bool.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen
{
	using System;
	using System.Collections.Generic;
	using Zalretec.KM.Framework.Enumerations;

	public interface ISDOPoint
	{
		byte Index { get; }

		string Name { get; }

		byte Size { get; }

		DateTime Timestamp { get; }

		DataType Type { get; }
		AccessType Access { get; }

		float Factor { get; }

		string Unit { get; }

		string Description { get; }

		long Value { get; }

		Dictionary<int, string> List { get; }

		KMMTag? KMMTag { get; }

		bool Update();
		bool Write(Int32 value);
		bool Write(UInt32 value);
	}
}
