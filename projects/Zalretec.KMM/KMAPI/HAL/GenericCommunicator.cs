/*
 * Adds a comparable value identifier to a communicator. The constructors set it, and CompareTo
 * uses it as the ordering key.
 */
using Zalretec.KM.Framework.Interfaces.Devices;
using System;

namespace Zalretec.KMAPI.HAL
{
    public abstract class Communicator<T> : Communicator, ICommunicator<T> where T : struct, IComparable
    {
        #region Properties

        public abstract T Identifier { get; internal set; }

        #endregion

        #region Constructors

        protected internal Communicator(Communicator<T> other) : base(other)
        {
            Identifier = other.Identifier;
        }

        /// <summary>
        /// Assigns through the abstract property, so the derived override's setter runs here.
        /// </summary>
        internal Communicator(T identifier)
        {
            Identifier = identifier;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Orders by Identifier alone; serial and article numbers play no part.
        /// </summary>
        public int CompareTo(ICommunicator<T> other)
        {
            return Identifier.CompareTo(other.Identifier);
        }

        #endregion
    }
}
