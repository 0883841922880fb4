/*
 * A bindable, non-persisted category entry that pairs a category label with an optional count and
 * a selection flag.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace quasaBex.SewingAssistant.Models
{
    public partial class CategoryDetail : ObservableObject
    {
        public string Category
        {
            get;
            set;
        }

        public string DefaultCategory
        {
            get;
            set;
        }

        public int? Count
        {
            get;
            set;
        }

        /// <summary>
        /// A public field, from which the toolkit still generates an IsSelected property that
        /// raises change notifications.
        /// </summary>
        [ObservableProperty]
        public bool isSelected;
    }
}
