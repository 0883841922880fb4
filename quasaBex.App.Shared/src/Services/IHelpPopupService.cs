/*
 * Declares one async call that shows a help popup, given MAUI preferences and a parameter
 * dictionary.
 */
using Microsoft.Maui.Controls;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface IHelpPopupService
    {
        Task ShowHelpPopupAsync(Microsoft.Maui.Storage.IPreferences preferences, Dictionary<string, Object> parameters);
    }
}
