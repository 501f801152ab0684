using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KMAPI.LLL.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zalretec.KMAPI.LLL
{
    /// <summary>
    /// This abstraction layer handles the display and keyboard commands according to the Device Manual 5900 und 5910. The communication is done through a SerialPort object. It should associate how a communication on SerialPort should appear, how it should be converted etc.
    /// </summary>
    public class Connection : KM.Framework.Interfaces.Devices.IConnection, IDisposable
    {
        #region Constants

        /// <summary>
        /// Default baudrate for serial communication
        /// </summary>
        public const int BAUDRATE = 38400;

        /// <summary>
        /// Default timeout for communication based on delay.
        /// </summary>
        public const int DEFAULT_SERIAL_TIMEOUT_FOR_MESSAGES_MS = 500;

        /// <summary>
        /// Constant value which defines the length of the response echo to send a command.
        /// </summary>
        public const byte ECHO_LENGTH = 3;

        /// <summary>
        /// Constant value which defines the length of the command for checksum.
        /// </summary>
        public const byte CHECKSUM_LENGTH = 1;

        /// <summary>
        /// An event in the protocol is defined by a last character which is different for each type of command.
        /// </summary>
        public const byte TRIGGER_SIGN = 13;

        /// <summary>
        /// Event messages in the protocol have a length-respectively event type which is defined by the third byte.
        /// </summary>
        public const byte TRIGGER_INDEX = 2;

        #endregion Constants

        #region Properties

        /// <summary>
        /// Name of the used serial port.
        /// </summary>
        public string PortName
        {
            get
            {
                return _PortObject.PortName;
            }
        }

        /// <summary>
        /// Message timeout of serial port. Affects Send and SubscribeEvent and should be adjusted to expected response time.
        /// </summary>
        public int SerialTimeout
        {
            get
            {
                return _PortObject.SerialTimeout;
            }
            set
            {
                this._PortObject.SerialTimeout = value;
                this.ReceiveBuffer.Timeout = new TimeSpan(0, 0, 0, 0, value * 2);    // recieve buffer forgets messages that arrived at least 2 times the set timeout before
            }
        }
        #endregion Properties

        #region Events

        /// <summary>
        /// Event that is triggered if one subscribed message arrives
        /// </summary>
        public event EventHandler<KeyValuePair<string, List<byte>>> EventReceived;
        #endregion Events

        #region Fields

        /// <summary>
        /// The serial port used for communication.
        /// </summary>
        private ISerialPort _PortObject;

        /// <summary>
        /// Local dictionary for subscribed events that contains the number of bytes that result in one event.
        /// </summary>
        private Dictionary<string, byte> _SubscribedEventsDictionary = new Dictionary<string, byte>();

        /// <summary>
        /// Buffer for the messages that are received. Some messages are stored in this buffer for a longer time, e.g. events.
        /// </summary>
        internal volatile IMessageBuffer ReceiveBuffer = new MyMessageBuffer();

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializates connection to display.
        /// </summary>
        /// <param name="port">Name of port</param>
        internal Connection(ISerialPort serialPort)
        {
            // Adjust port settings
            this._PortObject = serialPort;
            // Runs on the port's receive thread for every chunk of bytes read.
            this._PortObject.DataReceived += (object sender, byte[] args) =>
            {
                this.PortObject_DataReceived(args);
            };
            // Set through the property so the receive buffer timeout is set too: 500 ms for the
            // port, 1000 ms for the buffer.
            this.SerialTimeout = DEFAULT_SERIAL_TIMEOUT_FOR_MESSAGES_MS;
        }

        /// <summary>
        /// Initializates connection to display.
        /// </summary>
        /// <param name="port">Name of port</param>
        public Connection(string port) : this(new MySerialPort(port, BAUDRATE, System.IO.Ports.Parity.None, 8, System.IO.Ports.StopBits.One)) { }
        #endregion Constructors

        #region Eventhandlers

        /// <summary>
        /// Checks whether a buffered response contains one or more subscribed events and throws EventReceived event.
        /// </summary>
        internal void CheckForEvents()
        {
            // Locks are taken buffer first, then dictionary. Other methods take only one of them,
            // so keep this order wherever both are needed.
            lock (this.ReceiveBuffer)
            {
                lock (this._SubscribedEventsDictionary)
                {
                    if (this._SubscribedEventsDictionary.Count > 0)
                    {
                        // Fewer buffered bytes than one echo cannot contain any subscribed event.
                        if (this.ReceiveBuffer.Count >= ECHO_LENGTH)
                        {
                            // Loop through all subscribed events
                            foreach (KeyValuePair<string, byte> sEventEntry in this._SubscribedEventsDictionary.ToDictionary(entry => entry.Key, entry => entry.Value))
                            {
                                List<byte> sEvent;
                                // Pulls repeatedly so several queued events of one trigger are all
                                // raised. The length is the echo plus the value bytes stored by
                                // SubscribeEvent. Handlers run while both locks are held.
                                while (this.ReceiveBuffer.TryPull(sEventEntry.Key, sEventEntry.Value, out sEvent))
                                {
                                    // Throw the event received event
                                    this.EventReceived?.Invoke(this, new KeyValuePair<string, List<byte>>(sEventEntry.Key, sEvent.Skip(ECHO_LENGTH).ToList()));
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion Eventhandlers

        #region Methods

        /// <summary>
        /// returns the name of the represented serial port.
        /// </summary>
        /// <returns>Name of the represented serial port</returns>
        public override string ToString()
        {
            return "Connection " + this.PortName;
        }

        /// <summary>
        /// Opens the serial port.
        /// </summary>
        public void Open()
        {
            this._PortObject.OpenSave();
        }


        /// <summary>
        /// Closes the serial port.
        /// </summary>
        public void Close()
        {
            this._PortObject.CloseSave();
        }

        /// <summary>
        /// Closes the serial port and discards port object.
        /// </summary>
        public void Dispose()
        {
            this.Close();
            this._PortObject?.Dispose();
            this._PortObject = null;
        }


        /// <summary>
        /// Subscribe an event in communication.
        /// <para>If the connection gets a response in form of the defined event, the EventReceived event is thrown.</para>
        /// </summary>
        /// <param name="trigger">A one byte command which triggers the event</param>
        /// <param name="numOfBytes">How many bytes are expected after the trigger.</param>
        /// <returns>true, if the subscription was successful.</returns>
        public bool SubscribeEvent(string trigger, byte numOfBytes)
        {
            // The key is the first two characters, so shorter triggers are rejected
            // (CHECKSUM_LENGTH + 1 = 2).
            if (trigger.Length < CHECKSUM_LENGTH + 1)
            {
                return false;
            }
            else
            {
                // Stores the full event length including the echo, e.g. numOfBytes 4 gives 7.
                // Subscribing a second trigger with the same two-character prefix makes Add throw
                // ArgumentException.
                lock (this._SubscribedEventsDictionary) this._SubscribedEventsDictionary.Add(trigger.Substring(0, 2), (byte)(ECHO_LENGTH + numOfBytes));
                return true;
            }
        }

        /// <summary>
        /// Unsubscribe an event in communication.
        /// <para>If the connection gets a response in form of the defined event, the EventReceived event is no more thrown.</para>
        /// </summary>
        /// <param name="trigger">A one byte command which triggers the event</param>
        /// <returns>How many events where unsubscribed '1' or '0'.</returns>
        public bool UnsubscribeEvent(string trigger)
        {
            if (trigger.Length < CHECKSUM_LENGTH + 1)
            {
                return false;
            }
            else
            {
                // Removes by the same two-character prefix, so any trigger sharing it removes the
                // entry.
                lock (this._SubscribedEventsDictionary) return this._SubscribedEventsDictionary.Remove(trigger.Substring(0, 2));
            }
        }


        /// <summary>
        /// Sends a command and do not await the response.
        /// </summary>
        /// <param name="command">Command as list of protocol values</param>
        public void SendWithoutResponse(List<byte> command)
        {
            // Opens on every call; OpenSave does nothing if the port is already open.
            this.Open();
            // Send command
            this._PortObject.Write(command.ToArray());

            // wait a little bit for processing
            Task.Delay(this.SerialTimeout).Wait();
        }

        /// <summary>
        /// Sends a command and do not await the response. Command is converted to correct communication protocol.
        /// </summary>
        /// <param name="command">Command as it appears in Device Manual</param>
        public void SendWithoutResponse(string command)
        {
            try
            {
                this.Send(command.ConvertProtocol());
            }
            catch (FormatException e)
            {
                // Only conversion errors get the command text added; the original stays as inner
                // exception and all other exceptions pass unchanged.
                throw new FormatException("Convert command " + command + " failed!", e);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a command and awaits the response of the device.
        /// </summary>
        /// <param name="command">Command as list of protocol values</param>
        public List<byte> Send(List<byte> command)
        {
            // This overload waits a fixed SerialTimeout and then looks once; it does not poll for
            // a complete response.
            this.Open();

            // Send command
            this._PortObject.Write(command.ToArray());

            // wait a little bit for processing
            Task.Delay(this.SerialTimeout).Wait();

            // get possible response
            List<byte> response = null;

            lock (this.ReceiveBuffer)
            {
                // The first ECHO_LENGTH bytes of the command are the echo the response is matched
                // on. response stays null if nothing matching arrived during the delay.
                this.ReceiveBuffer.TryPull(command.Take(ECHO_LENGTH).ToList(), out response);
            }

            // return response
            if (response == null)
            {
                return null;
            }
            else if (response.Count <= ECHO_LENGTH)
            {
                return response;
            }
            else
            {
                return response.Skip(ECHO_LENGTH).ToList();
            }
        }


        /// <summary>
        /// Sends a command and awaits the response of the device.
        /// </summary>
        /// <param name="command">command as it appears in Device Manual</param>
        public List<byte> Send(string command)
        {
            try
            {
                return this.Send(command.ConvertProtocol());
            }
            catch (FormatException e)
            {
                throw new FormatException("Convert command " + command + " failed!", e);
            }
            catch (ChecksumException e)
            {
                // Adds the command text and keeps the original as inner exception.
                throw new ChecksumException("Checksum invalid for command " + command + "!", e);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends a command and awaits the response of the device.
        /// </summary>
        /// <param name="command">Command as list of protocol values</param>
        /// <param name="respBytes">Expected number of value bytes of the response.</param>
        /// <exception cref="System.TimeoutException">There was a timeout i.e. no response in time.</exception>
        /// <exception cref="ChecksumException">Response is corrupt.</exception>
        public List<byte> Send(List<byte> command, int respBytes)
        {
            // Length including the echo, e.g. respBytes 4 waits for 7 bytes.
            int completeRespLength = respBytes + ECHO_LENGTH;
            this.Open();

            // Send command
            this._PortObject.Write(command.ToArray());

            CancellationTokenSource sCTS = new CancellationTokenSource();
            CancellationToken sToken = sCTS.Token;

            // Create a polling task that waits for a message. The message is over when the checksum is valid.
            Task<List<byte>> sPolling = new Task<List<byte>>(() =>
            {
                // get possible response
                List<byte> response;
                do
                {
                    lock (this.ReceiveBuffer)
                    {
                        this.ReceiveBuffer.TryPull(command.Take(ECHO_LENGTH).ToList(), completeRespLength, out response);
                    }
                } while (response == null && !sToken.IsCancellationRequested);

                return response;
            }, sCTS.Token);

            // Try the Polling. If Polling fails cancel it.
            try
            {
                sPolling.Start();
                // Waits at most SerialTimeout ms. Cancelling stops the loop at its next check so
                // it does not keep spinning after the timeout.
                if (!sPolling.Wait(this.SerialTimeout))
                {
                    sCTS.Cancel();
                    throw new TimeoutException("Timeout in serial communication!");
                }
            }
            catch (TimeoutException)
            {
                throw;
            }
            catch (Exception)
            {
                throw;
            }
            List<byte> response = sPolling.Result;

            // Check the Checksum
            if (response.Count > ECHO_LENGTH)
            {
                if (!response.CheckChecksum())
                {
                    string msg = String.Format("Checksum invalid! Response[{0}] was [", response.Count);
                    for (int i = 0; i < response.Count; i++)
                        msg += String.Format("0x{0:X2},", response[i]);

                    // Lists every byte in hex plus their plain sum, e.g. [0x01,0x02] gives
                    // "[0x01,0x02] -> Sum is 0x03".
                    msg = msg.Substring(0, msg.Length - 1) + String.Format("] -> Sum is 0x{0:X2}", response.Sum(b => b));
                    throw new ChecksumException(msg);
                }
            }

            // Return the response without the echo bytes
            return response.Skip(ECHO_LENGTH).ToList();
        }

        /// <summary>
        /// Sends a command and awaits the response of the device.
        /// </summary>
        /// <param name="command">Command as it appears in Device Manual</param>
        /// <param name="respBytes">Expected number of value bytes of the response.</param>
        /// <exception cref="System.TimeoutException">There was a timeout i.e. no response in time.</exception>
        /// <exception cref="ChecksumException">Response is corrupt.</exception>
        public List<byte> Send(string command, int respBytes)
        {
            try
            {
                return this.Send(command.ConvertProtocol(), respBytes);
            }
            catch (FormatException e)
            {
                throw new FormatException("Convert command " + command + " failed!", e);
            }
            catch (ChecksumException e)
            {
                throw new ChecksumException("Checksum invalid for command " + command + "!", e);
            }
            catch
            {
                throw;
            }
        }

        #endregion Methods


        public void ActivateLogMode(string path = null)
        {
            // Default log folder is Personal\Zalretec\KMAPI\Logs in the user's profile.
            this._PortObject.ActivateLogMode(path ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Zalretec", "KMAPI", "Logs"));
        }


        /// <summary>
        /// Bytes arrive in chunks that may end inside a message; the buffer keeps them until an
        /// event check or a send pulls a match.
        /// </summary>
        internal void PortObject_DataReceived(byte[] args)
        {
            lock (this.ReceiveBuffer)
            {
                this.ReceiveBuffer.Add(args);
            }
            // Called after the buffer lock is released; CheckForEvents takes the locks itself in
            // buffer-then-dictionary order.
            this.CheckForEvents();
        }
    }
}
