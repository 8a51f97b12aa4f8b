namespace CircuitTools.Properties
{
    using System.Configuration;
    using System.CodeDom.Compiler;
    using System.Diagnostics;

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.6.0.0")]
    internal sealed partial class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [UserScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("True")]
        public bool CheckForUpdatesAutomatically
        {
            get => (bool)this[nameof(CheckForUpdatesAutomatically)];
            set => this[nameof(CheckForUpdatesAutomatically)]= value;
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("")]
        public string Theme
        {
            get => (string)this[nameof(Theme)];
        }

        [UserScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("")]
        public string TestModeFoldername
        {
            get => (string)this[nameof(TestModeFoldername)];
            set => this[nameof(TestModeFoldername)]= value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode]
        public int TestModeIterations
        {
            get => (int)this[nameof(TestModeIterations)];
            set => this[nameof(TestModeIterations)]= value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool TestModeActive
        {
            get => (bool)this[nameof(TestModeActive)];
            set => this[nameof(TestModeActive)]= value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool TestModeEnableRecordDropout
        {
            get => (bool)this[nameof(TestModeEnableRecordDropout)];
            set => this[nameof(TestModeEnableRecordDropout)]= value;
        }

        [UserScopedSetting]
        [DebuggerNonUserCode, DefaultSettingValue("False")]
        public bool TestModeResetSettings
        {
            get => (bool)this[nameof(TestModeResetSettings)];
            set => this[nameof(TestModeResetSettings)]= value;
        }
    }
}
