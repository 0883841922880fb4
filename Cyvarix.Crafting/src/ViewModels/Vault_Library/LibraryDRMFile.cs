/*
 * Plain holder pairing a file name with its raw contents.
 */
namespace Cyvarix.Crafting.ViewModels.Vault_Library
{
    public class LibraryDRMFile
    {
        public string FileName { get; set; }
        public byte[] FileBytes { get; set; }
    }
}
