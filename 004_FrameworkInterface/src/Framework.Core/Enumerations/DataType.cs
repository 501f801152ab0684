namespace Zalretec.KM.Framework.Enumerations
{
	public enum DataType : byte
	{
		SI_8 = 0,
		UI_8 = 1,
		SI_16 = 2,
		UI_16 = 3,
		SI_32 = 4,
		UI_32 = 5,
		SI_64 = 6,
		UI_64 = 7,
		STR_X = 8,
		ENU = 9,
		BF_8 = 10,
		BF_16 = 11,
		BF_32 = 12,
		BF_64 = 13,
	}
}
