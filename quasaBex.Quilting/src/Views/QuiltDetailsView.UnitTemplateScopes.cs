using Microsoft.Maui.Controls.Internals;

namespace quasaBex.Quilting.Views;

public partial class QuiltDetailsView
{
    /// <summary>
    /// The unit list template: its references resolve in the names of this view.
    /// </summary>
    private sealed partial class UnitTemplate
    {
        private readonly object[] parentValues;
        private readonly INameScope _scope1612, _scope1606, _scope1516, _scope1511, _scope1502, _scope21, _scope13, _scope0;

        public UnitTemplate(QuiltDetailsView owner)
        {
            parentValues = [owner];
            _scope1612 = _scope1606 = _scope1516 = _scope1511 = _scope1502 = _scope21 = _scope13 = _scope0 = NameScope.GetNameScope(owner);
        }
    }
}
