/*
 * Shows a fabric's details as a grid. The constructor stores the template from LoadDataTemplate
 * under a resource key before loading the XAML. The delete handler sends the id of the fabric
 * shown by the shell's home view model to the button's command.
 */
using Cyvarix.FabricStash.Localization;
using Cyvarix.FabricStash.ModelsBase;
using Cyvarix.FabricStash.ViewModels;
using System.Diagnostics.CodeAnalysis;
using quasaBex.App.Shared.Models;
using Microsoft.Maui.Controls.Shapes;

namespace Cyvarix.FabricStash.Views.Controls;

public partial class FabricDetailsView : Grid
{
    #region Constructors
    public FabricDetailsView()
    {
        // Set before InitializeComponent so the key already exists while the XAML loads.
        Resources["CompositionElementDataTemplate"] = LoadDataTemplate();
        InitializeComponent();
    }
    #endregion

    #region RestoreClicked
    private void RestoreClicked(object sender, EventArgs e)
    {

    }
    #endregion RestoreClicked

    #region EditClicked
    private void EditClicked(object sender, EventArgs e)
    {

    }
    #endregion EditClicked

    #region DeleteClicked
    private void DeleteClicked(object sender, EventArgs e)
    {
        if (sender is Button cmdDelete && cmdDelete.Command is not null)
        {

            // The id comes from the shell's binding context, not the button. Nothing runs unless
            // that context is a StashHomeContentViewModel whose FabricDetails holds a
            // FabricDataModel.
            if (Shell.Current.BindingContext is StashHomeContentViewModel homeContent && homeContent.FabricDetails is FabricDataModel model)
            {
                cmdDelete.Command.Execute(model.Id);
            }
        }
    }
    #endregion DeleteClicked

    #region DataTemplate
    /// <summary>
    /// Reads back the entry stored in the constructor.
    /// </summary>
    public DataTemplate? CompositionElementDataTemplate =>
        (DataTemplate)this.Resources["CompositionElementDataTemplate"];
    #endregion DataTemplate
}
