/*
 * Lifecycle hooks that a page view model exposes for initialization, activation, deactivation and
 * closing.
 */
namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IPageViewModel
    {
        void Initialize();

        void Activated();

        void Deactivated();

        void Closing();
    }
}
