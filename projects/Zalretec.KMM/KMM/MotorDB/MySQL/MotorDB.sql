-- Schema of the motor database (MySQL / MariaDB) read by the MySql*Repository classes.
-- One table per repository (TableName); columns and types follow the [Column] attributes of the
-- entities in ../Entities and ../../Zalretec.KMM.MotorDB/Entities (NotNull = true -> NOT NULL).
-- C# types: int -> INT, byte -> TINYINT UNSIGNED, bool -> TINYINT(1), float -> FLOAT, string -> VARCHAR/TEXT.
-- Firmware versions are stored as INT: (major << 12) | (minor << 8) | build, e.g. 1.2.3 -> 0x1203.
-- Load: mariadb <database> < MotorDB.sql

CREATE TABLE IF NOT EXISTS DatasetStates (
    ID INT NOT NULL PRIMARY KEY,
    Designation VARCHAR(64) NOT NULL,
    Released TINYINT(1) NOT NULL
);

CREATE TABLE IF NOT EXISTS Bootloaders (
    ID INT NOT NULL PRIMARY KEY,
    Designation VARCHAR(128) NOT NULL,
    FileName VARCHAR(255) NOT NULL
);

-- Designation: name of the controller specific UI; ProtocolLink: '' or an absolute URI.
CREATE TABLE IF NOT EXISTS CommunicationInterfaces (
    ID INT NOT NULL PRIMARY KEY,
    Designation VARCHAR(128) NOT NULL,
    ProtocolLink VARCHAR(255) NOT NULL
);

-- Micro step masks: bit n set = MicroSteps value n supported.
CREATE TABLE IF NOT EXISTS MotorDrivers (
    ID INT NOT NULL PRIMARY KEY,
    Designation VARCHAR(128) NOT NULL,
    MicrostepsVoltageMode INT NOT NULL,
    MicroStepsCurrentMode INT NOT NULL
);

CREATE TABLE IF NOT EXISTS SequenceSnippets (
    ID INT NOT NULL PRIMARY KEY,
    AnalogInputValueConverted TEXT NOT NULL
);

-- UserInterface, Bootloader, MotorDriver: IDs in the tables above; IO1..IO8: IoTypes values.
CREATE TABLE IF NOT EXISTS ControllerBoards (
    ID INT NOT NULL PRIMARY KEY,
    ArticleNumber INT NOT NULL,
    ArticleIndex TINYINT UNSIGNED NOT NULL,
    Designation VARCHAR(128) NOT NULL,
    Description TEXT,
    ProductName VARCHAR(128) NOT NULL,
    DataState INT NOT NULL,
    UserInterface INT,
    Bootloader INT,
    MotorDriver INT,
    MicroController VARCHAR(64),
    RatedVoltage INT,
    MinVoltage INT,
    MaxVoltage INT,
    RatedCurrent INT,
    IO1 INT,
    IO2 INT,
    IO3 INT,
    IO4 INT,
    IO5 INT,
    IO6 INT,
    IO7 INT,
    IO8 INT,
    DatasheetLink VARCHAR(255) NOT NULL
);

CREATE TABLE IF NOT EXISTS StepperMotors (
    ID INT NOT NULL PRIMARY KEY,
    ArticleNumber INT NOT NULL,
    ArticleIndex TINYINT UNSIGNED NOT NULL,
    Designation VARCHAR(128) NOT NULL,
    Description TEXT,
    ProductName VARCHAR(128) NOT NULL,
    HoldingTorque FLOAT,
    StepSize FLOAT,
    RatedCurrent INT,
    Inductance FLOAT,
    Resistance FLOAT,
    MotorConstant FLOAT,
    GearFactor FLOAT,
    MaxSpeedVoltageMode INT,
    MaxSpeedCurrentMode INT,
    Information TEXT,
    LinearMotor TINYINT(1),
    DataState INT NOT NULL,
    NofLeads INT,
    Height INT,
    Width INT,
    Length INT,
    ShaftDiameter INT,
    ShaftLength INT,
    Weight INT,
    DataSheetLink VARCHAR(255)
);

-- ControllerBoard, StepperMotor: IDs; RoutedIOs: IoMasks bits of the controller IOs led out.
CREATE TABLE IF NOT EXISTS DriveSystems (
    ID INT NOT NULL PRIMARY KEY,
    ArticleNumber INT NOT NULL,
    ArticleIndex TINYINT UNSIGNED NOT NULL,
    Designation VARCHAR(128) NOT NULL,
    Description TEXT,
    ProductName VARCHAR(128) NOT NULL,
    DataState INT NOT NULL,
    ControllerBoard INT NOT NULL,
    StepperMotor INT NOT NULL,
    RoutedIOs INT
);

-- The newest row with FirmwareVersion <= the device's firmware version applies.
CREATE TABLE IF NOT EXISTS FwFeatures (
    ID INT NOT NULL PRIMARY KEY,
    FirmwareArticleNumber INT NOT NULL,
    FirmwareVersion INT NOT NULL,
    LinkerScript VARCHAR(255) NOT NULL,
    StartupScript VARCHAR(255) NOT NULL,
    SequenceSnippet INT NOT NULL,
    UserSizeKB INT NOT NULL,
    fFeSPS TINYINT(1),
    fFeNVVar TINYINT(1),
    fFeCOMCMD TINYINT(1),
    fFeSpeedLim TINYINT(1),
    fFeEXTRAFUNC TINYINT(1),
    fFeCANRXTX TINYINT(1),
    fFeCOMMoveEnable TINYINT(1),
    fFeFillDummyFunc TINYINT(1),
    fFeURAM_128B TINYINT(1),
    fFeRS232RxEvent TINYINT(1),
    fFe100msEvent TINYINT(1),
    fFeSetPosition TINYINT(1),
    fFeGetDrvParam TINYINT(1),
    fFeFix24FuncSize TINYINT(1),
    fFeCANfuncTXpure TINYINT(1),
    fFeGenericCMD TINYINT(1),
    fFeUNVRAM_28B TINYINT(1)
);

CREATE TABLE IF NOT EXISTS HwFwCompatibilities (
    ID INT NOT NULL PRIMARY KEY,
    ControllerBoard INT NOT NULL,
    FirmwareArticleNumber INT NOT NULL,
    FirmwareVersionMin INT NOT NULL,
    FirmwareVersionMax INT NOT NULL
);

-- Factory settings of a drive: one INT UNSIGNED column per setting, read by column name.
CREATE TABLE IF NOT EXISTS DriveFactorySettings (
    ID INT NOT NULL PRIMARY KEY
);
