using Zalretec.KMAPI.LLL.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;

namespace Zalretec.KMAPI.LLL
{
    /// <summary>
    /// Class that handles with a serial port.
    /// </summary>
    internal class MySerialPort : ISerialPort
    {

        #region Properties
        public bool IsOpen
        {
            get
            {
                return this._SerialPort.IsOpen;
            }
        }

        public string PortName
        {
            get
            {
                return this._SerialPort.PortName;
            }
        }
        public int BytesToRead
        {
            get
            {
                return this._SerialPort.BytesToRead;
            }
        }

        public int SerialTimeout
        {
            get
            {
                return this._SerialPort.ReadTimeout;
            }
            set
            {
                // Read and write timeouts always share one value; the getter reports the read
                // timeout.
                this._SerialPort.ReadTimeout = value;
                this._SerialPort.WriteTimeout = value;
            }
        }
        #endregion Properties

        #region Fields

        /// <summary>
        /// Indicates whether the log mode is active or not.
        /// </summary>
        private bool _IsLogMode;

        /// <summary>
        /// Path of log folder
        /// </summary>
        private string _LogPath;

        /// <summary>
        /// Queue that stores log entries which are waiting for writing to log file
        /// </summary>
        private Queue<string> _Logs;

        /// <summary>
        /// The wrapped serial port
        /// </summary>
        private SerialPort _SerialPort;


        #endregion Fields

        #region Events

        /// <summary>
        /// The event is triggered when new data is arrived from serial port.
        /// </summary>
        public event EventHandler<byte[]> DataReceived;

        #endregion Events

        #region Contructors
        public MySerialPort(string port, int baudrate, Parity parity, int dataBits, StopBits stopBits)
        {
            this._SerialPort = new SerialPort(port, baudrate, parity, dataBits, stopBits);
            this._SerialPort.DataReceived += SerialPort_DataReceived;
        }
        #endregion Contructors

        #region Metods

        /// <summary>
        /// Returns string array for a byte array in format "0x{value}" -> 0x{value} ("as char").
        /// </summary>
        /// <param name="array">Byte array to translate into strings</param>
        /// <returns>String representation of each byte.</returns>
        private static string[] BytesToStrings(byte[] array)
        {
            List<string> result = new List<string>();

            for (int i = 0; i < array.Length; i++)
            {
                string value = String.Format("0x{0:X2}", array[i]);

                // Only the trigger sign at the trigger index is tagged TRG; the same byte
                // elsewhere gets no suffix, and letters and digits show their character, e.g. 0x41
                // becomes 0x41 ("A").
                if (i == Connection.TRIGGER_INDEX && array[i] == Connection.TRIGGER_SIGN)
                {
                    value += " (TRG)";
                }
                else if (('0' <= array[i] && array[i] <= '9') || // Number
                    ('A' <= array[i] && array[i] <= 'Z') || // UpperCaseChar
                    ('a' <= array[i] && array[i] <= 'z')) // LowerCaseChar
                {
                    value += String.Format(" (\"{0}\")", (char)array[i]);
                }

                result.Add(value);
            }

            return result.ToArray();

        }

        /// <summary>
        /// Asynchronously writes a log entry for serial port communication with given direction 'Send{out}/Receive{in}' and byte array.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="array"></param>
        /// <returns></returns>
        private Task Log(string direction, byte[] array)
        {
            // The entry is queued synchronously, so entries keep call order; the background task
            // then drains the whole queue into the file. Write errors are swallowed, and the
            // returned task is not awaited by the callers shown.
            string[] values = BytesToStrings(array);

            lock (_Logs)
            {
                _Logs.Enqueue(String.Format("{0:00}:{1:00}:{2:00}.{3:000};{4};", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond, direction) +
                String.Join(";", values));
            }

            return Task.Factory.StartNew(() =>
            {
                lock (_Logs)
                {
                    try
                    {
                        // File is the log path, the current date as yyyyMMdd, "_Log" and the port
                        // name, e.g. 20xx0101_LogCOM3.csv for COM3; entries are appended.
                        StreamWriter sw = new StreamWriter(new FileStream(String.Format("{0}{1:0000}{2:00}{3:00}_Log{4}.csv", _LogPath, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, this.PortName), FileMode.Append));
                        while (_Logs.Count > 0)
                        {
                            sw.WriteLine(_Logs.Dequeue());
                        }
                        sw.Flush();
                        sw.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Asynchronously writes a log entry for serial port communication with given direction 'Send{out}/Receive{in}' and string.
        /// </summary>
        /// <param name="direction"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        private Task Log(string direction, string text)
        {
            // Unlike the byte overload, the entry is queued and time-stamped inside the task, so
            // its order against other entries is not fixed. The timestamp uses a colon before the
            // milliseconds instead of a dot.
            return Task.Factory.StartNew(() =>
            {
                lock (_Logs)
                {
                    _Logs.Enqueue(String.Join(";", new string[] {
                        String.Format("{0:00}:{1:00}:{2:00}:{3:000}", DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second, DateTime.Now.Millisecond),
                        direction,
                        text
                    }));
                    try
                    {
                        StreamWriter sw = new StreamWriter(new FileStream(String.Format("{0}{1:0000}{2:00}{3:00}_Log{4}.csv", _LogPath, DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, this.PortName), FileMode.Append));
                        while (_Logs.Count > 0)
                        {
                            sw.WriteLine(_Logs.Dequeue());
                        }
                        sw.Flush();
                        sw.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }
        #endregion Methods

        /// <summary>
        /// Safe to call repeatedly; closes only an open port.
        /// </summary>
        public void CloseSave()
        {
            if (_SerialPort.IsOpen)
                _SerialPort.Close();
        }
        public void DiscardInBuffer()
        {
            _SerialPort.DiscardInBuffer();
        }
        public void DiscardOutBuffer()
        {
            _SerialPort.DiscardOutBuffer();
        }

        public void Dispose()
        {
            _SerialPort.Dispose();
        }

        /// <summary>
        /// Safe to call repeatedly; opens only a closed port.
        /// </summary>
        public void OpenSave()
        {
            if (!_SerialPort.IsOpen)
                _SerialPort.Open();
        }

        public void Write(byte[] buffer)
        {
            _SerialPort.Write(buffer, 0, buffer.Length);

            // Logged only after the write returned without exception.
            if (this._IsLogMode)
            {
                this.Log("Send", buffer);
            }
        }

        public void Write(string text)
        {
            _SerialPort.Write(text);
            if (this._IsLogMode)
            {
                this.Log("Send", text);
            }
        }

        public void Write(char[] buffer)
        {
            _SerialPort.Write(buffer, 0, buffer.Length);
            if (this._IsLogMode)
            {
                this.Log("Send", buffer.Select(c => (byte)c).ToArray());
            }
        }

        public void WriteLine(string text)
        {
            _SerialPort.WriteLine(text);
            if (this._IsLogMode)
            {
                this.Log("Send", text);
            }
        }

        public void ActivateLogMode(string path)
        {
            // Appends a separator because the log file name is built by plain concatenation onto
            // this path.
            this._LogPath = path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(this._LogPath);
            // The queue is created before the flag is set, so Log never runs without a queue.
            // Calling again replaces the queue and drops pending entries.
            this._Logs = new Queue<string>();
            this._IsLogMode = true;
        }


        private void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            // Read all available bytes
            byte[] bytes = new byte[_SerialPort.BytesToRead];
            // Read can return fewer bytes than requested; the array is trimmed so handlers get
            // only the bytes read.
            int count = _SerialPort.Read(bytes, 0, bytes.Length);
            Array.Resize(ref bytes, count);

            // Throw an event for the other components which are interested in incoming bytes
            DataReceived?.Invoke(this, bytes);

            // If log mode is activated, the new bytes should be logged
            if (this._IsLogMode)
                Log("Receive", bytes);
        }
    }
}
