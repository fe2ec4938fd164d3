namespace CALREFEN.GalmeDor.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.1.0.0")]
    internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastConfigurationPath {
            get {
                return ((string)(this["LastConfigurationPath"]));
            }
            set {
                this["LastConfigurationPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("en")]
        public string Culture {
            get {
                return ((string)(this["Culture"]));
            }
            set {
                this["Culture"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string OpenAndSaveDirectory {
            get {
                return ((string)(this["OpenAndSaveDirectory"]));
            }
            set {
                this["OpenAndSaveDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ImportAndExtendDirectory {
            get {
                return ((string)(this["ImportAndExtendDirectory"]));
            }
            set {
                this["ImportAndExtendDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string NamedByteDataDirectory {
            get {
                return ((string)(this["NamedByteDataDirectory"]));
            }
            set {
                this["NamedByteDataDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExplicitExportSpectrumDirectory {
            get {
                return ((string)(this["ExplicitExportSpectrumDirectory"]));
            }
            set {
                this["ExplicitExportSpectrumDirectory"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string AutoSaveSpectraDirectory {
            get {
                return ((string)(this["AutoSaveSpectraDirectory"]));
            }
            set {
                this["AutoSaveSpectraDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Unknown")]
        public global::CALREFEN.GalmeDor.Helpers.ConfigurationType LastConfigurationType {
            get {
                return ((global::CALREFEN.GalmeDor.Helpers.ConfigurationType)(this["LastConfigurationType"]));
            }
            set {
                this["LastConfigurationType"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string WriteFirmwareToFileDirectory {
            get {
                return ((string)(this["WriteFirmwareToFileDirectory"]));
            }
            set {
                this["WriteFirmwareToFileDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FolderSelectorDirectory {
            get {
                return ((string)(this["FolderSelectorDirectory"]));
            }
            set {
                this["FolderSelectorDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string Theme {
            get {
                return ((string)(this["Theme"]));
            }
            set {
                this["Theme"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::CALREFEN.UI.ResultView.WindowStateData MainWindowState {
            get {
                return ((global::CALREFEN.UI.ResultView.WindowStateData)(this["MainWindowState"]));
            }
            set {
                this["MainWindowState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UpdateFirmwareFromFileDirectory {
            get {
                return ((string)(this["UpdateFirmwareFromFileDirectory"]));
            }
            set {
                this["UpdateFirmwareFromFileDirectory"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public global::CALREFEN.UI.Data.RecentConfigurations RecentConfigurations {
            get {
                return ((global::CALREFEN.UI.Data.RecentConfigurations)(this["RecentConfigurations"]));
            }
            set {
                this["RecentConfigurations"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ForceFwUpdate {
            get {
                return ((bool)(this["ForceFwUpdate"]));
            }
            set {
                this["ForceFwUpdate"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public string IsBetaBannerVisible {
            get {
                return ((string)(this["IsBetaBannerVisible"]));
            }
            set {
                this["IsBetaBannerVisible"] = value;
            }
        }
    }
}
