/*
 * Combines a CANopen controller board with a drive unit and its motor. It adds the drive unit's
 * article data, its release and known flags, and its routed IO pins. The release and known checks
 * join the driver flags from the base class with the drive-unit flags declared here.
 */
using Zalretec.KM.Framework.Interfaces;
using Zalretec.KM.Framework.Interfaces.ComObjects.CANOpen;
using Zalretec.KM.Framework.Interfaces.Motors;
using Zalretec.KMM.Model.Enumerations;
using Zalretec.KMAPI.BAL.CANOpen;
using System;
using System.Linq;
using System.Collections.Generic;

namespace Zalretec.KMM.Model.Devices
{
    public class CANOpenDriveSystem : ExtendedCANOpenControllerBoard, IDriveUnit
    {
        #region Constructors
        /// <summary>
        /// KMM Model CANOpenDrive constructor
        /// </summary>
        protected internal CANOpenDriveSystem(CANOpenDriveSystem other) : base(other)
        {
            //IDriveUnit
            DriveUnitArticleNumber      = other.DriveUnitArticleNumber;
            DriveUnitArticleIndex       = other.DriveUnitArticleIndex;
            DriveUnitArticleDesignation = other.DriveUnitArticleDesignation;
            DriveUnitArticleDescription = other.DriveUnitArticleDescription;
            DriveUnitProductName        = other.DriveUnitProductName;
            DriveUnitDatasheetLink      = other.DriveUnitDatasheetLink;

            
            // No public setter for articles, IMotor interface has no settable properties
            Motor = other.Motor; 
            // Motor, set just above, and RoutedIOs, set below, are reference copies. The copy
            // therefore shares the same motor object and IO dictionary with the original.
            IsMotorReleased = other.IsMotorReleased;
            IsDriveUnitReleased = other.IsDriveUnitReleased;
            IsDriveUnitKnown = other.IsDriveUnitKnown;

            //Routed Pins
            RoutedIOs = other.RoutedIOs;
        }

        public CANOpenDriveSystem(CANOpenDriver canOpenControllerBoard) : base(canOpenControllerBoard) { }
        #endregion

        #region Functions
        /// <summary>
        /// Takes the first SDO table that holds a point tagged CAN_BITRATE, then that point inside
        /// it. If no such table or point exists, the result is brNotAvailable (255).
        /// </summary>
        protected CanBitrates GetBitrate()
        {
            var sdoTable = SDODictionary.Values.FirstOrDefault(s => s.Points.Any(p => p.KMMTag == Zalretec.KM.Framework.Enumerations.KMMTag.CAN_BITRATE));

            var point = sdoTable?.Points.FirstOrDefault(p => p.KMMTag == Zalretec.KM.Framework.Enumerations.KMMTag.CAN_BITRATE);

            var index = CanBitrates.brNotAvailable;

            if (point != null)
            {
                point.Update();
                // The value is converted by enum number. CAN125k, CAN250k and CAN500k take 0, 1
                // and 2, so a value of 2 gives CAN500k.
                index = (CanBitrates)(int)point.Value;
            }

            return index;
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
        /// The system is released only when the driver, the motor and the drive unit are all
        /// released.
        /// </summary>
        public override bool IsReleased => IsDriverReleased && IsMotorReleased && IsDriveUnitReleased;
        /// <summary>
        /// Unlike IsReleased, the motor is not checked here.
        /// </summary>
        public override bool IsKnown => IsDriverKnown && IsDriveUnitKnown;
        public Dictionary<int, IoTypes> RoutedIOs { get; set; }
        #endregion
    }
}
