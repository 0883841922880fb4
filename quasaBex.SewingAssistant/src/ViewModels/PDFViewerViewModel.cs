/*
 * Looks up a machine by id and records the file names of its user manual and design booklet PDFs,
 * plus whether each file is already present according to the data service. LoadManual and
 * LoadDesignBooklet each fetch the machine on their own, set an observable name property, and
 * return 0 when that name is null or empty, or 1 otherwise. The downloaded flags are only updated
 * on the 1 path, so a 0 return leaves whatever value the flag held before.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using quasaBex.App.Shared.Services;
using quasaBex.SewingAssistant.Interfaces;
using quasaBex.SewingAssistant.Services;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace quasaBex.SewingAssistant.ViewModels
{
    public partial class PDFViewerViewModel : ViewModelBase
    {
        private IMachineRepository _machineRepository;
        private IDataServices _dataServices;

        [ObservableProperty]
        private string _pdfFileName;
        /// <summary>
        /// These flags are plain public fields, so setting them raises no property-change
        /// notification; callers read them after the load method has returned.
        /// </summary>
        public bool IsPdfFileDownloaded = false;

        [ObservableProperty]
        private string _designBookletName;
        public bool IsDesignBookletDownloaded = false;

        public PDFViewerViewModel(INavigationService navigationService, IAnalytics analytics, IMachineRepository machineRepository, IDataServices dataServices) :
            base(analytics, navigationService)
        {
            _machineRepository = machineRepository;
            _dataServices = dataServices;
        }

        public async Task<int> LoadManual(string SelectedMachineId)
        {
            var machineDetails = await _machineRepository.GetMachineByID(SelectedMachineId);
            PdfFileName = machineDetails.UserManual;
            if(string.IsNullOrEmpty(PdfFileName))
            {
                return 0;
            }
            IsPdfFileDownloaded = _dataServices.IsPdfFileExist(PdfFileName);
            return 1;
        }

        public async Task<int> LoadDesignBooklet(string SelectedMachineId)
        {
            var machineDetails = await _machineRepository.GetMachineByID(SelectedMachineId);
            DesignBookletName = machineDetails.DesignBooklet ?? string.Empty;
            
            if(string.IsNullOrEmpty(DesignBookletName))
            {
                return 0;
            }
            IsDesignBookletDownloaded = _dataServices.IsPdfFileExist(DesignBookletName);
            return 1;
        }
    }
}
