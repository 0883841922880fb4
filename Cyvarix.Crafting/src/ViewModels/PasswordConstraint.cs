/*
 * Pairs one password rule's display text with an observable met or unmet flag that a view can bind
 * to.
 */
using System.Diagnostics.CodeAnalysis;

namespace Cyvarix.Crafting.ViewModels
{
    using CommunityToolkit.Mvvm.ComponentModel;
    using System.Diagnostics.CodeAnalysis;

    public partial class PasswordConstraint : ObservableObject
    {
        /// <summary>
        /// The toolkit generator adds an IsConstraintMet property that raises change notifications.
        /// </summary>
        [ObservableProperty]
        public bool isConstraintMet;

        public string ConstraintText { get; set; }

        public PasswordConstraint(string text) { 
            ConstraintText = text;
        }   
    }
}
