/*
 * Completes devices of five concrete kinds through overloads that the compiler picks by the
 * argument's static type, and reports through LogEvent.
 */
using Zalretec.KM.Framework.Events;
using Zalretec.KMM.Model.Devices;

namespace Zalretec.KMM.Model.Interfaces
{
    public interface IMotorDBManager
    {
        event LogEventHandler LogEvent;
        void CompleteDevice(ExtendedSerialControllerBoard device);
        void CompleteDevice(SerialDriveSystem device);
        void CompleteDevice(ExtendedCANOpenConverter device);
        void CompleteDevice(ExtendedCANOpenControllerBoard device);
        void CompleteDevice(CANOpenDriveSystem device);
    }
}
