/*
 * Shows one FAQ entry that arrives as a navigation parameter and offers a back command; the FAQ
 * setter raises a change notification so that bound views refresh.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using quasaBex.App.Shared.Services;
using Microsoft.Maui.Controls;
using quasaBex.SewingAssistant.Models;

namespace quasaBex.SewingAssistant.ViewModels;

public partial class FAQDetailsViewModel : ViewModelBase, INavigationParameterReceiver
{
    private readonly INavigationService _navigationService;
   
    private FAQ? _faq {get;set;}
    public FAQ? FAQ
    {
        get => _faq;
        set { _faq = value; 
            OnPropertyChanged(nameof(FAQ)); 
        }
    }

    public FAQDetailsViewModel(INavigationService navigationService, IAnalytics analytics) : base(analytics,navigationService)
    {
        _navigationService = navigationService;
    }

    [RelayCommand]
    public async Task GoBackAsync()
    {
        await _navigationService.GoBackAsync();
    }


    /// <summary>
    /// If the parameters lack a "faq" entry, FAQ is set to null, so an entry from an earlier visit
    /// does not stay on screen.
    /// </summary>
    Task INavigationParameterReceiver.OnNavigatedTo(Dictionary<string,object> parameters)
    {
        if (parameters.TryGetValue("faq", out FAQ? faq))
           FAQ=faq;
        else
            FAQ=null;
         
        return Task.CompletedTask;
    }
    
    
}
