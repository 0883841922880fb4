using quasaBex.Monitor.ViewModels;

namespace quasaBex.Monitor.Views;

public partial class MonitorPage : ContentPage
{
    
}
