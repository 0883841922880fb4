using System.Windows.Input;
using Cyvarix.FabricStash.ModelsBase;

namespace Cyvarix.FabricStash.Views.Controls;

public partial class FabricDetailsView
{
    /// <summary>
    /// Setting FabricDetails pushes its Compositions straight into the collection view's
    /// ItemsSource; a null fabric clears the list.
    /// </summary>
    public static readonly BindableProperty FabricDetailsProperty = BindableProperty.Create(nameof(FabricDetails), typeof(FabricDataModel), typeof(FabricDetailsView),
        propertyChanged: (b, o, n) => ((FabricDetailsView)b).FabricCompositionCollectionView.ItemsSource = (n as FabricDataModel)?.Compositions);
    /// <summary>
    /// These commands have no default value and stay null until a caller sets or binds them.
    /// </summary>
    public static readonly BindableProperty EditFabricCommandProperty = BindableProperty.Create(nameof(EditFabricCommand), typeof(ICommand), typeof(FabricDetailsView));
    public static readonly BindableProperty DeleteFabricCommandProperty = BindableProperty.Create(nameof(DeleteFabricCommand), typeof(ICommand), typeof(FabricDetailsView));
    public static readonly BindableProperty RestoreFabricCommandProperty = BindableProperty.Create(nameof(RestoreFabricCommand), typeof(ICommand), typeof(FabricDetailsView));

    /// <summary>The fabric shown.</summary>
    public FabricDataModel FabricDetails { get => (FabricDataModel)GetValue(FabricDetailsProperty); set => SetValue(FabricDetailsProperty, value); }
    public ICommand EditFabricCommand { get => (ICommand)GetValue(EditFabricCommandProperty); set => SetValue(EditFabricCommandProperty, value); }
    public ICommand DeleteFabricCommand { get => (ICommand)GetValue(DeleteFabricCommandProperty); set => SetValue(DeleteFabricCommandProperty, value); }
    public ICommand RestoreFabricCommand { get => (ICommand)GetValue(RestoreFabricCommandProperty); set => SetValue(RestoreFabricCommandProperty, value); }
}
