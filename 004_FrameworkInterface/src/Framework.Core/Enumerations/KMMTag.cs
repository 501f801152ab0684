namespace Zalretec.KM.Framework.Enumerations
{
	public enum KMMTag
	{
		// General Infos
		HWArticleNumber = 0,
		SerialNumber,
		DUArticleNumber,

		// Status / Error
		Status,
		Error,

		// Measurements
		Temperature,
		Position,

		// Commands
		ResetCommand,
		HomingCommand,
		RotateCommand,
		GoToPositionCommand,
		ReadConfigurationCommand,
		WriteConfigurationCommand,
		StoreConfigurationCommand,

		// Units
		PositioningUnit,

		// Sequence
		SequenceReadCommand,
		SequenceWriteCommand,
		SequenceVersion,
		SequenceDescriptionPart1,
		SequenceDescriptionPart2,
		SequenceDescription,

		// Drive Stuff
		ResetFiltersCommand,

		// CAN Stuff
		CANOpenGetNodes,
		CANOpenDeleteNodesCommand,
		SDOReadCommand,
		SDOWriteCommand,

		//Safety Parameters
		TotalRuntime,
		ErrorCounter,

		//Infos
		AnalogInput,

		//Commands
		DigitalInput,
		DigitalInputs,
		HomingTimeout,
		HomingSpeed,
		ChangeNMTStateCommand,
		ReadNMTStateCommand,
	}
}
