/*
 * Combines a serial controller board with a drive unit and its motor. It adds drive-unit article
 * data, release and known flags, and routed IO pins. The copy constructor first lets the base
 * class copy the controller data, then copies the drive-unit members. The overridden IsReleased
 * and IsKnown tighten the base checks by adding the drive-unit flags.
 */
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.Devices.Serial;
using Zalretec.KM.Framework.Interfaces.Motors;
using Zalretec.KMAPI.BAL;
using System.Collections.Generic;
using Zalretec.KMM.Model.Enumerations;
using System;

namespace Zalretec.KMM.Model.Devices
{
    public class SerialDriveSystem : ExtendedSerialControllerBoard, ISerialDriveUnit, IDriveUnit
    {
        #region Constructors
        /// <summary>
        /// SerialDriveSystem constructor
        /// </summary>
        public SerialDriveSystem(SerialDriver controllerBoard) : base(controllerBoard) { }

        /// <summary>
        /// Motor and RoutedIOs are copied by reference, so the copy and the original share one
        /// motor object and one IO dictionary.
        /// </summary>
        protected internal SerialDriveSystem(SerialDriveSystem other) : base(other)
        {
            //IDriveUnit
            DriveUnitArticleNumber = other.DriveUnitArticleNumber;
            DriveUnitArticleIndex = other.DriveUnitArticleIndex;
            DriveUnitArticleDesignation = other.DriveUnitArticleDesignation;
            DriveUnitArticleDescription = other.DriveUnitArticleDescription;
            DriveUnitProductName = other.DriveUnitProductName;
            DriveUnitDatasheetLink = other.DriveUnitDatasheetLink;

            
            // No public setter for articles, IMotor interface has no settable properties
            Motor = other.Motor; 
            IsMotorReleased = other.IsMotorReleased;
            IsDriveUnitReleased = other.IsDriveUnitReleased;
            IsDriveUnitKnown = other.IsDriveUnitKnown;

            //Routed Pins
            RoutedIOs = other.RoutedIOs;
        }
        #endregion

        #region Properties
        //IDriveUnit
        public int DriveUnitArticleNumber { get; set; }
        public byte DriveUnitArticleIndex { get; set; }
        public string DriveUnitArticleDesignation { get; set; }
        public string DriveUnitArticleDescription { get; set; }
        public string DriveUnitProductName { get; set; }
        public Uri DriveUnitDatasheetLink { get; set; }

        public IMotor Motor { get; set; }
        public bool IsMotorReleased { get; set; }
        public bool IsDriveUnitReleased { get; set; }
        public bool IsDriveUnitKnown { get; set; }
        /// <summary>
        /// A fresh instance starts with all flags false, so this stays false until all three flags
        /// are set.
        /// </summary>
        public override bool IsReleased => IsDriverReleased && IsMotorReleased && IsDriveUnitReleased;
        /// <summary>
        /// Only the driver and drive-unit known flags count here; the motor is ignored.
        /// </summary>
        public override bool IsKnown => IsDriverKnown && IsDriveUnitKnown;
        public Dictionary<int, IoTypes> RoutedIOs { get; set; }
        #endregion
    }
}
