/*
 * Exposes a list of setting points whose reads and writes go through the communicator's tagged
 * commands. AssignConnection looks up the first command tagged ReadValue and the first tagged
 * WriteValue, and records whether each exists. It then gives every setting point delegates that
 * send the setting's index through those commands.
 */
using Zalretec.KM.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.Tables
{
    public class SettingsTable : ISettingsTable
    {
        public ISettingPoint this[int indexer]
        {
            get { return _SettingPoints[indexer]; }
        }

        public int Count
        {
            get { return _SettingPoints.Count; }
        }

        public bool CanRead { get; private set; }

        public bool CanWrite { get; private set; }

        internal List<SettingPoint> _SettingPoints = new List<SettingPoint>();

        protected internal SettingsTable(SettingsTable other)
        {
            // Shares the same list instance with the source, so connecting either table rebinds
            // the points of both.
            _SettingPoints = other._SettingPoints;

            CanRead = other.CanRead;

            CanWrite = other.CanWrite;
        }

        public SettingsTable() : base()
        {
        }

        internal virtual void AssignConnection(SerialCommunicator serialCommunicator)
        {
            var readCommand = serialCommunicator.CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.ReadValue);

            var writeCommand = serialCommunicator.CommandsList.FirstOrDefault(c => c.KMMTag == KMMTag.WriteValue);

            CanRead = readCommand != null;

            CanWrite = writeCommand != null;

            // Without a read command, the points keep whatever read delegate they had before; the
            // same holds for writing below.
            if (CanRead)
            {

                foreach (var settingPoint in _SettingPoints)
                {
                    // Sends the index as a single placeholder string, then unboxes the third data
                    // point's Value as uint. That point must box a uint, as a 32-bit bit field
                    // does; any other type throws InvalidCastException.
                    settingPoint._ReadFunction = (int i, int n) =>
                    {
                        readCommand.Send(i.ToString());
                        return (uint)readCommand[2].Value;
                    };
                }
            }

            if (CanWrite)
            {
                foreach (var settingPoint in _SettingPoints)
                {
                    // Sends the index and then the value as two placeholder strings, in that
                    // order.
                    settingPoint._WriteAction = (int i, int n, uint x) =>
                    {
                        writeCommand.Send(i.ToString(), x.ToString());
                    };
                }
            }
        }

        #region IEnumerator

        public IEnumerator<ISettingPoint> GetEnumerator()
        {
            return _SettingPoints.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _SettingPoints.GetEnumerator();
        }

        #endregion IEnumerator
    }
}
