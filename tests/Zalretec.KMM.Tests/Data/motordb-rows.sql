-- Test rows of the motor database (schema: projects/Zalretec.KMM/KMM/MotorDB/MySQL/MotorDB.sql), loaded by tests/db.sh start.
-- The simulated K17a: firmware 190082 v1.2.3, controller board 100401.001, drive system 100386.000.
-- Controller board 100402.000 has a motor driver without micro step data.

INSERT INTO DatasetStates (ID, Designation, Released) VALUES
    (1, 'Released', 1),
    (2, 'In work', 0);

INSERT INTO Bootloaders (ID, Designation, FileName) VALUES
    (1, 'Bootloader RS232', 'BootloaderRS232_190092.exe');

INSERT INTO CommunicationInterfaces (ID, Designation, ProtocolLink) VALUES
    (1, 'RS232', 'https://www.product.example/downloads/KM-RS232-Protocol.pdf');

-- Micro step masks: 0x1FF = full step .. 1/256 step (MicroSteps 0..8).
INSERT INTO MotorDrivers (ID, Designation, MicrostepsVoltageMode, MicroStepsCurrentMode) VALUES
    (1, 'TMC2209', 511, 0),
    (2, 'Driver without data', 0, 0);

INSERT INTO SequenceSnippets (ID, AnalogInputValueConverted) VALUES
    (1, '((stAppCSPS.SPSUserVar.KxxFlexUser.K17a.u16_Ain0to24_8d86mVpE * 2269) >> 8)');

-- IO types: 2 = analog/digital in 0..24 V, 4 = digital in, 256 = digital out 24 V, 0 = none.
INSERT INTO ControllerBoards (ID, ArticleNumber, ArticleIndex, Designation, Description, ProductName, DataState,
        UserInterface, Bootloader, MotorDriver, MicroController, RatedVoltage, MinVoltage, MaxVoltage, RatedCurrent,
        IO1, IO2, IO3, IO4, IO5, IO6, IO7, IO8, DatasheetLink) VALUES
    (1, 100401, 1, 'K17a-RS232', 'Controller board for NEMA17 motors', 'KMK17a', 1,
        1, 1, 1, 'cortex-m3', 24, 12, 48, 1500,
        2, 4, 256, 0, 0, 0, 0, 0, 'https://www.product.example/downloads/K17a.pdf'),
    (2, 100402, 0, 'K17b-RS232', NULL, 'KMK17b', 2,
        1, 1, 2, 'cortex-m3', 24, 12, 48, 1000,
        4, 0, 0, 0, 0, 0, 0, 0, '');

INSERT INTO StepperMotors (ID, ArticleNumber, ArticleIndex, Designation, Description, ProductName, HoldingTorque,
        StepSize, RatedCurrent, Inductance, Resistance, MotorConstant, GearFactor, MaxSpeedVoltageMode,
        MaxSpeedCurrentMode, Information, LinearMotor, DataState, NofLeads, Height, Width, Length, ShaftDiameter,
        ShaftLength, Weight, DataSheetLink) VALUES
    (1, 100300, 2, 'ST4118L1804', 'Stepper motor NEMA17, 48 mm', 'NEMA17L48', 0.5,
        1.8, 1680, 3.2, 1.65, 0.25, 1, 600,
        1200, 'Bipolar', 0, 1, 4, 42, 42, 48, 5,
        24, 350, 'https://www.product.example/downloads/ST4118.pdf');

-- RoutedIOs: IO1 | IO3.
INSERT INTO DriveSystems (ID, ArticleNumber, ArticleIndex, Designation, Description, ProductName, DataState,
        ControllerBoard, StepperMotor, RoutedIOs) VALUES
    (1, 100386, 0, 'KM-17a-48', 'NEMA17 motor with K17a controller', 'KM17a48', 1, 1, 1, 5);

-- Firmware versions: 0x1000 = 1.0.0, 0x1200 = 1.2.0 (applies to 1.2.3), 0x2000 = 2.0.0.
INSERT INTO FwFeatures (ID, FirmwareArticleNumber, FirmwareVersion, LinkerScript, StartupScript, SequenceSnippet,
        UserSizeKB, fFeSPS, fFeNVVar, fFeCOMCMD, fFeSpeedLim, fFeEXTRAFUNC, fFeCANRXTX, fFeCOMMoveEnable,
        fFeFillDummyFunc, fFeURAM_128B, fFeRS232RxEvent, fFe100msEvent, fFeSetPosition, fFeGetDrvParam,
        fFeFix24FuncSize, fFeCANfuncTXpure, fFeGenericCMD, fFeUNVRAM_28B) VALUES
    (1, 190082, 4096, 'K17a_old.ld', 'startup_old.s', 1, 4, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
    (2, 190082, 4608, 'K17a_V12.ld', 'startup_stm32f10x_hd.s', 1, 8, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0),
    (3, 190082, 8192, 'K17a_V20.ld', 'startup_V20.s', 1, 16, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 1, 1, 1, 0, 0, 0, 0);

INSERT INTO HwFwCompatibilities (ID, ControllerBoard, FirmwareArticleNumber, FirmwareVersionMin, FirmwareVersionMax) VALUES
    (1, 1, 190082, 4096, 12287),
    (2, 2, 190082, 4096, 12287);

-- CANopen (CANOpenTests): the stand-in converter 100450.000 (firmware 190121 v1.1.0) and the CANopen K17a
-- (controller board 100411.001, firmware 190131 v1.2.3) in drive system 100387.000.
INSERT INTO Bootloaders (ID, Designation, FileName) VALUES
    (10, 'Bootloader CAN', 'BootloaderCAN_190109.exe');

INSERT INTO CommunicationInterfaces (ID, Designation, ProtocolLink) VALUES
    (10, 'CANopen', 'https://www.product.example/downloads/KM-CANopen-Protocol.pdf');

INSERT INTO ControllerBoards (ID, ArticleNumber, ArticleIndex, Designation, Description, ProductName, DataState,
        UserInterface, Bootloader, MotorDriver, MicroController, RatedVoltage, MinVoltage, MaxVoltage, RatedCurrent,
        IO1, IO2, IO3, IO4, IO5, IO6, IO7, IO8, DatasheetLink) VALUES
    (10, 100450, 0, 'CAN-Converter', 'Serial to CANopen converter', 'KMConverterCAN', 1,
        10, 1, 0, 'cortex-m3', 24, 9, 36, 100,
        0, 0, 0, 0, 0, 0, 0, 0, 'https://www.product.example/downloads/KMConverterCAN.pdf'),
    (11, 100411, 1, 'K17a-CANopen', 'Controller board for NEMA17 motors, CANopen', 'KMK17aCAN', 1,
        10, 10, 1, 'cortex-m3', 24, 12, 48, 1500,
        2, 4, 256, 0, 0, 0, 0, 0, 'https://www.product.example/downloads/K17a-CANopen.pdf');

INSERT INTO DriveSystems (ID, ArticleNumber, ArticleIndex, Designation, Description, ProductName, DataState,
        ControllerBoard, StepperMotor, RoutedIOs) VALUES
    (10, 100387, 0, 'KM-17a-48-CAN', 'NEMA17 motor with K17a CANopen controller', 'KM17a48CAN', 1, 11, 1, 5);

INSERT INTO FwFeatures (ID, FirmwareArticleNumber, FirmwareVersion, LinkerScript, StartupScript, SequenceSnippet,
        UserSizeKB, fFeSPS, fFeNVVar, fFeCOMCMD, fFeSpeedLim, fFeEXTRAFUNC, fFeCANRXTX, fFeCOMMoveEnable,
        fFeFillDummyFunc, fFeURAM_128B, fFeRS232RxEvent, fFe100msEvent, fFeSetPosition, fFeGetDrvParam,
        fFeFix24FuncSize, fFeCANfuncTXpure, fFeGenericCMD, fFeUNVRAM_28B) VALUES
    (10, 190121, 4352, '', '', 1, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0),
    (11, 190131, 4608, 'K17a_V12.ld', 'startup_stm32f10x_hd.s', 1, 8, 1, 1, 1, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0);

INSERT INTO HwFwCompatibilities (ID, ControllerBoard, FirmwareArticleNumber, FirmwareVersionMin, FirmwareVersionMax) VALUES
    (10, 10, 190121, 4096, 8191),
    (11, 11, 190131, 4096, 12287);
