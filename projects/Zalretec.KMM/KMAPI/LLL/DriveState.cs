/*
 * Names two drive modes, Idle and Polling; default(DriveState) is Idle.
 */
namespace Zalretec.KMAPI.LLL
{
    public enum DriveState
    {
        Idle,
        Polling,
    }
}
