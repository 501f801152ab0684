using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zalretec.Framework;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;

namespace Zalretec.KMAPI.BAL.CANOpen
{
    /// <summary>
    ///     Represents a single SDO Table of a CANOpenDevice.
    /// </summary>
    public class SDOTable : IEnumerable<SDOPoint>, ISDOTable
    {
        #region FIELDS

        /// <summary>
        ///     Collection of SDO Points accessible via index operator.
        /// </summary>
        private Dictionary<Byte, SDOPoint> _Points;

        /// <summary>
        /// Set by AssignDrive and handed to every point; null until AssignDrive has run.
        /// </summary>
        protected Func<Byte, UInt32>       _ReadFunction;
        protected Action<Byte, UInt32, Byte> _WriteAction;
        #endregion

        #region PROPERTIES

        /// <summary>
        ///     Gets the index of this SDOTable. Corresponds to the object dictionary index of this SDO object.
        /// </summary>
        public UInt16 Index { get; set; }

        /// <summary>
        ///     Gets the name of this SDOTable.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        ///     Gets a description of this SDOTable.
        /// </summary>
        public String Description { get; set; }

        /// <summary>
        ///     Gets the amount of sub-objects associated with this SDOTable.
        /// </summary>
        public Int32 Count
        {
            get { return _Points.Count; }
        }

        /// <summary>
        ///     Gets the points in this SDOTable.
        /// </summary>
        public IEnumerable<ISDOPoint> Points { get { return this._Points.Values; } }

        /// <summary>
        ///     Gets an <see cref="SDOPoint"></see> located at <paramref name="index"> </paramref>.
        /// </summary>
        /// <param name="index">Index key for <see cref="SDOPoint"></see>.</param>
        /// <returns>
        ///     An <see cref="SDOPoint"></see> that corresponds to the given <paramref name="index">index</paramref>.
        /// </returns>
        public SDOPoint this[Byte index]
        {
            // Throws KeyNotFoundException for a subindex that has no point.
            get { return _Points[index]; }
        }
        #endregion

        #region CONSTRUCTORS

        /// <summary>
        ///     Copy constructor for <see cref="SDOTable"></see> class.
        /// </summary>
        /// <param name="other">An <see cref="SDOTable"></see> object.</param>
        protected SDOTable(SDOTable other)
        {
            // The copy shares the same dictionary instance, so points added through either table
            // show up in both.
            this._Points = other._Points;
            this._ReadFunction = other._ReadFunction;
            this._WriteAction = other._WriteAction;
            this.Index = other.Index;
            this.Name = other.Name;
        }

        /// <summary>
        ///     Creates an instance of <see cref="SDOTable"></see> class.
        /// </summary>
        public SDOTable()
        {
            this._Points = new Dictionary<Byte, SDOPoint>();
        }
        #endregion

        #region METHODS

        /// <summary>
        ///     Returns a <see cref="String"></see> that represents the current <see cref="SDOTable"></see> object.
        /// </summary>
        /// <returns>A <see cref="String"></see> that represents the current <see cref="SDOTable"></see> object.</returns>
        public override String ToString()
        {
            // Index 0x1018 named Identity with 4 points gives "0x1018 Identity | #Subindexes 4".
            return String.Format("0x{0:X4} {1} | #Subindexes {2}", Index, Name, Count);
        }

        /// <summary>
        ///     Assign reading and writing functions to this CAN open driver.
        /// </summary>
        /// <param name="driver"></param>
        internal void AssignDrive (CANOpenDriver driver)
        {
            // The lambdas read Index when they are called, not when they are assigned, so changing
            // Index later sends reads and writes to the new object dictionary index.
            _ReadFunction  =     (subIndex => driver.ReadSDO(Index, subIndex));
            _WriteAction = ((subIndex, value, size) => driver.WriteSDO(Index, subIndex, value, size));
            // Pushes the new delegates to points that are already in the table; points added later
            // get them through Add, so the order of Add and AssignDrive does not matter.
            this._Points.Values.ForEach (
                                         p =>
                                         {
                                             p._ReadFunction = this._ReadFunction;
                                             p._WriteAction = this._WriteAction;
                                         });
        }

        /// <summary>
        /// Returns false and leaves the table unchanged when a point with the same subindex exists,
        /// so the first point added for a subindex wins.
        /// </summary>
        internal Boolean Add(SDOPoint subSdo)
        {
            if (_Points.ContainsKey(subSdo.Index)) return false;
            // Points added before AssignDrive get null delegates here and receive real ones when
            // AssignDrive runs.
            subSdo._ReadFunction = _ReadFunction;
            subSdo._WriteAction = _WriteAction;
            _Points.Add(subSdo.Index, subSdo);
            return true;
        }


        #endregion

        #region SUPPORT - INTERFACES

        /// <summary>
        ///     Enumerates all <see cref="SDOPoint"></see> objects located in this <see cref="SDOTable"></see> instance.
        /// </summary>
        /// <returns>
        ///     An <see cref="IEnumerable{SDOPoint}"></see> object. Iterate to acces individual
        ///     <see cref="SDOPoint"></see> objects.
        /// </returns>
        public IEnumerator<SDOPoint> GetEnumerator()
        {
            return this._Points.Values.GetEnumerator();
        }

        /// <summary>
        ///     Enumerates all <see cref="SDOPoint"></see> objects located in this <see cref="SDOTable"></see> instance.
        /// </summary>
        /// <returns>
        ///     An <see cref="IEnumerable{SDOPoint}"></see> object. Iterate to acces individual
        ///     <see cref="SDOPoint"></see> objects.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this._Points.Values.GetEnumerator();
        }

        #endregion
    }
}
