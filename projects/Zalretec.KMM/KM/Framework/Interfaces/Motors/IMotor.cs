namespace Zalretec.KM.Framework.Interfaces.Motors
{
	using System;

	/// <summary>
	/// The types carry no units. RatedCurrent and both maximum speeds are ints, while inductance,
	/// resistance and gear factor are floats. DatasheetLink here belongs to the motor and is
	/// separate from a communicator's link.
	/// </summary>
	public interface IMotor : IArticle
	{
		/// <summary>
		/// Gets the rated current.
		/// </summary>
		/// <value>
		/// The rated current.
		/// </value>
		int RatedCurrent { get; }

		/// <summary>
		/// Gets the inductance.
		/// </summary>
		/// <value>
		/// The inductance.
		/// </value>
		float Inductance { get; }

		/// <summary>
		/// Gets the resistance.
		/// </summary>
		/// <value>
		/// The resistance.
		/// </value>
		float Resistance { get; }

		/// <summary>
		/// Gets the gear factor.
		/// </summary>
		/// <value>
		/// The gear factor.
		/// </value>
		float GearFactor { get; }

		/// <summary>
		/// Gets the maximum speed voltage mode.
		/// </summary>
		/// <value>
		/// The maximum speed voltage mode.
		/// </value>
		int MaxSpeedVoltageMode { get; }

		/// <summary>
		/// Gets the maximum speed current mode.
		/// </summary>
		/// <value>
		/// The maximum speed current mode.
		/// </value>
		int MaxSpeedCurrentMode { get; }

		/// <summary>
		/// Gets the miscellaneous motor information
		/// f.e. for user hints
		/// </summary>
		string Information { get; }

		/// <summary>
		///  Gets the link for the motor datasheet.
		/// </summary>
		Uri DatasheetLink { get; }

	}
}
