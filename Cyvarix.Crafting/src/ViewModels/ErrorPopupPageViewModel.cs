/*
 * View model for a popup that shows a title and a message and closes itself through a go-back
 * command. The caller passes GeneratePopup a dictionary with Title and Message entries.
 * GeneratePopup copies them into the bindable properties, then pushes the popup through the shared
 * pre-baked Mopups service and awaits the dictionary it returns.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Cyvarix.Crafting.Views;
using Mopups.Interfaces;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.Services;
using quasaBex.App.Shared.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cyvarix.Crafting.ViewModels;

public class ErrorPopupPageViewModel : ViewModelPopupBase
{
    private string _title;
    private string _message;

    public ErrorPopupPageViewModel(IPreBakedMopupService popupService) : base(popupService)
    {
    }

    public string Title
    {
        get => _title;
        private set => SetProperty(ref _title, value);
    }
    
    public string Message
    {
        get => _message;
        private set => SetProperty(ref _message, value);
    }
    
    /// <summary>
    /// A new RelayCommand is created each time this property is read.
    /// </summary>
    public IRelayCommand GoBackCommand => new RelayCommand(OnGoBackCommand);

    private void OnGoBackCommand()
    {
        this.SafeCloseModal<ErrorPopupPage>();
    }

    private void Initialize(Dictionary<string, object>? parameters)
    {
        Title = parameters!.GetValue<string>("Title");
        Message = parameters.GetValue<string>("Message");
    }

    public static ErrorPopupPageViewModel GenerateVM()
    {
        return new ErrorPopupPageViewModel(PreBakedMopupService.GetInstance());
    }

    public async Task<Dictionary<string, object>> GeneratePopup(Dictionary<string, object>? propertyDictionary)
    {
        return await GeneratePopup<ErrorPopupPage>(propertyDictionary);
    }

    public async Task<Dictionary<string, object>> GeneratePopup<TPopupPage>(Dictionary<string, object>? parameters)
        where TPopupPage : Mopups.Pages.PopupPage, IGenericViewModel<ErrorPopupPageViewModel>, new()
    {
        // The properties are filled before the push, so the page binds to set values when it
        // appears.
        Initialize(parameters);
        return await PreBakedMopupService.GetInstance().PushAsync<ErrorPopupPageViewModel, TPopupPage, Dictionary<string, object>>(this);
    }
}
