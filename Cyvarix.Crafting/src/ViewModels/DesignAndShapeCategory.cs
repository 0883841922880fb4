/*
 * Holds one entry of a pickable list of designs or shapes: display name, preview path, path data
 * and two image variants. It raises change notices so bound views refresh when the selection or
 * either image changes. ImageSource picks between the two variants from the dark-mode flag and the
 * selection state.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;

namespace Cyvarix.Crafting.ViewModels
{
    public class DesignAndShapeCategory : ObservableObject
    {

        private string _previewImage;
        private string _itemClassID;
        private string _itemName;
        private ImageSource _imageSourceLight;

        private ImageSource _imageSourceDark;

        private bool _itemSelected = false;
        public string PreviewImage
        {
            get => _previewImage;
            set => SetProperty(ref _previewImage, value);
        }
        public string ItemClassID
        {
            get => _itemClassID;
            set => SetProperty(ref _itemClassID, value);
        }
        public string ItemName
        {
            get => _itemName;
            set
            {
                SetProperty(ref _itemName, value);
                OnPropertyChanged(nameof(AutomationId));
            }
        }
        /// <summary>
        /// Recomputed on each read, and the ItemName setter raises its change notice; for example,
        /// name "Star" gives "Automation_id_Star".
        /// </summary>
        public string AutomationId => "Automation_id_" + ItemName;

        public string[] SamplesPathData { get; set; }
        /// <summary>
        /// Plain auto-property with no change notice, so setting it alone does not refresh a bound
        /// ImageSource; a later change to the selection or to either image does.
        /// </summary>
        public bool IsUIInDarkMode { get; set; }
        public ImageSource ImageSource
        {
            get
            {
                // Returns the light variant exactly when the dark-mode flag and the selection
                // differ: dark and unselected, or light and selected. Dark and selected, or light
                // and unselected, fall through to the dark variant.
                if(IsUIInDarkMode && ItemSelected == false)
                {
                    return ImageSourceLight;
                }
                else if(IsUIInDarkMode == false && ItemSelected)
                {
                    return ImageSourceLight;
                }
                return ImageSourceDark;
            }
        }
        public ImageSource ImageSourceLight
        {
            get => _imageSourceLight;
            set
            {
                SetProperty(ref _imageSourceLight, value);
                OnPropertyChanged(nameof(ImageSource));
            }
        }
        
        public ImageSource ImageSourceDark
        {
            get => _imageSourceDark;
            set
            {
                SetProperty(ref _imageSourceDark, value);
                OnPropertyChanged(nameof(ImageSource));
            }
        }
        /// <summary>
        /// Both arguments default to null, so the parameterless form used by the popup's list
        /// builder and initial selections starts with no images.
        /// </summary>
        public DesignAndShapeCategory(ImageSource imageSrcLight = null, ImageSource imageSrcDark = null)
        {
            ImageSourceLight = imageSrcLight;
            ImageSourceDark = imageSrcDark;
        }

        public bool ItemSelected
        {
            get => _itemSelected;
            set
            {
                // Raising ImageSource here is what swaps the shown variant when the popup's
                // OnSelectedCornerChanged flips the selection.
                SetProperty(ref _itemSelected, value);
                OnPropertyChanged(nameof(ImageSource));
            }
        }
    }
}
