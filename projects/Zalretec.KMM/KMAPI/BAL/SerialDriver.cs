/*
 * A serial drive is a SerialCommunicator with no behaviour of its own; its constructors only
 * choose where the connection comes from.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.LLL;

namespace Zalretec.KMAPI.BAL
{
    /// <summary>
    /// Class for controling a serial drive over an serial port.
    /// </summary>
    /// <seealso cref="SerialCommunicator" />
    public class SerialDriver : SerialCommunicator, ISerialDriver
    {
        #region protected internal constructors

        protected internal SerialDriver(SerialDriver other) : base(other)
        {
        }

        #endregion protected internal constructors

        #region public constructors

        /// <summary>
        /// Any IConnection can be used, such as the SimConnection passed in by
        /// BALManager.SimulateDevice. The port overload below wraps a new Connection.
        /// </summary>
        public SerialDriver(IConnection connection) : base(connection)
        {
        }

        #endregion public constructors

        #region internal methods

        internal SerialDriver(string port) : this(new Connection(port))
        {
        }

        #endregion internal methods
    }
}
