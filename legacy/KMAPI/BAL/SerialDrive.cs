/*
 * Serial drive that reports no bus; both constructors just hand a port name to Drive.
 */
using System.IO.Ports;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.HAL.Interfaces;
using Zalretec.KMAPI.HAL.Model;

namespace Zalretec.KMAPI.BAL
{
    public class SerialDrive : Drive
    {
        public BusDefinition Bus => BusDefinition.None;


        /// <summary>
        /// Copies only the port name.
        /// </summary>
        protected SerialDrive(SerialDrive other) : base(other.PortName)
        {

        }

        internal SerialDrive(string port) : base(port)
        {

        }
    }
}
