/*
 * Named tags for device values, commands and descriptions. Only the first member has an explicit
 * number, 0, and every later member without one takes the previous value plus one. The names after
 * the "Names used by the device descriptions" comment follow the same running count. The two final
 * aliases reuse the values of existing command members instead of taking new numbers.
 */
namespace Zalretec.KM.Framework.Enumerations
{
	public enum KMMTag
	{
		// General Infos
		HWArticleNumber = 0,
		/// <summary>
		/// From here each member is numbered implicitly, for example SerialNumber is 1 and
		/// DUArticleNumber is 2. Inserting, removing or reordering a member therefore shifts the
		/// numeric value of every member below it.
		/// </summary>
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

		// Names used by the device descriptions and the program
		AnalogInputValue0,
		AnalogInputs,
		AxisMoveTo,
		AxisMoveToPosition,
		CAN_BITRATE,
		ChangeBitrate,
		ClassTag,
		CmdChangeNMTState,
		CmdCheckNMTState,
		CmdReadFunctionDesc,
		CmdReadFunctionName,
		CmdReadProcDesc,
		CmdReadSequenceHeader,
		CmdReset,
		CmdStoreParameter,
		CommandTable,
		CriticalFailures,
		CurrentPos,
		CurrentPosition,
		CurrentStateOfController,
		DevRuntime,
		DevTemperature,
		DeviceStatus,
		DgtlInMoveBreakPoint,
		DgtlInMoveTrackingError,
		DgtlOutMoveHome,
		DgtlOutMoveInt,
		DgtlOutMoveProgress,
		DgtlOutMoveStatus,
		DgtlOutRotate,
		DigitalInputState,
		DriveUnitSequenceHeader,
		DriveUnitSequenceReset,
		DriveUnitSequenceStoreFlash,
		DriveUnitSetting,
		ErrorCounters,
		ErrorStatus,
		ErrorWord,
		Errors,
		ExtraBitrate,
		HardwareVersion,
		HomingOnSwitch,
		NMTCommandGet,
		NMTCommandUpdate,
		ReadValue,
		Reset,
		ResetFilters,
		ResetToDefault,
		Resolution,
		RunTime,
		SequenceHeaderFirstPart,
		SequenceHeaderSecondPart,
		SequenceHeaderVersion,
		StallTimeout,
		Store,
		StoreDevParameters,
		StoredProgram,
		StoredProgramVersion,
		SubIndex,
		SuppInteractions,
		SupplyVoltage,
		TempPar,
		Timestamp,
		UsagePar,
		WriteValue,
		/// <summary>
		/// SDOREAD and SDOWRITE share the values of SDOReadCommand and SDOWriteCommand. Converting
		/// such a value back to a name with ToString may therefore give either spelling.
		/// </summary>
		SDOREAD = SDOReadCommand,
		SDOWRITE = SDOWriteCommand,
	}
}
