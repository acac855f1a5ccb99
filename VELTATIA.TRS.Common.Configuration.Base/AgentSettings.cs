/*
 * Exposes one shared, synchronized settings instance through Default, so every caller reads and
 * writes the same ConfigurationPath value.
 */
namespace VELTATIA.TRS.Common.Configuration.Base
{
  [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
  internal sealed partial class AgentSettings :
    global::System.Configuration.ApplicationSettingsBase
  {

    private
      static AgentSettings defaultInstance = ((AgentSettings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new AgentSettings())));

    public static AgentSettings Default
    {
      get
      {
        return defaultInstance;
      }
    }


    /// <summary>
    /// User-scoped, so the value is kept per user. Until a user value is stored, the indexer
    /// returns the default named in the attribute. The cast assumes the stored value is a string.
    /// </summary>
    [global::System.Configuration.UserScopedSettingAttribute()]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Configuration.DefaultSettingValueAttribute("GARVANEX.Configurations.config")]
    public string ConfigurationPath
    {
      get
      {
        return ((string)(this["ConfigurationPath"]));
      }
      set
      {
        this["ConfigurationPath"] = value;
      }
    }
  }
}
