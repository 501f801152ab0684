namespace Zalretec.KM.Framework.Enumerations
{
	using System.ComponentModel;

	public enum AccessType : byte
	{
		[Description("RO")]
		ReadOnly,

		[Description("RWP")]
		ReadWriteProtected,

		[Description("RW")]
		ReadWrite,
	}
}
