/*
 * Byte-sized access modes, each tagged with a short Description text. The last three names are
 * aliases that reuse the values of earlier members.
 */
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

		[Description("WO")]
		WriteOnly,

		[Description("NA")]
		NA,

		[Description("Visible")]
		Visible,

		[Description("RO")]
		RO = ReadOnly,

		[Description("RW")]
		VisibleRW = ReadWrite,

		[Description("RWP")]
		WriteProtectedByPIN = ReadWriteProtected,
	}
}
