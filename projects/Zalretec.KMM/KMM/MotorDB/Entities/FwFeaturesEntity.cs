/*
 * Describes one firmware's features both as a database row and as an XML element. The identifying
 * and script fields map to columns and to XML attributes. The seventeen feature booleans map only
 * to columns and are hidden from XML. The Features property joins the two views: its getter folds
 * the booleans into one FeaturesEnum value that the XML serializer writes as a single attribute,
 * and its setter unpacks that value back into the booleans when XML is read. No field stores
 * Features itself, so the booleans are the only state.
 */
using System;
using System.Xml.Serialization;
using Zalretec.KMM.Model.Enumerations;

namespace Zalretec.KMM.MotorDB.Entities
{
    public class FwFeaturesEntity : Entity
    {
        /// <summary>
        /// The column and XML names carry a Firmware prefix that the property names lack; the
        /// attribute strings, not the property names, bind to stored data, so renaming a property
        /// leaves storage and XML unchanged.
        /// </summary>
        [Column("FirmwareArticleNumber", true)]
        [XmlAttribute("FirmwareArticleNumber")]
        public int ArticleNumber { get; set; }

        [Column("FirmwareVersion", true)]
        [XmlAttribute("FirmwareVersion")]
        public int Version { get; set; }

        [Column("LinkerScript", true)]
        [XmlAttribute("LinkerScript")]
        public string LinkerScript { get; set; }

        [Column("StartupScript", true)]
        [XmlAttribute("StartupScript")]
        public string StartupScript { get; set; }

        /// <summary>
        /// The column name, XML name and property name all differ here (SequenceSnippet,
        /// SequenceSnippetID, SequenceSnippetsID), so search by the attribute strings when tracing
        /// this value.
        /// </summary>
        [Column("SequenceSnippet", true)]
        [XmlAttribute("SequenceSnippetID")]
        public int SequenceSnippetsID { get; set; }

        [Column("UserSizeKB", true)]
        [XmlAttribute("UserSizeKB")]
        public int UserSizeKB { get; set; }

        /// <summary>
        /// Every feature boolean carries XmlIgnore, so in XML it survives only as a flag inside
        /// Features; a new boolean must also be added to both the getter and the setter of
        /// Features, or it is lost on an XML round trip.
        /// </summary>
        [Column("fFeSPS", false)]
        [XmlIgnore]
        public bool UserSPS { get; set; }

        [Column("fFeNVVar", false)]
        [XmlIgnore]
        public bool NonVolatileVariables { get; set; }

        [Column("fFeCOMCMD", false)]
        [XmlIgnore]
        public bool ComCommand { get; set; }

        [Column("fFeSpeedLim", false)]
        [XmlIgnore]
        public bool SpeedLimit { get; set; }

        [Column("fFeEXTRAFUNC", false)]
        [XmlIgnore]
        public bool ExtraFunction { get; set; }

        [Column("fFeCANRXTX", false)]
        [XmlIgnore]
        public bool CANOpenRxTxEnabled { get; set; }

        [Column("fFeCOMMoveEnable", false)]
        [XmlIgnore]
        public bool COMMoveEnabled { get; set; }

        [Column("fFeFillDummyFunc", false)]
        [XmlIgnore]
        public bool FillDummyFunc { get; set; }

        [Column("fFeURAM_128B", false)]
        [XmlIgnore]
        public bool URAM_128B { get; set; }

        [Column("fFeRS232RxEvent", false)]
        [XmlIgnore]
        public bool RS232RxEvent { get; set; }

        [Column("fFe100msEvent", false)]
        [XmlIgnore]
        public bool _100msEvent { get; set; }

        [Column("fFeSetPosition", false)]
        [XmlIgnore]
        public bool SetPosition { get; set; }

        [Column("fFeGetDrvParam", false)]
        [XmlIgnore]
        public bool GetDrvParam { get; set; }

        [Column("fFeFix24FuncSize", false)]
        [XmlIgnore]
        public bool Fix24FuncSize { get; set; }

        [Column("fFeCANfuncTXpure", false)]
        [XmlIgnore]
        public bool CANfuncTXpure { get; set; }

        [Column("fFeGenericCMD", false)]
        [XmlIgnore]
        public bool GenericCMD { get; set; }

        [Column("fFeUNVRAM_28B", false)]
        [XmlIgnore]
        public bool UNVRAM_28B { get; set; }

        /// <summary>
        /// The value is derived, not stored: each read rebuilds it from the seventeen booleans, and
        /// a false boolean contributes FeaturesEnum.Undefined in place of its own flag. For
        /// example, with only UserSPS and SpeedLimit true, the result is UserSPS | SpeedLimit OR-ed
        /// with Undefined for the other fifteen. Unlike the booleans it is built from, this
        /// property has no Column attribute.
        /// </summary>
        [XmlAttribute("Features")]
        public FeaturesEnum Features { get => (UserSPS ? FeaturesEnum.UserSPS : FeaturesEnum.Undefined) |
                                              (NonVolatileVariables ? FeaturesEnum.NonVolatileVariables : FeaturesEnum.Undefined) |
                                              (ComCommand ? FeaturesEnum.ComCommand : FeaturesEnum.Undefined) |
                                              (SpeedLimit ? FeaturesEnum.SpeedLimit : FeaturesEnum.Undefined) |
                                              (ExtraFunction ? FeaturesEnum.ExtraFunction : FeaturesEnum.Undefined) |
                                              (CANOpenRxTxEnabled ? FeaturesEnum.CANOpenRxTxEnabled : FeaturesEnum.Undefined) |
                                              (COMMoveEnabled ? FeaturesEnum.COMMoveEnabled : FeaturesEnum.Undefined) |
                                              (FillDummyFunc ? FeaturesEnum.FillDummyFunc : FeaturesEnum.Undefined) |
                                              (URAM_128B ? FeaturesEnum.URAM_128B : FeaturesEnum.Undefined) |
                                              (RS232RxEvent ? FeaturesEnum.RS232RxEvent : FeaturesEnum.Undefined) |
                                              (_100msEvent ? FeaturesEnum._100msEvent : FeaturesEnum.Undefined) |
                                              (SetPosition ? FeaturesEnum.SetPosition : FeaturesEnum.Undefined) |
                                              (GetDrvParam ? FeaturesEnum.GetDrvParam : FeaturesEnum.Undefined) |
                                              (Fix24FuncSize ? FeaturesEnum.Fix24FuncSize : FeaturesEnum.Undefined) |
                                              (CANfuncTXpure ? FeaturesEnum.CANfuncTXpure : FeaturesEnum.Undefined) |
                                              (GenericCMD ? FeaturesEnum.GenericCMD : FeaturesEnum.Undefined) |
                                              (UNVRAM_28B ? FeaturesEnum.UNVRAM_28B : FeaturesEnum.Undefined);
            // The setter overwrites all seventeen booleans, so a flag absent from value clears its
            // boolean rather than leaving it as it was; setting UserSPS | SpeedLimit turns every
            // other feature off. Bits of value that match none of these flags are stored in no
            // property.
            set
            {
                UserSPS = value.HasFlag(FeaturesEnum.UserSPS);
                NonVolatileVariables = value.HasFlag(FeaturesEnum.NonVolatileVariables);
                ComCommand = value.HasFlag(FeaturesEnum.ComCommand);
                SpeedLimit = value.HasFlag(FeaturesEnum.SpeedLimit);
                ExtraFunction = value.HasFlag(FeaturesEnum.ExtraFunction);
                CANOpenRxTxEnabled = value.HasFlag(FeaturesEnum.CANOpenRxTxEnabled);
                COMMoveEnabled = value.HasFlag(FeaturesEnum.COMMoveEnabled);
                FillDummyFunc = value.HasFlag(FeaturesEnum.FillDummyFunc);
                URAM_128B = value.HasFlag(FeaturesEnum.URAM_128B);
                RS232RxEvent = value.HasFlag(FeaturesEnum.RS232RxEvent);
                _100msEvent = value.HasFlag(FeaturesEnum._100msEvent);
                SetPosition = value.HasFlag(FeaturesEnum.SetPosition);
                GetDrvParam = value.HasFlag(FeaturesEnum.GetDrvParam);
                Fix24FuncSize = value.HasFlag(FeaturesEnum.Fix24FuncSize);
                CANfuncTXpure = value.HasFlag(FeaturesEnum.CANfuncTXpure);
                GenericCMD = value.HasFlag(FeaturesEnum.GenericCMD);
                UNVRAM_28B = value.HasFlag(FeaturesEnum.UNVRAM_28B);
            }
        }
    }
}
