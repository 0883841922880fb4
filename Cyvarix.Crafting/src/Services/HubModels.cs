using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Cyvarix.Crafting.Services
{
    // Hub server JSON: machine messages and the file area.

    /// <summary>
    /// A message the app posts to a machine (IApi.SendMachineMessageAsync).
    /// </summary>
    public class MachineMessage
    {
        public string Id { get; set; }
        public string SenderId { get; set; }
        public string SenderName { get; set; }
        public MachineMessageParameter[] Parameters { get; set; }
    }

    public class MachineMessageParameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A message a machine says it accepts: its id and the names of its parameters.
    /// </summary>
    public class AcceptedMachineMessage
    {
        public string Id { get; set; }
        public List<string> Parameters { get; set; }
    }

    [DataContract]
    public class FileAreaFolder
    {
        [DataMember(Name = "id")]
        public string Id { get; set; }

        [DataMember(Name = "name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// The hub's answer to a posted crafting message; callers only test it for null (no answer).
    /// </summary>
    public class CraftingMessageResponse
    {
    }

    /// <summary>
    /// Errors the server gave for a request, as message keys.
    /// </summary>
    public class ApiErrorsException : Exception
    {
        public ICollection<string> Errors { get; }

        public ApiErrorsException(ICollection<string> errors) : base(string.Join(", ", errors ?? Array.Empty<string>()))
            => Errors = errors ?? Array.Empty<string>();
    }
}
