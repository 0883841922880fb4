/*
 * Declares the backend client calls for the account and for machines. The account calls cover
 * login, registration, user and culture settings, account deletion and update checks. The machine
 * calls cover listing machines, reading their status and sending them messages; other calls
 * register a notification token and upload to the file area. SessionToken exposes the current
 * session, and CheckIfSessionTokenIsOld is the asynchronous hook for checking how old it is.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cyvarix.Crafting.Models;
using quasaBex.App.Shared.Models;

namespace Cyvarix.Crafting.Services;

public interface IApi
{
    string SessionToken {  get; }           

    Task CheckIfSessionTokenIsOld();
    Task<List<MachineDescription>> GetMachinesAsync();
    Task<MachineStatus> GetMachineStatus(MachineDescription machine);
    Task<User> GetUserAsync();
    Task InitializeAsync();
    Task<bool> VerifyLogin();
    Task<bool> Login(string name, string password);
    Task Logout();
    /// <summary>
    /// Because of params, callers can pass any number of MachineMessageParameter values, or none at
    /// all.
    /// </summary>
    Task SendMachineMessageAsync(string id, string deviceId, MachineDescription machine, params MachineMessageParameter[] parameters);
    Task RegisterNotificationToken(string deviceid, string platform, string messageToken);
    Task<AddFileResult> FileAreaAddFile(string base64Data, int fileSize, string filename, string folderName = null);
    Task RegisterAsync(string firstName, string lastName, string email, string password, string confirmPassword);
    Task SetUserCultureAsync(string culture, string domain);
    Task<UpdateCheckResponse> CheckUwpAppUpdate(string currentVersion);
    Task<bool> DeleteUserAsync();
}
