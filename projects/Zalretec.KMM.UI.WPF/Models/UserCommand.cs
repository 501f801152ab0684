/*
 * Plain value holding one user-entered command's fields. Because it is a struct, assignment copies
 * it, so editing a copy leaves the stored one unchanged.
 */
namespace Zalretec.KMM.UI.WPF.Models
{
    public struct UserCommand
    {
        public bool IsCANopenUserCommand { get; set; }
        public bool IsSdoReadCommand { get; set; }
        public string Command { get; set; }
        public int Index { get; set; }
        public int Subid { get; set; }
        public int Length { get; set; }
        public int Value { get; set; }
        public string Note { get; set; }
    }
}
