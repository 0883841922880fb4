/*
 * Lists the choices for closing a project, with None as the zero default for an unset value.
 */
using EmbroideryApp.Models;
using EmbroideryApp.Resources.Localizations;
using EmbroideryApp.Utils;
using quasaBex.SewingAssistant.Projects;

namespace EmbroideryApp.ViewModels.Modals;

public enum SelectedActionForCloseProject
{
    None,
    Save,
    CloseWithoutSaving,
    SaveWithNewName,
    Close,
}
