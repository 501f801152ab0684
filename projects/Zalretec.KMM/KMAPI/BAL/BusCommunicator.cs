/*
 * Base for a device reached through a bus converter: it adds the IConverter it talks through to
 * the identifier-based state of Communicator.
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

namespace Zalretec.KMAPI.BAL
{
    /// <summary>
    /// Describes an communicator on a bus system.
    /// </summary>
    /// <seealso cref="Communicator{T}" />
    public abstract class BusCommunicator<T> : Communicator<T>, IBusCommunicator<T> where T : struct, IComparable
    {
        #region public properties

        public IConverter Converter { get; }

        #endregion public properties

        #region protected internal constructors

        /// <summary>
        /// The copy shares the other instance's converter object.
        /// </summary>
        protected internal BusCommunicator(BusCommunicator<T> other) : base(other)
        {
            Converter = other.Converter;
        }

        #endregion protected internal constructors

        #region internal constructors

        /// <summary>
        /// The identifier goes to the base class. The converter is stored as given and cannot be
        /// changed afterwards.
        /// </summary>
        internal BusCommunicator(IConverter converter, T identifier) : base(identifier)
        {
            Converter = converter;
        }

        #endregion internal constructors
    }
}
