/*
 * Three visibility choices with implicit values: None 0, Identifier 1, SelectedDevice 2.
 */
namespace Zalretec.KMM.UI.WPF.Models.Enumerations
{
    public enum PropertyVisibility
    {
        None,

        Identifier,

        SelectedDevice
    }
}
