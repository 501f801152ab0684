namespace Zalretec.KM.Framework.Interfaces
{
	using System;
	using Motors;

	/// <summary>
	/// Repeats IArticle's members under DriveUnit-prefixed names instead of inheriting it. One
	/// class can then also implement IArticle without member name clashes. Motor returns an IMotor,
	/// which carries its own article data and datasheet link.
	/// </summary>
	public interface IDriveUnit
	{
		/// <summary>
		/// Gets the drive unit article number.
		/// </summary>
		/// <value>
		/// The drive unit article number.
		/// </value>
		int DriveUnitArticleNumber { get; }

		/// <summary>
		/// Gets the drive unit article index.
		/// </summary>
		/// <value>
		/// The drive unit article index.
		/// </value>
		byte DriveUnitArticleIndex { get; }

		/// <summary>
		/// Gets the drive unit article designation.
		/// </summary>
		/// <value>
		/// The drive unit article designation.
		/// </value>
		string DriveUnitArticleDesignation { get; }

		/// <summary>
		/// Gets the drive unit article description.
		/// </summary>
		/// <value>
		/// The drive unit article description.
		/// </value>
		string DriveUnitArticleDescription { get; }

		/// <summary>
		/// Gets the name of the drive unit product.
		/// </summary>
		/// <value>
		/// The name of the drive unit product.
		/// </value>
		string DriveUnitProductName { get; }

		/// <summary>
		/// Gets the drive unit datasheet link.
		/// </summary>
		/// <value>
		/// The drive unit datasheet link.
		/// </value>
		Uri DriveUnitDatasheetLink { get; }

		/// <summary>
		/// Gets the motor.
		/// </summary>
		/// <value>
		/// The motor.
		/// </value>
		IMotor Motor { get; }
	}
}
