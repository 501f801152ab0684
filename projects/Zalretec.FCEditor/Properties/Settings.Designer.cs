namespace Zalretec.FCEditor.Properties
{
    /// <summary>
    /// The editor's settings: the background colours of the node kinds.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default => defaultInstance;

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFB4B4B4")]
        public global::System.Windows.Media.Color RootNodeColor => ((global::System.Windows.Media.Color)(this["RootNodeColor"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFA5D6A7")]
        public global::System.Windows.Media.Color InputNodeColor => ((global::System.Windows.Media.Color)(this["InputNodeColor"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFFFCC80")]
        public global::System.Windows.Media.Color ConverterNodeColor => ((global::System.Windows.Media.Color)(this["ConverterNodeColor"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFEF9A9A")]
        public global::System.Windows.Media.Color ConditionNodeColor => ((global::System.Windows.Media.Color)(this["ConditionNodeColor"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FF90CAF9")]
        public global::System.Windows.Media.Color FunctionNodeColor => ((global::System.Windows.Media.Color)(this["FunctionNodeColor"]));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("#FFCE93D8")]
        public global::System.Windows.Media.Color ParametrizationNodeColor => ((global::System.Windows.Media.Color)(this["ParametrizationNodeColor"]));
    }
}
