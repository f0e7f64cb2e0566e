namespace Melnovo.Diagnostics.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "16.3.0.0")]
    internal sealed partial class ProgramLog : global::System.Configuration.ApplicationSettingsBase {
        
        private static ProgramLog defaultInstance = ((ProgramLog)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new ProgramLog())));

        [global::System.Configuration.ApplicationScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@".NET_Proxy_Diagnosis-v1.6.13.txt")]
        public string LogFileName {
            get {
                return ((string)(this["LogFileName"]));
            }
        }
    }
}
