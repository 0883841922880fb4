/*
 * Derives from Entry and adds no members, giving only a distinct type.
 */
namespace quasaBex.App.Shared.Views.Controls
{
    public class BorderlessEntry : Entry
    {
        public BorderlessEntry() : base()
        {            
        }
    }
}
