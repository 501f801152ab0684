/*
 * Contract for one value in a serial table: name, byte size, CLR type, decoded and raw value,
 * unit, factor, formula, visibility and required user level.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System;
	using Zalretec.KM.Framework.Enumerations;

	public interface IDataPoint
	{
		string Name { get; }

		byte Size { get; }

		Type Type { get; }

		object Value { get; }

		string Unit { get; }

		bool Show { get; }

		string ParamID { get; }

		double Factor { get; }

		string Formula { get; }

		KMMTag? KMMTag { get; }

		UserLevel UserLevel { get; }

		byte[] RawValue { get; }
	}
}
