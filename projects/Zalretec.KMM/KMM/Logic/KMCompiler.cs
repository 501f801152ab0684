namespace Zalretec.KMM.Logic
{
    /// <summary>
    /// Texts for the results of the compiler and bootloader programs that download code into a device
    /// (ported from the older MotorControl).
    /// </summary>
    public static class KMCompiler
    {
        #region Bootloader

        /// <summary>
        /// Returns the text for an exit code of a bootloader program.
        /// The bootloader is recognised by its file name: RS232 (190092), RS485 (190108) or CAN (190109).
        /// </summary>
        /// <param name="bootloaderPath">Path or file name of the bootloader program</param>
        /// <param name="errorCode">Exit code the bootloader returned</param>
        public static string GetBootloaderErrorMessage(string bootloaderPath, int errorCode)
        {
            // A null path becomes empty and falls through to the unknown bootloader text.
            string bootloader = bootloaderPath ?? string.Empty;

            // RS232 is tested first, so a name that also contains CAN gets the RS232 table.
            if (bootloader.Contains("RS232") || bootloader.Contains("190092"))
            {
                switch (errorCode)
                {
                    case 0: return "No error";
                    case -1: return "Unknown error";
                    case -2: return "File not found";
                    case -3: return "Chip-ID doesn't match";
                    case -4: return "Wrong hardware";
                    case -5: return "Unreachable port";
                    case -6: return "Invalid arguments";
                    case -7: return "Communication error";
                    case -8: return "No access to COM-port";
                    case -9: return "Corrupted file";
                    case -10: return "Command rejected";
                    case -11: return "Unknown cpu";
                    case -12: return "Invalid port";
                    case -13: return "EEPROM check failed";
                    case -14: return "Nothing done";
                    case -15: return "Can't enter boot mode";
                    default: return "ERROR! Unknown error code";
                }
            }
            else if (bootloader.Contains("RS485") || bootloader.Contains("190108") || bootloader.Contains("CAN") || bootloader.Contains("190109"))
            {
                // the CAN bootloader knows the codes of the RS485 bootloader and four more
                bool can = !bootloader.Contains("RS485") && !bootloader.Contains("190108");
                // The CAN extras apply only when neither RS485 nor 190108 is in the name, so a
                // name holding both RS485 and CAN gets the RS485 codes only.
                switch (errorCode)
                {
                    case 0: return "No error";
                    case -1: return "eMS_ERR_OUTofRange";
                    case -2: return "Parameter is write protected";
                    case -3: return "Command not accepted";
                    case -4: return "Command not known";
                    case -5: return "Parameter is not known";
                    case -6: return "Action failed";
                    case -7: return "no connection";
                    case -8: return "Wrong checksum";
                    case -9: return "No Acknowledge";
                    case -10: return "No access to COM-port";
                    case -11: return "eMS_ERR_CANDEVICE";
                    case -12: return "eMS_ERR_ANSWER_LENGTH";
                    case -13: return "eMS_ERR_uC_Rev_ID";
                    case -14: return "eMS_ERR_App_Call_Param";
                    case -15: return "eMS_ERR_NoFileinMem";
                    case -16: return "eMS_ERR_HW_ID";
                    case -17: return "eMS_ERR_Verify";
                    // Without the CAN flag, codes -30 to -33 fall through to the default text.
                    case -30 when can: return "eMS_ERR_USERBREAK";
                    case -31 when can: return "eMS_ERR_UNSPECIFIED";
                    case -32 when can: return "eMS_ERR_CAN_ERROR_COUNTER";
                    case -33 when can: return "eMS_ERR_FileNotFound";
                    default: return "ERROR! Unknown error code";
                }
            }

            // Reached only for names matching none of the six markers.
            return "ERROR! Unknown bootloader and error code";
        }

        #endregion Bootloader
    }
}
