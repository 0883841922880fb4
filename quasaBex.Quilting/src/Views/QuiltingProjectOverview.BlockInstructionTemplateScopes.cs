using Microsoft.Maui.Controls.Internals;

namespace quasaBex.Quilting.Views;

public partial class QuiltingProjectOverview
{
    /// <summary>
    /// The block instruction card template: its references resolve in the names of the page.
    /// </summary>
    private sealed partial class BlockInstructionTemplate
    {
        private object[] parentValues = [];
        private INameScope _scope385, _scope382, _scope380, _scope325, _scope99, _scope90, _scope12, _scope9, _scope0;

        public BlockInstructionTemplate(QuiltingProjectOverview owner) : this()
        {
            parentValues = [owner];
            _scope385 = _scope382 = _scope380 = _scope325 = _scope99 = _scope90 = _scope12 = _scope9 = _scope0 = NameScope.GetNameScope(owner);
        }
    }
}
