/*
 * Derives from Editor and adds no members, giving only a distinct type.
 */
namespace quasaBex.App.Shared.Views.Controls
{
    public class BorderlessEditor : Editor
    {
        public BorderlessEditor() : base()
        {            
        }
    }
}
