/*
 * Base class for a device that talks over a bus. It combines article identity with a serial
 * number, firmware, bootloader, datasheet link and settings. Equality, hashing and the == operator
 * all rest on the same three values: serial number, article number and article index. So two
 * distinct objects describing the same device compare equal. Derived classes supply the bus, the
 * settings and the way the device is released in Dispose.
 */
using Zalretec.KM.Framework.Enumerations;
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Interfaces.Devices;
using System;

namespace Zalretec.KMAPI.HAL
{
    public abstract class Communicator : Article, ICommunicator
    {
        #region Properties
        public abstract BusDefinition Bus { get; }

        public UInt32 SerialNumber { get; internal set; }

        public Firmware Firmware { get; internal set; }

        IFirmware ICommunicator.Firmware => Firmware;

        public Bootloader Bootloader { get; internal set; }

        IBootloader ICommunicator.Bootloader => Bootloader;

        public Uri DatasheetLink { get; internal set; }

        public abstract ISettingsTable Settings { get; }
        #endregion

        #region Constructors

       internal Communicator() { }

        /// <summary>
        /// Copies identity through the Article constructor, then shares the source's firmware,
        /// bootloader and link objects by reference rather than cloning them.
        /// </summary>
        protected internal Communicator(Communicator other) : base(other)
        {
            SerialNumber = other.SerialNumber;
            ProductName = other.ProductName;
            Firmware = other.Firmware;
            Bootloader = other.Bootloader;
            DatasheetLink = other.DatasheetLink;
        }
		#endregion

		#region Operator Overload   
		/// <summary>
		/// Two nulls are equal, and a null left side never equals a non-null right side. Otherwise
		/// the decision goes to Equals.
		/// </summary>
		public static bool operator ==(Communicator com1, Communicator com2)
        {
            if (com1 is null)
            {
                if (com2 is null)
                    return true;

                return false;
            }
            else
                return com1.Equals(com2);
        }

        public static bool operator !=(Communicator com1, Communicator com2)
        {
            return !(com1 == com2);
        }

		#endregion

		#region Methods

		/// <summary>
		/// Sums the three equality values, so equal objects share a hash; for example, serial 5,
		/// article 100 and index 2 give 107.
		/// </summary>
		public override int GetHashCode()
        {
            return (int)SerialNumber + ArticleNumber + ArticleIndex;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ICommunicator);
        }

        /// <summary>
        /// The this == other test compares references, because other is typed as the interface and
        /// the overloaded operator does not apply. It only shortcuts the field comparison.
        /// </summary>
        public bool Equals(ICommunicator other)
        {
            if (other is null)
                return false;

            // are the object identical
            if (this == other)
                return true;
            else
                // have both objects the same serial number
                return (SerialNumber == other.SerialNumber) &&
                    // have both objects the same article number
                    (ArticleNumber == other.ArticleNumber) &&
                    // have both objects the same article index
                    (ArticleIndex == other.ArticleIndex);
        }

        /// <summary>
        /// A blank or whitespace designation is shown as UNKNOWN, and the index is padded to three
        /// digits; for example, designation X, number 4711 and index 3 give X (4711.003).
        /// </summary>
        public override String ToString()
        {
            String designation = String.IsNullOrEmpty(ArticleDesignation) || String.IsNullOrWhiteSpace(ArticleDesignation) ? "UNKNOWN" : ArticleDesignation;

            return String.Format("{0} ({1}.{2:000})", designation, ArticleNumber, ArticleIndex);
        }

        #endregion

        #region Dispose

        public abstract void Dispose();

        #endregion
    }
}
