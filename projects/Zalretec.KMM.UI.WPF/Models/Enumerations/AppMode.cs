/*
 * Three application modes with explicit values: User 0, Expert 1, Admin 2.
 */
namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    public enum AppMode
    {
        User = 0x00,

        Expert = 0x01,

        Admin = 0x02
    }
}
