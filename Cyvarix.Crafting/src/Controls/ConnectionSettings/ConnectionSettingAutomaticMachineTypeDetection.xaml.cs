/*
 * Copies the machine type chosen in the automatic-detection combo box into the view model as a
 * flag that is true only when that type is MW.
 */
using Cyvarix.Crafting.Models.ConnectionSetup;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.Styles.Colors;
using Cyvarix.Crafting.Styles.Colors.CS12;
using Cyvarix.Crafting.ViewModels;
using Cyvarix.Crafting.ViewModels.NewConnection;
using Cyvarix.Crafting.Views.Modals;
using Cyvarix.Crafting.Views.NewConnection;

namespace Cyvarix.Crafting.Controls.ConnectionSettings;

public partial class ConnectionSettingAutomaticMachineTypeDetection
{
    public void VerifyAndSave()
    {
        // When nothing is selected, the flag keeps its previous value.
        if (_viewModel.MachineAutomaticComboBoxItemSelection.Item1 is not null)
            _viewModel.MachineTypeIsMwForMachineTypeSelection = _viewModel.MachineAutomaticComboBoxItemSelection.Item1.MachineType is StickMachineType.MW;
    }
}
