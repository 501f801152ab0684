/*
 * Opens the application's compiled HTML help through the Windows Forms Help class. One fixed .chm
 * path under the user's local application data folder is computed once. A set of string fields
 * names single pages inside that file. Callers pass one of these pages to the topic overload to
 * open that chapter directly, or use the overload without a topic. No state changes between calls,
 * so the two methods can be called in any order and as often as needed.
 */
using System;

namespace Zalretec.KMM.Model
{
    /// <summary>
    /// Opens the compiled HTML help of the application, optionally at a given topic.
    /// </summary>
    public static class KmmHelp
    {
        #region Help file

        /// <summary>
        /// Computed once, when the type is initialized, so a later change to the folder during the
        /// session is not picked up. The parts are joined with literal backslashes, giving a
        /// Windows path such as &lt;LocalApplicationData&gt;\Zalretec\ObleRix
        /// Manager\KMM2_Help.chm.
        /// </summary>
        public static readonly string CHMFileLocation = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Zalretec\\ObleRix Manager\\KMM2_Help.chm";

        #endregion Help file



        #region Help topics

        /// <summary>
        /// Each value is the file name of one page inside the .chm. The field name repeats the
        /// chapter number and title, with dots and hyphens turned into underscores. These are
        /// static readonly fields rather than const, so they are read at run time and can't be used
        /// where a compile-time constant is required, such as attribute arguments or switch case
        /// labels.
        /// </summary>
        public static readonly string Help_1_1_General = "1.1-General.html";
        public static readonly string Help_1_2_Overview_devices = "1.2-Overview-devices.html";
        public static readonly string Help_1_3_Update_firmware = "1.3-Update-firmware.html";
        public static readonly string Help_1_4_Update_application = "1.4-Update-application.html";
        /// <summary>
        /// Top-level chapter pages carry a dot right after the number, as in "1.-", unlike the
        /// subsection pages. The string must match the stored page name exactly, because it is
        /// passed on unchanged.
        /// </summary>
        public static readonly string Help_1_Connected_devices_and_updates = "1.-Connected-devices-and-updates.html";
        public static readonly string Help_2_User_interface_overview = "2.-User-interface-overview.html";
        public static readonly string Help_3_1_Selected_device_information = "3.1-Selected-device-information.html";
        public static readonly string Help_3_2_Error_displaying = "3.2-Error-displaying.html";
        public static readonly string Help_3_3_Serial_drives = "3.3-Serial-drives.html";
        public static readonly string Help_3_4_Converter_and_CANopen_drives = "3.4-Converter-and-CANopen-drives.html";
        public static readonly string Help_3_5_Search_devices = "3.5-Search-devices.html";
        public static readonly string Help_3_6_Disconnect_devices = "3.6-Disconnect-devices.html";
        public static readonly string Help_3_7_Device_status = "3.7-Device-status.html";
        public static readonly string Help_3_Device_tree = "3.-Device-tree.html";
        public static readonly string Help_4_1_1_Drive_information = "4.1.1-Drive-information.html";
        public static readonly string Help_4_1_2_Converter_information = "4.1.2-Converter-information.html";
        public static readonly string Help_4_1_3_Firmware_update = "4.1.3-Firmware-update.html";
        public static readonly string Help_4_1_Information = "4.1-Information.html";
        public static readonly string Help_4_2_Configuration = "4.2-Configuration.html";
        public static readonly string Help_4_3_1_Position_control = "4.3.1-Position-control.html";
        public static readonly string Help_4_3_2_Velocity_control = "4.3.2-Velocity-control.html";
        public static readonly string Help_4_3_3_Homing = "4.3.3-Homing.html";
        public static readonly string Help_4_3_4_Command = "4.3.4-Command.html";
        public static readonly string Help_4_3_Control = "4.3-Control.html";
        public static readonly string Help_4_4_1_Menu_bar = "4.4.1-Menu-bar.html";
        public static readonly string Help_4_4_2_Versioning_and_description = "4.4.2-Versioning-and-description.html";
        public static readonly string Help_4_4_3_1_Block_types = "4.4.3.1-Block-types.html";
        public static readonly string Help_4_4_3_2_Blocks_overview = "4.4.3.2-Blocks-overview.html";
        /// <summary>
        /// The page name keeps the ampersand that the identifier can't contain. Keep the string as
        /// it is even though the field name drops that character.
        /// </summary>
        public static readonly string Help_4_4_3_3_Drag_Drop = "4.4.3.3-Drag-&-Drop.html";
        public static readonly string Help_4_4_3_4_Initialization_and_Sequence = "4.4.3.4-Initialization-and-Sequence.html";
        public static readonly string Help_4_4_3_5_Connecting_Blocks = "4.4.3.5-Connecting-Blocks.html";
        public static readonly string Help_4_4_3_Flow_Chart_Editor = "4.4.3-Flow-Chart-Editor.html";
        public static readonly string Help_4_4_4_1_File_description = "4.4.4.1-File-description.html";
        public static readonly string Help_4_4_4_2_Control_block = "4.4.4.2-Control-block.html";
        public static readonly string Help_4_4_4_3_Main_functions = "4.4.4.3-Main-functions.html";
        public static readonly string Help_4_4_4_4_Error_function = "4.4.4.4-Error-function.html";
        public static readonly string Help_4_4_4_5_RS232_Rx_Event_function = "4.4.4.5-RS232-Rx-Event-function.html";
        public static readonly string Help_4_4_4_6_CAN_Rx_Event_function = "4.4.4.6-CAN-Rx-Event-function.html";
        public static readonly string Help_4_4_4_7_CAN_Tx_function = "4.4.4.7-CAN-Tx-function.html";
        public static readonly string Help_4_4_4_8_100ms_Event_function = "4.4.4.8-100ms-Event-function.html";
        public static readonly string Help_4_4_4_C_Editor = "4.4.4-C-Editor.html";
        public static readonly string Help_4_4_Sequence = "4.4-Sequence.html";
        public static readonly string Help_4_5_1_Application = "4.5.1-Application.html";
        public static readonly string Help_4_5_2_Device_Tree = "4.5.2-Device-Tree.html";
        public static readonly string Help_4_5_3_Control = "4.5.3-Control.html";
        public static readonly string Help_4_5_4_Sequencer = "4.5.4-Sequencer.html";
        public static readonly string Help_4_5_5_Logging = "4.5.5-Logging.html";
        public static readonly string Help_4_5_Settings = "4.5-Settings.html";
        public static readonly string Help_4_6_About = "4.6-About.html";
        public static readonly string Help_4_User_cockpit = "4.-User-cockpit.html";
        /// <summary>
        /// The Help_Block_ pages have no chapter number, so their file names are only the
        /// hyphenated title.
        /// </summary>
        public static readonly string Help_Block_Analog_Input = "Analog-Input.html";
        public static readonly string Help_Block_Comparator = "Comparator.html";
        public static readonly string Help_Block_Condition = "Condition.html";
        public static readonly string Help_Block_Constant = "Constant.html";
        public static readonly string Help_Block_Converter = "Converter.html";
        public static readonly string Help_Block_Current_Position = "Current-Position.html";
        public static readonly string Help_Block_Delay = "Delay.html";
        public static readonly string Help_Block_DigIn_Selection = "DigIn-Selection.html";
        public static readonly string Help_Block_Digital_Inputs = "Digital-Inputs.html";
        public static readonly string Help_Block_Digital_Outputs = "Digital-Outputs.html";
        public static readonly string Help_Block_Exit = "Exit.html";
        public static readonly string Help_Block_Go_To_Position = "Go-To-Position.html";
        public static readonly string Help_Block_Homing_on_Stall = "Homing-on-Stall.html";
        public static readonly string Help_Block_Initialization = "Initialization.html";
        public static readonly string Help_Block_Note = "Note.html";
        public static readonly string Help_Block_ReDo = "ReDo.html";
        public static readonly string Help_Block_Rotate = "Rotate.html";
        public static readonly string Help_Block_Sequence = "Sequence.html";
        public static readonly string Help_Block_Set_Acceleration = "Set-Acceleration.html";
        public static readonly string Help_Block_Set_Deceleration = "Set-Deceleration.html";
        public static readonly string Help_Block_Set_Holding_Torque = "Set-Holding-Torque.html";
        public static readonly string Help_Block_Set_Run_Torque = "Set-Run-Torque.html";
        public static readonly string Help_Block_Set_Zero_Position = "Set-Zero-Position.html";

        #endregion Help topics



        #region Methods

        /// <summary>
        /// Opens the help file at its start page.
        /// </summary>
        public static void ShowHelp()
        {
            // Passes null for the parent control, so the caller doesn't need a Windows Forms
            // control. The help file is opened from CHMFileLocation on every call.
            System.Windows.Forms.Help.ShowHelp(null, CHMFileLocation);
        }

        /// <summary>
        /// Opens the help file at the given topic.
        /// </summary>
        /// <param name="topic">Page of the help file, e.g. one of the Help_... fields</param>
        public static void ShowHelp(string topic)
        {
            // The topic is passed on to the help viewer unchecked, together with the .chm path, so
            // it should be one of the Help_ fields above. A misspelled or missing page name is not
            // detected here.
            System.Windows.Forms.Help.ShowHelp(null, CHMFileLocation, topic);
        }

        #endregion Methods
    }
}
