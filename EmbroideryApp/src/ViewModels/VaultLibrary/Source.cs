/*
 * Marks whether an item in the vault library is local or remote.
 */
using ZalteRex.Utility.Resource;
using EmbroideryApp.Models;
using EmbroideryApp.Models.VaultLibrary;
using EmbroideryApp.Services;
using quasaBex.SewingAssistant.Resources.Resource;

namespace EmbroideryApp.ViewModels.VaultLibrary;

public enum Source
{
    Local,
    Remote
}
