using System;

namespace quasaBex.SewingAssistant.Views
{
    public partial class MachineListPage : BasePage, IDisposable
    {
    }
}
