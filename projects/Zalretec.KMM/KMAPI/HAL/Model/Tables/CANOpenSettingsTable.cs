/*
 * Holds setting points and, once bound to a CANOpenDriver, points each one's read and write
 * delegates at that driver's SDO dictionary. AssignConnection grants access only when every point
 * maps to an existing SDO entry and sub-entry.
 */
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL.CANOpen;
using Zalretec.KMAPI.HAL.Model.SettingPoints;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalretec.KMAPI.HAL.Model.Tables
{
    public class CANOpenSettingsTable : ISettingsTable
    {
        #region public properties

        public int Count => _SettingPointsDictionary.Count;

        #endregion public properties

        #region public fields

        public bool CanRead { get; private set; }
        public bool CanWrite { get; private set; }

        #endregion public fields

        #region internal fields

        /// <summary>
        /// Points are keyed by a pair of integers; Count and enumeration cover only the values.
        /// </summary>
        internal Dictionary<Tuple<int, int>, SettingPoint> _SettingPointsDictionary = new Dictionary<Tuple<int, int>, SettingPoint>();

        #endregion internal fields

        #region protected internal constructors

        protected internal CANOpenSettingsTable(CANOpenSettingsTable other)
        {
            // The copy shares this dictionary, so points added to or bound through one table are
            // seen by the other.
            _SettingPointsDictionary = other._SettingPointsDictionary;
            CanRead = other.CanRead;
            CanWrite = other.CanWrite;
        }

        #endregion protected internal constructors

        #region public constructors

        public CANOpenSettingsTable()
        {
        }

        #endregion public constructors

        #region internal methods

        internal void AssignConnection(CANOpenDriver canOpenDriver)
        {
            // True only if every point's Index is a key of the driver's SDO dictionary and that
            // entry has a point whose Index equals SubIndex, with a null SubIndex compared as -1.
            // An empty table gives true.
            CanRead = _SettingPointsDictionary.Values.All(s =>
            canOpenDriver.SDODictionary.ContainsKey(s.Index) &&
            canOpenDriver.SDODictionary[s.Index].Points.Any(p =>
            p.Index == (s.SubIndex ?? -1)));
            CanWrite = CanRead;

            // When the check fails, the delegates the points already have are left unchanged.
            if (CanRead)
            {
                foreach (var sp in _SettingPointsDictionary.Values)
                    sp._ReadFunction = (i, j) =>
                        {
                            // Here j picks a point by its position in the Points sequence, not by
                            // the point's Index as in the check above. The value is refreshed with
                            // Update before it is read and cast to uint.
                            canOpenDriver.SDODictionary[i].Points.ToList()[j].Update();
                            return (uint)canOpenDriver.SDODictionary[i].Points.ToList()[j].Value;
                        };
            }

            if (CanWrite)
            {
                foreach (var sp in _SettingPointsDictionary.Values)
                    sp._WriteAction = (i, j, value) => canOpenDriver.SDODictionary[i].Points.ToList()[j].Write(value);
            }
        }

        #endregion internal methods

        #region public methods

        public IEnumerator<ISettingPoint> GetEnumerator()
        {
            return _SettingPointsDictionary.Values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _SettingPointsDictionary.Values.GetEnumerator();
        }

        #endregion public methods
    }
}
