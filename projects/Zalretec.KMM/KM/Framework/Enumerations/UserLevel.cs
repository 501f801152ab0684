/*
 * Flag bits for user roles and extra rights that can be combined with bitwise OR. All is ~0, so it
 * sets every bit of the int.
 */
namespace Zalretec.KM.Framework.Enumerations
{
	using System;

	[Flags]
	public enum UserLevel
	{
		None = 0x0000,

		Standard = 0x0001,
		Maintainer = 0x0002,
		Expert = 0x0004,

		Admin = 0x0080,

		FastLog1 = 0x0100,

		FastLog2 = 0x0200,

		Identifier = 0x0400,

		Reserved0 = 0x1000,
		Reserved1 = 0x2000,
		Reserved2 = 0x4000,
		Reserved3 = 0x8000,

		All = ~0x0000,

		Invalid = 0x0008,
		CustomerService = 0x0010,
		Engineering = 0x0020,
		Production = 0x0040,
	}
}
