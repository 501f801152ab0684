namespace Zalretec.KM.Framework.Interfaces.Motors
{
	/// <summary>
	/// Listing IArticle again adds nothing, since IMotor already inherits it. All four added values
	/// are read-only.
	/// </summary>
	public interface IStepperMotor : IMotor, IArticle
	{
		/// <summary>
		/// Gets the holding torque.
		/// </summary>
		/// <value>
		/// The holding torque.
		/// </value>
		float HoldingTorque { get; }

		/// <summary>
		/// Gets the size of the step.
		/// </summary>
		/// <value>
		/// The size of the step.
		/// </value>
		float StepSize { get; }

		/// <summary>
		/// Gets the motor constant.
		/// </summary>
		/// <value>
		/// The motor constant.
		/// </value>
		float MotorConstant { get; }

		/// <summary>
		/// Gets a value indicating whether [linear motor].
		/// </summary>
		/// <value>
		///   <c>true</c> if [linear motor]; otherwise, <c>false</c>.
		/// </value>
		bool LinearMotor { get; }
	}
}
