/*
 * Checks whether a string is a dotted IPv4 address made of four parts that each parse as a byte.
 */
namespace Cyvarix.Crafting.Cutter
{
    static class Utilities
    {
        public static bool ValidateIPv4(string ipString)
        {
            if (String.IsNullOrWhiteSpace(ipString))
            {
                return false;
            }

            string[] splitValues = ipString.Split('.');
            if (splitValues.Length != 4)
            {
                return false;
            }

            byte tempForParsing;

            return splitValues.All(r => byte.TryParse(r, out tempForParsing));
        }
    }
}
