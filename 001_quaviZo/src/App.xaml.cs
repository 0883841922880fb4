using DryIoc;
using quasaBex.ProjectReader;
using quasaBex.ProjectReader.Interfaces;
using quasaBex.ProjectReader.Model.Settings.ProgramSettings;
using quasaBex.SewingAssistant;
using quaviZo.Localizsation.Resources;
using quaviZo.Model;
using quaviZo.Services.Device;
using quaviZo.Services.Pause;
using AppContext = quaviZo.Model.AppContext;

[assembly: XmlnsDefinition("CommunityToolkit.Maui.Converters", "quaviZo.Converter")]

namespace quaviZo;

public partial class App : Application
{
    private sealed partial class bv { }
}
