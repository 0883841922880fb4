using DryIoc;
using quasaBex.ProjectReader;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.SewingAssistant;

[assembly: XmlnsDefinition("CommunityToolkit.Maui.Converters", "quaviZo.Converter")]

namespace quaviZo;

public partial class App : Application
{
    private sealed partial class bv { }
}
