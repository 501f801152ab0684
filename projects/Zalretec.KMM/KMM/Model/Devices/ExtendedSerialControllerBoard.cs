using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMM.Model.Interfaces;
using Zalretec.KMAPI.BAL;
using System;
using System.Collections.Generic;

namespace Zalretec.KMM.Model.Devices
{
    /// <summary>
    /// Device model that DBManager.CompleteDevice fills from the motor database or the local XML
    /// store, on top of the SerialDriver base.
    /// </summary>
    public class ExtendedSerialControllerBoard : SerialDriver, IDevice
    {
        #region Constructors
        /// <summary>
        /// KMM Model ControllerBoard constructor
        /// </summary>
        public ExtendedSerialControllerBoard(SerialDriver source) : base(source) { }

        /// <summary>
        /// Copies every property declared in this class; the SerialDriver copy constructor copies
        /// the base part.
        /// </summary>
        protected internal ExtendedSerialControllerBoard(ExtendedSerialControllerBoard other) : base(other)
        {
            IsDriverReleased = other.IsDriverReleased;
            IsDriverKnown = other.IsDriverKnown;
            SupportedFeatures = other.SupportedFeatures;
            SequenceSnippets = other.SequenceSnippets;
            UserSize = other.UserSize;
            FwVersionMin = other.FwVersionMin;
            FwVersionMax = other.FwVersionMax;

            UserInterface = other.UserInterface;
            ControllerDatasheetLink = other.ControllerDatasheetLink;
            ProtocolLink = other.ProtocolLink;

            MotorDriver = other.MotorDriver;

            RatedVoltage = other.RatedVoltage;
            MinVoltage = other.MinVoltage;
            MaxVoltage = other.MaxVoltage;

            RatedCurrent = other.RatedCurrent;

            // IOs is assigned, not cloned, so both boards share one dictionary and a change made
            // through one shows in the other.
            IOs = other.IOs;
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
        /// List of features supported by the current device
        /// </summary>
        public FeaturesEnum SupportedFeatures { get; set; }

        /// <summary>
        /// Class holding aspects of sequence compilation for this device
        /// </summary>
        public SequenceSnippets SequenceSnippets { get; set; }

        /// <summary>
        /// The desired userwindow size
        /// </summary>
        public UserSize UserSize { get; set; }

        /// <summary>
        /// Minimum concurrent device Firmware version
        /// </summary>
        public Version FwVersionMin { get; set; }

        /// <summary>
        /// Maximum concurrent device Firmware version
        /// </summary>
        public Version FwVersionMax { get; set; }

        /// <summary>
        /// XAML filename for controller specific UI in the KM-Manager
        /// </summary>
        public string UserInterface { get; set; }

        /// <summary>
        /// Null when no datasheet link is stored for the board; CompleteDevice sets it only after
        /// the board entity is found.
        /// </summary>
        public Uri ControllerDatasheetLink { get; set; }

        /// <summary>
        /// Null when the stored protocol link is blank or not an absolute URI.
        /// </summary>
        public Uri ProtocolLink { get; set; }

        /// <summary>
        /// Stays unset when the motor driver entity can't be loaded from either store.
        /// </summary>
        public MotorDriver MotorDriver { get; set; }

        public int RatedVoltage { get; set; }

        public int MinVoltage { get; set; }

        public int MaxVoltage { get; set; }

        /// <summary>
        /// Rated operating current given in mA
        /// </summary>
        public int RatedCurrent { get; set; }

        /// <summary>
        /// Dictionary holding all device pins that can be configured.
        /// </summary>
        public Dictionary<int, IoTypes> IOs { get; set; }
        #endregion
    }
}
