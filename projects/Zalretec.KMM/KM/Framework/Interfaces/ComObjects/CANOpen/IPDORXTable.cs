namespace Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen
{
	/// <summary>
	/// A receive process data object table.
	/// </summary>
	public interface IPDORXTable
	{
	}
}
