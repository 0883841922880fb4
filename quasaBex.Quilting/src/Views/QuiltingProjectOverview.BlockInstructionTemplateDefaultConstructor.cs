/*
 * Declares an empty public parameterless constructor for the nested class BlockInstructionTemplate
 * inside the page.
 */
using Microsoft.Maui.Controls;

namespace quasaBex.Quilting.Views
{
    public partial class QuiltingProjectOverview : ContentPage
    {
        private sealed partial class BlockInstructionTemplate
        {
            public BlockInstructionTemplate()
            {
            }
        }
    }
}
