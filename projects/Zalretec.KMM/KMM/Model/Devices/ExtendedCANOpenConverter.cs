using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMAPI.BAL.CANOpen;
using System;
using System.Collections.Generic;
using Zalretec.KM.Framework.Interfaces.ComObjects.Serial;
using Zalretec.KM.Framework.Enumerations;

namespace Zalretec.KMM.Model.Devices
{
    /// <summary>
    /// CANopenConverter with release and known flags, a firmware version range and UI and link
    /// metadata. IsReleased and IsKnown are virtual because the drive systems derived from this
    /// class AND further flags into them.
    /// </summary>
    public class ExtendedCANOpenConverter : CANOpenConverter, IDevice
    {
        #region Constructors
        /// <summary>
        /// KMM Model CANOpenConverter constructor
        /// </summary>
        public ExtendedCANOpenConverter(CANOpenConverter source) : base(source) { }

        /// <summary>
        /// Copies references. The copy and its source share one SequenceSnippets instance, so
        /// editing its properties affects both.
        /// </summary>
        protected internal ExtendedCANOpenConverter(ExtendedCANOpenConverter other) : base(other)
        {
            IsDriverReleased = other.IsDriverReleased;
            IsDriverKnown = other.IsDriverKnown;
            FwVersionMin = other.FwVersionMin;
            FwVersionMax = other.FwVersionMax;
            SupportedFeatures = other.SupportedFeatures;
            SequenceSnippets = other.SequenceSnippets;
            UserInterface = other.UserInterface;
            ControllerDatasheetLink = other.ControllerDatasheetLink;
            ProtocolLink = other.ProtocolLink;
        }
        #endregion
        #region Functions
        #endregion
        #region Properties
        /// <summary>
        /// Variable that shows if this driver has been released by Talbebex.
        /// <br></br>
        /// If false, this driver may still be usable for the current KM-Manager but is not released by Talbebex.
        /// </summary>
        public bool IsDriverReleased { get; set; }

        /// <summary>
        /// Variable that shows if this driver is known
        /// </summary>
        public bool IsDriverKnown { get; set; }

        /// <summary>
        /// Property stating whether the current device is released or not
        /// </summary>
        public virtual bool IsReleased => IsDriverReleased;

        /// <summary>
        /// Property stating whether the current device is known to ZalretecKM or not
        /// </summary>
        public virtual bool IsKnown => IsDriverKnown;

        /// <summary>
        /// Minimum concurrent device Firmware version
        /// </summary>
        public Version FwVersionMin { get; set; }

        /// <summary>
        /// Maximum concurrent device Firmware version
        /// </summary>
        public Version FwVersionMax { get; set; }

        /// <summary>
        /// List of features supported by the current device
        /// </summary>
        public FeaturesEnum SupportedFeatures { get; set; }

        /// <summary>
        /// Class holding aspects of sequence compilation for this device
        /// </summary>
        public SequenceSnippets SequenceSnippets { get; set; }

        /// <summary>
        /// XAML filename for controller speicific UI in the KM-Manager
        /// </summary>
        public string UserInterface { get; set; }

        /// <summary>
        /// Copied by the copy constructor, as is ProtocolLink. It stays null when not set.
        /// </summary>
        public Uri ControllerDatasheetLink { get; set; }

        public Uri ProtocolLink { get; set; }
        #endregion
    }
}
