using System;

namespace Zalretec.KMAPI.LLL.Interfaces
{
    /// <summary>
    /// Interface provides methods for handling with a serial port communication.
    /// </summary>
    internal interface ISerialPort : IDisposable
    {
        /// <summary>
        /// Checks whether the port is open.
        /// </summary>
        bool IsOpen { get; }

        /// <summary>
        /// Name of the represented port.
        /// </summary>
        string PortName { get; }

        /// <summary>
        /// How many bytes are queued in the input buffer.
        /// </summary>
        int BytesToRead { get; }

        /// <summary>
        /// The timeout of serial reading and writing.
        /// </summary>
        int SerialTimeout { get; set; }

        /// <summary>
        /// The event is triggered when new data is arrived from serial port.
        /// </summary>
        event EventHandler<byte[]> DataReceived;

        /// <summary>
        /// Opens the port wether the port is not open, yet.
        /// </summary>
        void OpenSave();

        /// <summary>
        /// Closes the port wether the port is not closed, yet.
        /// </summary>
        void CloseSave();

        /// <summary>
        /// Sends the given byte array through the serial port.
        /// </summary>
        /// <param name="buffer">Byte array to send.</param>
        void Write(byte[] buffer);

        /// <summary>
        /// Sends the given string through the serial port.
        /// </summary>
        /// <param name="text">String to send.</param>
        void Write(string text);

        /// <summary>
        /// Sends the given char array through the serial port.
        /// </summary>
        /// <param name="buffer">Char array to send.</param>
        void Write(char[] buffer);

        /// <summary>
        /// Sends the given string as a line through the serial port.
        /// Means, the given text is sent with an end line characters.
        /// </summary>
        /// <param name="text">Text to send as line.</param>
        void WriteLine(string text);

        /// <summary>
        /// Activates log mode. This mode writes a log of serial communication in a csv file which is located at the given path.
        /// </summary>
        /// <param name="path">path of log folder</param>
        void ActivateLogMode(string path);
    }
}
