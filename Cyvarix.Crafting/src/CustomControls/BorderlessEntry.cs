/*
 * Defines an Entry subtype that adds no members or behaviour of its own.
 */
namespace Cyvarix.Crafting.CustomControls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry()
        {
           
        }
    }

    
}
