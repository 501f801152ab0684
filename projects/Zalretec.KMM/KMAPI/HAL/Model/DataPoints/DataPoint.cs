/*
 * Defines the common shape of a data point: descriptive metadata, the raw bytes received for it,
 * and a Value computed from those bytes on each read. Tables hand each point its slice through
 * AssignRawValue, and the generic layer routes Value to the typed GetParsedValue.
 */
using Zalretec.Formulator;
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using System;

namespace Zalretec.KMAPI.HAL.Model.DataPoints
{
    public abstract class DataPoint : IDataPoint
    {
        public string Name { get; internal set; }

        public abstract byte Size { get; }

        public abstract System.Type Type { get; }

        public string Unit { get; internal set; }

        public string ParamID { get; internal set; }

        public double Factor { get; set; }

        public string Formula { get; set; }

        public abstract object Value { get; }

        public KMMTag? KMMTag { get; internal set; } = null;

        public byte[] RawValue { get; protected set; }

        /// <summary>
        /// The base stores the array as given; bit-field points override this to trim the array or
        /// ignore it based on width.
        /// </summary>
        internal virtual void AssignRawValue(byte[] array)
        {
            RawValue = array;
        }

        public bool Show { get; internal set; } = true;

        /// <summary>
        /// Defaults to all four listed levels combined, so a point is open to each of them unless
        /// this is set otherwise.
        /// </summary>
        public UserLevel UserLevel { get; internal set; } = UserLevel.Invalid | UserLevel.CustomerService | UserLevel.Engineering | UserLevel.Production;

        protected DataPoint()
        {
        }
    }

    public abstract class DataPoint<T> : DataPoint
    {
        public abstract T GetParsedValue();

        public override Type Type { get { return typeof(T); } }

        /// <summary>
        /// Boxes the typed result, so callers unboxing Value must use exactly T.
        /// </summary>
        public override object Value { get { return this.GetParsedValue(); } }

    }
}
