/*
 * Declares an async read that returns a named file's JSON content as a string.
 */
using System;
using System.Threading.Tasks;

namespace quasaBex.App.Shared.Services
{
    public interface IJsonService
    {
        Task<String> ReadJsonString(string filename);
    }
}
