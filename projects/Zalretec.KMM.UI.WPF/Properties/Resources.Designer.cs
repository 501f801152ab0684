namespace Zalretec.KMM.UI.WPF.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Zalretec.KMM.UI.WPF.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string AboutString
        {
            get { return ResourceManager.GetString("AboutString", resourceCulture); }
        }

        public static string ArticleNumberString
        {
            get { return ResourceManager.GetString("ArticleNumberString", resourceCulture); }
        }

        public static string ConfigurationString
        {
            get { return ResourceManager.GetString("ConfigurationString", resourceCulture); }
        }

        public static string ControlString
        {
            get { return ResourceManager.GetString("ControlString", resourceCulture); }
        }

        public static string DegreeString
        {
            get { return ResourceManager.GetString("DegreeString", resourceCulture); }
        }

        public static string DeleteSequenceTooltip
        {
            get { return ResourceManager.GetString("DeleteSequenceTooltip", resourceCulture); }
        }

        public static string DigitalInputsString
        {
            get { return ResourceManager.GetString("DigitalInputsString", resourceCulture); }
        }

        public static string DigitalInputsVisibilityString
        {
            get { return ResourceManager.GetString("DigitalInputsVisibilityString", resourceCulture); }
        }

        public static string DocumentEditorButtonTooltip
        {
            get { return ResourceManager.GetString("DocumentEditorButtonTooltip", resourceCulture); }
        }

        public static string FlowChartEditorButtonTooltip
        {
            get { return ResourceManager.GetString("FlowChartEditorButtonTooltip", resourceCulture); }
        }

        public static string HelpTooltip
        {
            get { return ResourceManager.GetString("HelpTooltip", resourceCulture); }
        }

        public static string IdentifierString
        {
            get { return ResourceManager.GetString("IdentifierString", resourceCulture); }
        }

        public static string InformationString
        {
            get { return ResourceManager.GetString("InformationString", resourceCulture); }
        }

        public static global::System.Drawing.Bitmap oblerix_logo
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("oblerix_logo", resourceCulture); }
        }

        public static string LoadLastSequenceTooltip
        {
            get { return ResourceManager.GetString("LoadLastSequenceTooltip", resourceCulture); }
        }

        public static string LoadSequenceTooltip
        {
            get { return ResourceManager.GetString("LoadSequenceTooltip", resourceCulture); }
        }

        public static string MemoryUsageString
        {
            get { return ResourceManager.GetString("MemoryUsageString", resourceCulture); }
        }

        public static string NewSequenceTooltip
        {
            get { return ResourceManager.GetString("NewSequenceTooltip", resourceCulture); }
        }

        public static string NmtStateString
        {
            get { return ResourceManager.GetString("NmtStateString", resourceCulture); }
        }

        public static string NoActiveSequenceString
        {
            get { return ResourceManager.GetString("NoActiveSequenceString", resourceCulture); }
        }

        public static string NoneString
        {
            get { return ResourceManager.GetString("NoneString", resourceCulture); }
        }

        public static string ProgramSequenceTooltip
        {
            get { return ResourceManager.GetString("ProgramSequenceTooltip", resourceCulture); }
        }

        public static string RestartDeviceMessageBoxCaption
        {
            get { return ResourceManager.GetString("RestartDeviceMessageBoxCaption", resourceCulture); }
        }

        public static string RestartDeviceMessageBoxContent
        {
            get { return ResourceManager.GetString("RestartDeviceMessageBoxContent", resourceCulture); }
        }

        public static string SaveSequenceAsTooltip
        {
            get { return ResourceManager.GetString("SaveSequenceAsTooltip", resourceCulture); }
        }

        public static string SaveSequenceTooltip
        {
            get { return ResourceManager.GetString("SaveSequenceTooltip", resourceCulture); }
        }

        public static string SelectedString
        {
            get { return ResourceManager.GetString("SelectedString", resourceCulture); }
        }

        public static string SequenceHeaderVisibilityString
        {
            get { return ResourceManager.GetString("SequenceHeaderVisibilityString", resourceCulture); }
        }

        public static string SequenceMemoryUsageVisibilityString
        {
            get { return ResourceManager.GetString("SequenceMemoryUsageVisibilityString", resourceCulture); }
        }

        public static string SequenceString
        {
            get { return ResourceManager.GetString("SequenceString", resourceCulture); }
        }

        public static string SequenceVersionVisibilityString
        {
            get { return ResourceManager.GetString("SequenceVersionVisibilityString", resourceCulture); }
        }

        public static string SerialNumberString
        {
            get { return ResourceManager.GetString("SerialNumberString", resourceCulture); }
        }

        public static string SettingsString
        {
            get { return ResourceManager.GetString("SettingsString", resourceCulture); }
        }

        public static string SwitchToCEditorTooltip
        {
            get { return ResourceManager.GetString("SwitchToCEditorTooltip", resourceCulture); }
        }

        public static string SwitchToFcEditorTooltip
        {
            get { return ResourceManager.GetString("SwitchToFcEditorTooltip", resourceCulture); }
        }

        public static string TestRangeString
        {
            get { return ResourceManager.GetString("TestRangeString", resourceCulture); }
        }

        public static global::System.Drawing.Bitmap update
        {
            get { return (global::System.Drawing.Bitmap)ResourceManager.GetObject("update", resourceCulture); }
        }

        public static string UpdateString
        {
            get { return ResourceManager.GetString("UpdateString", resourceCulture); }
        }

        public static string VersionAddition
        {
            get { return ResourceManager.GetString("VersionAddition", resourceCulture); }
        }
    }
}
