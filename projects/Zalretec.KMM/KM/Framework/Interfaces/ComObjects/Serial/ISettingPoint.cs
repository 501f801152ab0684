/*
 * Contract for one device setting addressed by index and optional subindex. It carries data type,
 * unit, access mode, the last device value with its timestamp, a reset flag and a factory-setting
 * column name. Update returns a value and Write takes an unsigned value.
 */
namespace Zalretec.KM.Framework.Interfaces.ComObjects.Serial
{
	using System;
	using Zalretec.KM.Framework.Enumerations;

	public interface ISettingPoint
	{
		string Name { get; }

		int Index { get; }

		int? SubIndex { get; }

		DataType DataType { get; }

		string Unit { get; }

		AccessType Access { get; }

		DateTime Timestamp { get; }

		UInt32 DeviceValue { get; }

		bool NeedsReset { get; }

		string FactorySettingColumn { get; }

		KMMTag? KMMTag { get; }

		UInt32 Update();
		void Write(uint value);
	}
}
