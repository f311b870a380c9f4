namespace Zenlavik.VisualDisplay.Properties;

using System.CodeDom.Compiler;
using System.Configuration;
using System.Runtime.CompilerServices;

[CompilerGenerated]
[GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.4.0.0")]
internal sealed partial class Settings : ApplicationSettingsBase
{
    private static Settings defaultInstance = ((Settings)(Synchronized(new Settings())));

    public static Settings Default => defaultInstance;
}
