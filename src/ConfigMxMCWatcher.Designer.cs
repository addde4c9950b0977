namespace MxMCWatcher {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.9.0.0")]
    internal sealed partial class ConfigMxMCWatcher : global::System.Configuration.ApplicationSettingsBase {
        
        private static ConfigMxMCWatcher defaultInstance = ((ConfigMxMCWatcher)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ConfigMxMCWatcher())));
        
        public static ConfigMxMCWatcher Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000000")]
        public long LogFileMaxSizeBytes {
            get {
                return ((long)(this["LogFileMaxSizeBytes"]));
            }
            set {
                this["LogFileMaxSizeBytes"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(".txt")]
        public string LogFileExtension {
            get {
                return ((string)(this["LogFileExtension"]));
            }
            set {
                this["LogFileExtension"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int MaxNumberOfLogFiles {
            get {
                return ((int)(this["MaxNumberOfLogFiles"]));
            }
            set {
                this["MaxNumberOfLogFiles"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int PollDelayMilliseconds {
            get {
                return ((int)(this["PollDelayMilliseconds"]));
            }
            set {
                this["PollDelayMilliseconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("C:\\Program Files\\Mobotix\\MxManagementCenter\\MxManagementCenter.exe")]
        public string MxMCExecutablePath {
            get {
                return ((string)(this["MxMCExecutablePath"]));
            }
            set {
                this["MxMCExecutablePath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("30000")]
        public int DelayProgramNotRespondingMilliseconds {
            get {
                return ((int)(this["DelayProgramNotRespondingMilliseconds"]));
            }
            set {
                this["DelayProgramNotRespondingMilliseconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10000")]
        public int DelayStartProgramMilliseconds {
            get {
                return ((int)(this["DelayStartProgramMilliseconds"]));
            }
            set {
                this["DelayStartProgramMilliseconds"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1000")]
        public int MaxMemoryUsageMB {
            get {
                return ((int)(this["MaxMemoryUsageMB"]));
            }
            set {
                this["MaxMemoryUsageMB"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RestartMxMCPeriodically {
            get {
                return ((bool)(this["RestartMxMCPeriodically"]));
            }
            set {
                this["RestartMxMCPeriodically"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("1")]
        public int RestartMxMCEveryHours {
            get {
                return ((int)(this["RestartMxMCEveryHours"]));
            }
            set {
                this["RestartMxMCEveryHours"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool RestartMxMCOnHighMemoryUsage {
            get {
                return ((bool)(this["RestartMxMCOnHighMemoryUsage"]));
            }
            set {
                this["RestartMxMCOnHighMemoryUsage"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool EnableWERDontShowUI {
            get {
                return ((bool)(this["EnableWERDontShowUI"]));
            }
            set {
                this["EnableWERDontShowUI"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool StartMxMCIfNotRunning {
            get {
                return ((bool)(this["StartMxMCIfNotRunning"]));
            }
            set {
                this["StartMxMCIfNotRunning"] = value;
            }
        }
    }
}
