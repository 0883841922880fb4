/*
 * Mirrors the popup view model's processing progress in a progress ring and, when the ring first
 * reaches full, records one cut's usage for the mat and, for basic or rotary blades, for the tool.
 * It listens to the view model's PropertyChanged and animates the ring in 0.01 steps every 10 ms
 * up to the reported percentage. At full it sets a flag and unsubscribes, maps the mat key to a
 * standard key, picks the mat variant from the tool, then increments usage and decreases the
 * reminder countdown through AccessoryDataService. An "AllProgressToZero" change resets the ring.
 */
using System.ComponentModel;
using Cyvarix.Crafting.Services;
using Cyvarix.Crafting.ViewModels;
using MPowerKit.ProgressRing;

namespace Cyvarix.Crafting.Views.SendToCutter;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class SendToCutterProcessingCut : ContentView
{
    public SendToCutterProcessingCut()
    {
        InitializeComponent();
    }
    /// <summary>
    /// Null whenever the binding context is not this view model type, so handlers bail out instead
    /// of throwing.
    /// </summary>
    private SendToCutterPopupPageViewModel? VM => BindingContext as SendToCutterPopupPageViewModel;
    /// <summary>
    /// Ensures usage is counted at most once per binding context; cleared when a new view model is
    /// attached.
    /// </summary>
    private bool _cutCounted;


    protected override void OnBindingContextChanged()
    {
        if (VM != null)
        {
          // Reset before subscribing so the newly attached view model can record its own cut.
          _cutCounted = false;
          VM.PropertyChanged += OnPropertyChanged;
        }
        
        base.OnBindingContextChanged();
    }

    private void OnRemoveBindingContext()
    {
        if (VM is not null)
        {
          VM.PropertyChanged -= OnPropertyChanged;
        }
    }

    private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "ProcessingProgressValue")
        {
            if (VM == null) return;
            
            try
            {
                 int progressValue = VM.ProcessingProgressValue;
                 
                 // Compares the ring's 0–1 value, scaled to percent, against the integer
                 // percentage; for a value of 50 the ring climbs from 0 to about 0.50 in roughly
                 // 50 steps, about half a second.
                 while ((ProgressBarProcessing.Progress * 100) < progressValue)
                 {
                     ProgressBarProcessing.Progress += 0.01;
                     await Task.Delay(10);
                 }

                 // Only true once the reported value reaches 100 and the ring has caught up.
                 if (ProgressBarProcessing.Progress >= 1 && !_cutCounted)
                 {
                    _cutCounted = true;
                    // Unsubscribes before the awaited service calls so further progress events
                    // cannot start a second count.
                    OnRemoveBindingContext();
                    
                    // --- Update counters ---
                    System.Console.WriteLine(VM.MatName);
                    if (!string.IsNullOrWhiteSpace(VM.SelectedTool))
                    {
                        System.Console.WriteLine(VM.SelectedTool);
                    }

                    // Use AccessoryLookupService to map friendly → internal keys
                    var lookup = new AccessoryLookupService();

                    // --- MAT USAGE ---
                     var accessoryDataService = new AccessoryDataService();

                    string selectedMatKey = GetStandardMatKey(VM.MatKey); // e.g. 24_24_standard

                    // Look up the accessory key for the selected tool (friendly name)
                    string selectedToolKey = lookup.GetAccessoryKey(VM.SelectedTool) ?? "Unknown_Accessory";

                    // Decide mat variant based on tool
                    if (selectedToolKey.Equals("basic_blade", StringComparison.OrdinalIgnoreCase))
                    {
                    // Every tool other than the rotary blade uses the standard mat, so a fabric
                    // suffix is swapped back.
                    selectedMatKey = selectedMatKey.Replace("_fabric", "_standard");
                    }
                    else if (selectedToolKey.Equals("rotary_blade", StringComparison.OrdinalIgnoreCase))
                    {
                    // A rotary blade counts against the fabric mat; "24-inch-by-24" becomes
                    // "24_24_standard", then "24_24_fabric".
                    selectedMatKey = selectedMatKey.Replace("_standard", "_fabric");
                    }
                    else
                    {
                    selectedMatKey = selectedMatKey.Replace("_fabric", "_standard");
                    }

                    // Update mat usage
                    await accessoryDataService.UpdateAccessoryUsage(selectedMatKey, 1);
                    // Read back only to log the new total.
                    int updatedMatUsage = await accessoryDataService.GetAccessoryUsage(selectedMatKey);
                    Console.WriteLine($"Updated Mat Usage for {selectedMatKey}: {updatedMatUsage}");

                    // Decrease reminder countdown for mat
                    await accessoryDataService.DecreaseAccessoryReminderCountdown(selectedMatKey);

                    // --- TOOL USAGE (only if a valid tool is chosen) ---
                    if (!string.IsNullOrWhiteSpace(VM.SelectedTool))
                    {
                        // Only update if it's a trackable blade
                        if (selectedToolKey.Equals("basic_blade", StringComparison.OrdinalIgnoreCase) ||
                            selectedToolKey.Equals("rotary_blade", StringComparison.OrdinalIgnoreCase))
                        {
                            // The tool is counted only when its key is basic_blade or
                            // rotary_blade; other tools update just the mat.
                            await accessoryDataService.UpdateAccessoryUsage(selectedToolKey, 1);
                            int updatedToolUsage = await accessoryDataService.GetAccessoryUsage(selectedToolKey);
                            await accessoryDataService.DecreaseAccessoryReminderCountdown(selectedToolKey);
                            Console.WriteLine($"Updated Usage for {selectedToolKey}: {updatedToolUsage}");
                        }
                        
                    }

               }

            }
            catch (Exception ex)
            {
                // Failures are logged, but _cutCounted stays set, so the cut is not counted again.
                System.Console.WriteLine("An error occurred: " + ex.Message);
                System.Console.WriteLine(ex.StackTrace);
            }
       
        }
        
        if (e.PropertyName == "AllProgressToZero")
        {
            // Guards against the template part being absent.
            if (ProgressBarProcessing != null) ProgressBarProcessing.Progress = 0;
        }
    }
    
    
    
    
    /// <summary>
    /// Case-insensitive; both 24-by-12 orientations share one key.
    /// </summary>
    private static readonly Dictionary<string, string> matNameMappings = new(StringComparer.OrdinalIgnoreCase)
    {
        { "24-inch-by-24", "24_24_standard" },
        { "12-inch-by-12-inch", "12_12_standard" },
        { "24-inch-by-12-inch-landscape", "12_24_standard" },
        { "24-inch-by-12-inch-portrait", "12_24_standard" }
    };

    public static string GetStandardMatKey(string? matName)
    {
        if (string.IsNullOrWhiteSpace(matName))
            return "unknown_mat";

        // Empty or unmapped names fall back to "unknown_mat", which is then counted like any other
        // key.
        return matNameMappings.TryGetValue(matName, out var stdKey) ? stdKey : "unknown_mat";
    }
    
    
}
