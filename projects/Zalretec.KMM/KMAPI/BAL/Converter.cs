/*
 * Base types for a converter that sits on a serial connection and reaches drives on a bus. The
 * non-generic class supplies the serial connection and leaves Count, enumeration and UpdateDrives
 * to subclasses. The generic class implements Count, enumeration, an indexer and lookups from the
 * BusDrives dictionary, which is keyed by bus identifier.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Events;
using Zalretec.KM.Framework.Exceptions;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices;
using Zalretec.KM.Framework.Interfaces.Devices.Bus;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KMAPI.BAL;
using Zalretec.KMAPI.HAL;
using Zalretec.KMAPI.LLL;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalretec.KMAPI.BAL
{
    /// <summary>
    /// Base class to control a serial converter for busses.
    /// </summary>
    public abstract class Converter : SerialCommunicator, IConverter
    {
        #region public properties

        /// <summary>
        /// Count of drives on the converter.
        /// </summary>
        public abstract int Count { get; }

        #endregion public properties

        #region protected internal constructors

        protected internal Converter(Converter other) : base(other)
        {
        }

        #endregion protected internal constructors

        #region internal constructors

        internal Converter(IConnection connection) : base(connection)
        {
        }

        /// <summary>
        /// Creates a real Connection for the named port. The IConnection overload also accepts
        /// other connection types, as SimulateDevice does with a SimConnection.
        /// </summary>
        internal Converter(string port) : this(new Connection(port))
        {
        }
        #endregion internal constructors

        #region public methods

        /// <summary>
        /// Tries to update the bus participants.
        /// </summary>
        /// <exception cref="CommunicationException">Serial communication error.</exception>
        public abstract bool UpdateDrives();

        #endregion public methods

        #region IEnumerable implementation

        public abstract IEnumerator GetEnumerator();

        #endregion IEnumerable implementation
    }

    /// <summary>
    /// Base class to control a serial converter for busses.
    /// </summary>
    /// <typeparam name="TKey">Type of the unique key to recognice the drive.</typeparam>
    /// <typeparam name="TDevice">Type of the device connected to the bus, must implement IBusCommunicator.</typeparam>
    /// <seealso cref="System.Collections.IEnumerable" />
    /// <seealso cref="System.Collections.Generic.IEnumerable{TResult}" />
    public abstract class Converter<TKey, TDevice> : Converter, IConverter<TKey, TDevice> where TKey : struct, IComparable where TDevice : IBusCommunicator<TKey>
    {
        #region IEnumerable implementation

        /// <summary>
        /// Enumeration yields the devices only, in dictionary order, not their keys.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator() => BusDrives.Values.GetEnumerator();
        IEnumerator<TDevice> IEnumerable<TDevice>.GetEnumerator() => BusDrives.Values.GetEnumerator();

        #endregion IEnumerable implementation

        #region public properties

        public override int Count => BusDrives.Count;

        /// <summary>
        /// Throws KeyNotFoundException for an identifier that is not in BusDrives, so call Contains
        /// first when the identifier may be absent.
        /// </summary>
        public TDevice this[TKey identifier] => BusDrives[identifier];

        #endregion public properties

        #region protected internal constructors

        /// <summary>
        /// BusDrives is not copied: the new instance starts with its own empty dictionary from the
        /// field initializer.
        /// </summary>
        protected internal Converter(Converter<TKey, TDevice> other) : base(other)
        {
        }

        #endregion protected internal constructors

        #region internal constructors

        internal Converter(IConnection connection) : base(connection)
        {
        }

        public Converter(string port) : this(new Connection(port))
        {
        }
        #endregion internal constructors

        #region internal fields

        /// <summary>
        /// Holds the bus devices by identifier. Every member below reads or changes this one
        /// dictionary.
        /// </summary>
        public Dictionary<TKey, TDevice> BusDrives = new Dictionary<TKey, TDevice>();

        #endregion internal fields

        #region internal methods

        internal void Remove(TKey identifier)
        {
            // Removing an identifier that is not present does nothing and raises no error.
            BusDrives.Remove(identifier);
        }

        #endregion internal methods

        #region interface methods

        public bool Contains(TKey identifier) => BusDrives.ContainsKey(identifier);

        /// <summary>
        /// Searches by value with a linear scan over all devices, using the default equality of the
        /// device type.
        /// </summary>
        public bool Contains(TDevice busDrive) => BusDrives.ContainsValue(busDrive);

        #endregion interface methods
    }
}
