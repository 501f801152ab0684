namespace Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen
{
	/// <summary>
	/// A transmit process data object table.
	/// </summary>
	public interface IPDOTXTable
	{
	}
}
