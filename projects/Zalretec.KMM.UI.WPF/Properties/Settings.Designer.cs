namespace Zalretec.KMM.UI.WPF.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.12.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Identifier")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility SerialNumberVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["SerialNumberVisibility"]; }
            set { this["SerialNumberVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("User")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.AppMode CurrentAppMode
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.AppMode)this["CurrentAppMode"]; }
            set { this["CurrentAppMode"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("50000")]
        public uint PositionRangeDegree
        {
            get { return (uint)this["PositionRangeDegree"]; }
            set { this["PositionRangeDegree"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UserCommandsCollection
        {
            get { return (string)this["UserCommandsCollection"]; }
            set { this["UserCommandsCollection"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5000")]
        public int PingTimerIntervalMs
        {
            get { return (int)this["PingTimerIntervalMs"]; }
            set { this["PingTimerIntervalMs"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int SearchNewDevicesTimerIntervalMs
        {
            get { return (int)this["SearchNewDevicesTimerIntervalMs"]; }
            set { this["SearchNewDevicesTimerIntervalMs"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int UpdateTimerIntervalMs
        {
            get { return (int)this["UpdateTimerIntervalMs"]; }
            set { this["UpdateTimerIntervalMs"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("FlowChartEditor")]
        public global::Zalretec.KMM.Model.Enumerations.SequenceEditor SelectedSequenceEditor
        {
            get { return (global::Zalretec.KMM.Model.Enumerations.SequenceEditor)this["SelectedSequenceEditor"]; }
            set { this["SelectedSequenceEditor"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SuppressDownload
        {
            get { return (bool)this["SuppressDownload"]; }
            set { this["SuppressDownload"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool PingTimerEnabled
        {
            get { return (bool)this["PingTimerEnabled"]; }
            set { this["PingTimerEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool SearchNewDevicesTimerEnabled
        {
            get { return (bool)this["SearchNewDevicesTimerEnabled"]; }
            set { this["SearchNewDevicesTimerEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Identifier")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility SequenceHeaderVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["SequenceHeaderVisibility"]; }
            set { this["SequenceHeaderVisibility"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public uint RWPWriteKey
        {
            get { return (uint)this["RWPWriteKey"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/bootloader/")]
        public string BootloaderDownloadDirectory
        {
            get { return (string)this["BootloaderDownloadDirectory"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/firmware/")]
        public string FirmwareDownloadUrl
        {
            get { return (string)this["FirmwareDownloadUrl"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/oblerixmanager/application/")]
        public string LinkerScriptDownloadUrl
        {
            get { return (string)this["LinkerScriptDownloadUrl"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/oblerixmanager/application/KMManagerAppData.xml")]
        public string AppDataDownloadUrl
        {
            get { return (string)this["AppDataDownloadUrl"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/oblerixmanager/tools/KMMUpdaterTool.exe")]
        public string KMMUpdaterToolDownloadPath
        {
            get { return (string)this["KMMUpdaterToolDownloadPath"]; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("aäbcdefghijklmnoöpqrstuüvwxyzAÄBCDEFGHIJKLMNOÖPQRSTUÜVWXYZ0123456789 ?/!_-()%*+&")]
        public string AllowedSequenceDescriptionChars
        {
            get { return (string)this["AllowedSequenceDescriptionChars"]; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool UpdateTimerEnabled
        {
            get { return (bool)this["UpdateTimerEnabled"]; }
            set { this["UpdateTimerEnabled"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-home.example/")]
        public string KMHomepageUrl
        {
            get { return (string)this["KMHomepageUrl"]; }
            set { this["KMHomepageUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.SpecialSettingAttribute(global::System.Configuration.SpecialSetting.WebServiceUrl)]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-drives.example/download/oblerixmanager/application/KMM-ReleaseNotes.html")]
        public string KMMReleaseNotesUrl
        {
            get { return (string)this["KMMReleaseNotesUrl"]; }
            set { this["KMMReleaseNotesUrl"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Error")]
        public global::Zalretec.KM.Framework.Enumerations.LogLevel LogLevelDisplayed
        {
            get { return (global::Zalretec.KM.Framework.Enumerations.LogLevel)this["LogLevelDisplayed"]; }
            set { this["LogLevelDisplayed"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SelectedDevice")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility DigitalInputsVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["DigitalInputsVisibility"]; }
            set { this["DigitalInputsVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SelectedDevice")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility SequenceMemoryUsageVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["SequenceMemoryUsageVisibility"]; }
            set { this["SequenceMemoryUsageVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Identifier")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility ArticleNumberVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["ArticleNumberVisibility"]; }
            set { this["ArticleNumberVisibility"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://www.stepper-home.example/downloads/")]
        public string DatasheetsWebsiteURL
        {
            get { return (string)this["DatasheetsWebsiteURL"]; }
            set { this["DatasheetsWebsiteURL"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SelectedDevice")]
        public global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility NmtStateVisibility
        {
            get { return (global::Zalretec.KMM.UI.WPF.Models.Enumerations.PropertyVisibility)this["NmtStateVisibility"]; }
            set { this["NmtStateVisibility"] = value; }
        }

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("https://stepper-drives.example/download/DOCs/protocols/100524_KannCanOpen_COM_Descr_up-to-FW-3-0-xxx.pdf")]
        public string OldCanOpenComProtocolLink
        {
            get { return (string)this["OldCanOpenComProtocolLink"]; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfUnsignedInt xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public global::System.Collections.Generic.List<uint> AutoSearchDevices
        {
            get { return (global::System.Collections.Generic.List<uint>)this["AutoSearchDevices"]; }
            set { this["AutoSearchDevices"] = value; }
        }
    }
}
