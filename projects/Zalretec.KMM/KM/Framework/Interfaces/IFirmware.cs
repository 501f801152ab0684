namespace Zalretec.KM.Framework.Interfaces
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// AvailableFWVersions is keyed by Version, so it holds at most one entry per version.
	/// IComparable lets firmware be sorted, and implementations decide the order.
	/// </summary>
	public interface IFirmware : IArticle, IComparable<IFirmware>
	{
		/// <summary>
		/// Gets the version.
		/// </summary>
		/// <value>
		/// The version.
		/// </value>
		Version Version { get; }

		/// <summary>
		/// Gets the available fw versions.
		/// </summary>
		/// <value>
		/// The available fw versions.
		/// </value>
		Dictionary<Version, string> AvailableFWVersions { get; }

		/// <summary>
		/// Gets the processor.
		/// </summary>
		/// <value>
		/// The processor.
		/// </value>
		string Processor { get; }

		/// <summary>
		/// Gets the linker script.
		/// </summary>
		/// <value>
		/// The linker script.
		/// </value>
		string LinkerScript { get; }
	}
}
