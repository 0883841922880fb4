using Cyvarix.FabricStash.ViewModels;

namespace Cyvarix.FabricStash.Views;

public partial class FabricListPage
{
    private StashPage stashPageRef;

    /// <summary>
    /// The private setter means only this class can replace the view model.
    /// </summary>
    public FabricViewModel ViewModel { get; private set; }
}
