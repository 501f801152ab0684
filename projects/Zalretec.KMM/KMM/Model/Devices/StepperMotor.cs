/*
 * Extends the motor data with stepper values: holding torque, step size, motor constant and a flag
 * for linear motors.
 */
using Zalretec.KM.Framework.Interfaces.Motors;

namespace Zalretec.KMM.Model.Devices
{
    public class StepperMotor : Motor, IStepperMotor
    {
        #region Constructors

        public StepperMotor()
        {

        }
        #endregion
        #region Properties

        public float HoldingTorque { get; set; }
        public float StepSize { get; set; }
        public float MotorConstant { get; set; }

        public bool LinearMotor { get; set; }

        #endregion

    }
}
