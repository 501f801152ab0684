namespace Zalretec.KM.Framework.Interfaces.Devices
{
	using System;
	using Zalretec.KM.Framework.Enumerations;
	using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;

	/// <summary>
	/// Extends IArticle with firmware, bootloader, bus, datasheet and settings data. As an
	/// IDisposable, instances need Dispose or a using block. SerialNumber is a uint, so it is never
	/// negative.
	/// </summary>
	public interface ICommunicator : IArticle, IDisposable
	{
		/// <summary>
		/// Get the Serial Number
		/// </summary>
		uint SerialNumber { get; }

		/// <summary>
		/// Gets the firmware.
		/// </summary>
		/// <value>
		/// The firmware.
		/// </value>
		IFirmware Firmware { get; }

		/// <summary>
		/// Gets the bootloader.
		/// </summary>
		/// <value>
		/// The bootloader.
		/// </value>
		IBootloader Bootloader { get; }

		/// <summary>
		/// Gets the bus.
		/// </summary>
		/// <value>
		/// The bus.
		/// </value>
		BusDefinition Bus { get; }

		/// <summary>
		/// Gets the datasheet link.
		/// </summary>
		/// <value>
		/// The datasheet link.
		/// </value>
		Uri DatasheetLink { get; }

		/// <summary>
		/// Gets the settings.
		/// </summary>
		/// <value>
		/// The settings.
		/// </value>
		ISettingsTable Settings { get; }
	}
}
