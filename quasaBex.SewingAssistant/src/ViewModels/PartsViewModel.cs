/*
 * Builds a tabbed, step-by-step list of a machine's parts and keeps track of which part is
 * selected. LoadDataAsync fetches the machine's part lists and turns each list's Steps JSON into
 * parts sorted by step number. It makes one tab per known type, in the fixed order of _typeLists,
 * then selects the first tab and its first part. The navigation and tap commands move
 * selectedPartIndex, which is the shared cursor. OnSelectedPartChanged reads that cursor to set
 * the button visibility and the next-step label, so each caller updates the index before it
 * assigns SelectedPart. Tab switches and part views are reported to analytics.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Helpers;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Models;
using quasaBex.SewingAssistant.Services;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;


namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class PartsViewModel : ViewModelBase
    {
        [ObservableProperty]
        private TabModel selectedTab;

        [ObservableProperty]
        private object selectedView;

        [ObservableProperty]
        private Part selectedPart;

        [ObservableProperty]
        private string nextPartLabel;

        [ObservableProperty]
        private bool nextBtnVisibility;

        [ObservableProperty]
        private bool prevBtnVisibility;

        [ObservableProperty]
        private string selectedMachineName;

        [ObservableProperty]
        private int selectedItemIndex;

        [ObservableProperty]
        private bool isIndicatorVisble;

        /// <summary>
        /// Raw lists from the repository, kept so that each tab can look up its image path by type.
        /// </summary>
        private List<PartList> partLists;

        /// <summary>
        /// Maps a type name to its parts in step order. It holds only the types in _typeLists that
        /// have a list, and each type is added once because _typeLists has no repeats.
        /// </summary>
        private Dictionary<string, IEnumerable<Part>> partsDictionary;

        /// <summary>
        /// Position of SelectedPart within Parts. It must be set before SelectedPart is assigned,
        /// because the change handler reads it.
        /// </summary>
        private int selectedPartIndex = 0;

        private readonly IPartListRepository _partListRepository;
        private readonly SAII18n _sAI18N;
        private readonly List<string> _typeLists;

        public ObservableRangeCollection<TabModel> PartsTabItems { get; set; }
        public ObservableRangeCollection<Part> Parts { get; set; }

        public PartsViewModel(IAnalytics analytics, INavigationService navigationService, IPartListRepository partListRepository, SAII18n sAI18N)
            : base(analytics, navigationService)
        {
            _partListRepository = partListRepository;
            _sAI18N = sAI18N;
            // The part list types in tab order; each has its label in GetPartTypeString.
            _typeLists = new List<string> { "Front", "Rear", "Top", "Left Side", "Right Side", "Needle Area", "Embroidery Unit", "Hoop" };
            partLists = new List<PartList>();
            partsDictionary = new Dictionary<string, IEnumerable<Part>>();
            PartsTabItems = new ObservableRangeCollection<TabModel>();
            Parts = new ObservableRangeCollection<Part>();
        }


        /// <summary>
        /// Loads the part lists of the selected machine
        /// </summary>
        /// <returns></returns>
        public async Task<int> LoadDataAsync(string selectedMachineId, string machineName)
        {
            SelectedMachineName = machineName;
            partsDictionary.Clear();
            partLists.Clear();

            try
            {
                // Machines found in this mapping get no part tabs and return 0. Any exception from
                // the mapping is swallowed, and loading then goes on as if the machine were not
                // mapped.
                if (Constants.MakeProjectReaderMachineMapping().ContainsKey(selectedMachineId))
                {
                    return 0;
                }
            }
            catch
            {
            }

            partLists = await _partListRepository.GetPartListByMachineID(selectedMachineId);
            if (partLists.Count == 0)
            {
                return 0;
            }
            // Gives each added tab a zero-based Position with no gaps. For example, a machine with
            // only Front, Top and Hoop lists gets positions 0, 1 and 2.
            int counter = 0;

            PartsTabItems.Clear();

            foreach (var type in _typeLists)
            {
                // If the repository returns several lists of the same type, only the first one is
                // used.
                var partList = partLists.Where(part => part.Type == type).FirstOrDefault();
                if (partList != null)
                {
                    // Null Steps JSON yields an empty tab rather than an exception, and showing
                    // that tab leaves no part selected.
                    var partsList = JsonConvert.DeserializeObject<List<Part>>(partList.Steps) ?? new List<Part>();
                    // OrderBy is deferred, so the sort runs each time Parts is filled from this
                    // entry. Parts with equal step numbers keep their JSON order.
                    partsDictionary.Add(type, partsList.OrderBy(part => part.StepNumber));
                    var tabLabel = GetPartTypeString(type);
                    PartsTabItems.Add(new TabModel()
                    {
                        TabName = type,
                        Position = counter,
                        TabLabel = tabLabel
                    });
                    counter++;
                }
            }

            if (PartsTabItems.Count > 0)
            {
                SelectedTab = PartsTabItems[0];
                // Resolves to null when no list of that type has an image path.
                SelectedView = partLists?.Where(p => p.Type == SelectedTab.TabName).FirstOrDefault()?.ImagePath;
                Parts.ReplaceRange(partsDictionary[SelectedTab.TabName]);
                // Assigning SelectedPart runs OnSelectedPartChanged, which reads
                // selectedPartIndex; that index is reset first so it starts at the first step.
                selectedPartIndex = 0;
                SelectedItemIndex = 0;
                SelectedPart = Parts.FirstOrDefault();
            }
            // Returns the number of parts in the first tab only. A machine whose first tab has
            // empty steps therefore returns 0, even when other tabs have parts.
            return Parts.Count;
        }

        [RelayCommand]
        public void NextBtnTapped()
        {
            // Advances only when a next part exists. The pre-increment sets the index before
            // SelectedPart changes, so the handler sees the new position. For example, with 5
            // parts at index 4 nothing moves, and SelectedItemIndex is simply resynced to 4.
            if (selectedPartIndex < Parts.Count - 1)
            {
                SelectedPart = Parts[++selectedPartIndex];
                TriggerPartsViewEvent(SelectedPart.Name);
            }
            SelectedItemIndex = selectedPartIndex;
        }

        [RelayCommand]
        public void PrevBtnTapped()
        {
            // Mirror of NextBtnTapped: it steps back only above index 0, and the index is
            // decremented before the assignment.
            if (selectedPartIndex > 0)
            {
                SelectedPart = Parts[--selectedPartIndex];
                TriggerPartsViewEvent(SelectedPart.Name);
            }
            SelectedItemIndex = selectedPartIndex;
        }

        [RelayCommand]
        public void PartsTabSwitched(TabModel selectedTab)
        {
            if (selectedTab == null)
                return;

            SelectedTab = selectedTab;
            TriggerPartsTabSwitchedEvent(SelectedTab.TabName);

            // The dictionary stays empty until a load succeeds. Until then, a tab switch only
            // updates SelectedTab and sends the analytics event.
            if (partsDictionary.Count != 0)
            {
                SelectedView = partLists?.Where(p => p.Type == SelectedTab.TabName).FirstOrDefault()?.ImagePath;
                // Resetting the index before SelectedPart is assigned makes the new tab start at
                // its first step.
                selectedPartIndex = 0;
                SelectedItemIndex = 0;
                Parts.Clear();
                Parts.ReplaceRange(partsDictionary[SelectedTab.TabName]);
                SelectedPart = Parts.FirstOrDefault();
            }
        }

        /// <summary>
        /// Maps a type name to its localized tab label. Every entry in _typeLists has a case, and
        /// any other string gives an empty label.
        /// </summary>
        private string GetPartTypeString(string type)
        {
            switch (type)
            {
                case "Front":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_front);
                case "Rear":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_rear);
                case "Top":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_top);
                case "Left Side":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_left);
                case "Right Side":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_right);
                case "Needle Area":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_needle_area);
                case "Embroidery Unit":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_embroidery_unit);
                case "Hoop":
                    return _sAI18N.GetString2(LanguageKeys.sewing_assistant_parts_hoop);
                default:
                    return "";
            }
        }


        [RelayCommand]
        /// <summary>
        /// When clicking part name, will trigger this method.
        /// And do updating to the bottom part image.
        /// </summary>
        public void TapPartItem(Part partItem)
        {
            // Uses the part's equality, so a part that is not in the current tab is ignored.
            if (Parts.Contains(partItem))
            {
                selectedPartIndex = Parts.IndexOf(partItem);
                SelectedPart = partItem;
                SelectedItemIndex = selectedPartIndex;
                NextBtnVisibility = (SelectedItemIndex != Parts.Count() - 1);
                TriggerPartsViewEvent(SelectedPart.Name);
            }
        }

        /// <summary>
        /// Analytics events are sent only once LoadDataAsync has set a non-empty machine name.
        /// </summary>
        public void TriggerPartsViewEvent(string selectedPart)
        {
            if(!string.IsNullOrEmpty(SelectedMachineName))
            {
                //Trigger an event for analytics
                Analytics.TrackEvent("sewing_parts_item_viewed", new Dictionary<string, object>
                    {
                    { "part_name", selectedPart }, { "machine_name", SelectedMachineName }
                    });
            }
        }

        public void TriggerPartsTabSwitchedEvent(string selectedPartTab)
        {
            if (!string.IsNullOrEmpty(SelectedMachineName))
            {
                //Trigger an event for analytics
                Analytics.TrackEvent("sewing_parts_tab_clicked", new Dictionary<string, object> { { "tab_name", selectedPartTab },
                { "machine_name", SelectedMachineName } });
            }
        }

        /// <summary>
        /// Sets the buttons from selectedPartIndex rather than from value. For example, with 3
        /// parts: at index 0 the previous button is hidden and the label shows the part at index 1,
        /// as "StepNumber. Name"; at index 2 the next button is hidden and the label is cleared.
        /// </summary>
        partial void OnSelectedPartChanged(Part value)
        {
            NextBtnVisibility = true;
            PrevBtnVisibility = true;
            // Covers an empty Parts or a stale index: both buttons are left visible and the label
            // is unchanged.
            if(selectedPartIndex >= Parts.Count)
            {
                return;
            }

            if (selectedPartIndex == Parts.Count - 1)
            {
                NextBtnVisibility = false;
                NextPartLabel = string.Empty;
                return;
            }

            if (selectedPartIndex == 0)
            {
                PrevBtnVisibility = false;
            }

            NextPartLabel = Parts.Select(part => $"{part.StepNumber}. {part.Name}").ElementAt(selectedPartIndex + 1);
        }

        /// <summary>
        /// The toolkit calls this overload as well, and it moves the IsSelected flag from the
        /// previous part to the new one. A null on either side, such as an empty tab, is skipped.
        /// </summary>
        partial void OnSelectedPartChanged(Part oldValue, Part newValue)
        {
            if (oldValue != null)
            {
                oldValue.IsSelected = false;
            }

            if (newValue != null)
            {
                newValue.IsSelected = true;
            }
        }
    }
}
