/*
 * Exposes a read-only message together with its caption.
 */
namespace Zalretec.KMM.Model.Exceptions
{
    public interface IMessageException
    {
        string Message { get; }
        string Caption { get; }
    }
}
