/*
 * Named CAN status-word states, each with a display description. The values are set explicitly and
 * are not in sequence.
 */
using System.ComponentModel;

namespace Zalretec.KMM.Model.Enumerations
{
    public enum CanStatusWordStates
    {
        /// <summary>
        /// This member has no initializer, so it is 0.
        /// </summary>
        [Description("Not Ready To Switch On")] NotReadyToSwitchOn,
        [Description("Switch On Disabled")] SwitchOnDisabled = 64,
        [Description("Ready To Switch On")] ReadyToSwitchOn = 33,
        [Description("Switched On")] SwitchedOn = 35,
        [Description("Operation Enabled")] OperationEnabled = 39,
        [Description("Quick Stop Active")] QuickStopActive = 7,
        [Description("Fault Reaction Active")] FaultReactionActive = 15,
        [Description("Fault")] Fault = 8,
    }
}
