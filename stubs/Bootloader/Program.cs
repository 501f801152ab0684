// Stand-in for the maker's bootloader programs (BootloaderRS232_190092.exe, BootloaderRS485_190108.exe,
// BootloaderCAN_190109.exe), which KannMOTION Manager starts to write a firmware or a user sequence into a drive.
// There is no drive here: it checks the arguments the program builds and the file it is given, and returns the exit
// codes the program knows (the tables of the older MotorControl's GetBootloaderErrorMessage). Its own file name decides
// which bootloader it stands for, as the program's message lookup does.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Zalretec.Stubs.Bootloader
{
    /// <summary>
    /// Calls: <c>COMn "file" --hide</c> (serial firmware), <c>COMn "file" -Node=N-igVfy-BITRATE</c> (CANopen firmware),
    /// <c>COMn "file" -Node=N-igUSequ-CANBITRATE</c> (CANopen sequence), <c>COMn -Node=N...</c> (erase the sequence).
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            var name = Path.GetFileName(Assembly.GetEntryAssembly().Location);
            var rs232 = name.Contains("RS232") || name.Contains("190092");
            var can = !rs232 && (name.Contains("CAN") || name.Contains("190109"));
            Console.WriteLine($"{name} {string.Join(" ", args)}");

            var file = args.Length > 1 && !args[1].StartsWith("-Node=") ? args[1] : null;
            var options = args.Skip(file == null ? 1 : 2).ToArray();
            var optionsValid = can
                ? options.Length == 1 && Regex.IsMatch(options[0], @"^-Node=\d+") && (file != null || !options[0].Contains("-ig"))
                : file != null && options.All(o => o == "--hide") && options.Length <= 1;

            if (args.Length < 2 || !optionsValid)
                return rs232 ? -6 : -14;        // "Invalid arguments" / "eMS_ERR_App_Call_Param"
            if (!Regex.IsMatch(args[0], @"^COM\d+$"))
                return rs232 ? -12 : -10;       // "Invalid port" / "No access to COM-port"
            if (file == null)
                return 0;                       // sequence erased
            if (!File.Exists(file))
                return rs232 ? -2 : can ? -33 : -15;    // "File not found" / "eMS_ERR_FileNotFound" / "eMS_ERR_NoFileinMem"
            if (!IsIntelHex(File.ReadAllLines(file)))
                return rs232 ? -9 : -8;         // "Corrupted file" / "Wrong checksum"

            Console.WriteLine($"{Path.GetFileName(file)} written to the drive on {args[0]}.");
            return 0;
        }

        /// <summary>
        /// Intel-HEX records with their byte count and checksum, ending with the end-of-file record.
        /// </summary>
        private static bool IsIntelHex(string[] lines)
        {
            var records = lines.Where(l => l.Trim().Length > 0).Select(l => l.Trim()).ToList();
            foreach (var record in records)
            {
                if (record[0] != ':' || record.Length < 11 || record.Length % 2 == 0 || !Regex.IsMatch(record.Substring(1), "^[0-9A-Fa-f]+$"))
                    return false;
                var bytes = Enumerable.Range(0, record.Length / 2).Select(i => Convert.ToByte(record.Substring(1 + 2 * i, 2), 16)).ToArray();
                if (bytes[0] != bytes.Length - 5 || bytes.Sum(b => b) % 256 != 0)
                    return false;
            }
            return records.Count > 0 && records.Last().StartsWith(":00000001");
        }
    }
}
