/*
 * Describes a drive unit as the WPF views show it, built on the controller board view and the
 * framework IDriveUnit. It adds release states, the current position with its unit text, datasheet
 * commands and movement and homing calls.
 */
using Zalretec.KMM.UI.WPF.Models.Enumerations;

namespace Zalretec.KMM.UI.WPF.Interfaces
{
    public interface IVisualDriveSystem : IVisualControllerBoard, Zalretec.KM.Framework.Interfaces.IDriveUnit
    {
        bool IsMotorReleased { get; }

        bool IsDriveUnitReleased { get; }

        bool CanRotate { get; }

        bool CanGoToPosition { get; }

        bool CanHoming { get; }

        double CurrentPosition { get; }

        string CurrentPositionString { get; }

        string PositioningUnitString { get; }

        System.Windows.Input.ICommand OpenMotorDatasheetCommand { get; }

        System.Windows.Input.ICommand OpenDriveSystemDatasheetCommand { get; }

        void Rotate(float speedRpm);

        void GoToPosition(float position);

        void SaveHomePosition();

        /// <summary>
        /// Speed is an sbyte from -128 to 127, timeout a ushort from 0 to 65535 and torque a byte
        /// from 0 to 255.
        /// </summary>
        void StartHomingOnStall(sbyte speed, ushort timeout, byte torque);

        void StartHomingOnInput(sbyte speed, ushort timeout, byte input, HomingMode mode);
    }
}
