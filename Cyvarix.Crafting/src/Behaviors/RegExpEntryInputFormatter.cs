/*
 * Attaches to an Entry and undoes any edit whose new text matches RegExp by restoring the previous
 * text. The pattern therefore describes input to reject, not input to allow.
 */
using System.Text.RegularExpressions;

namespace Cyvarix.Crafting.Behaviors;

public class RegExpEntryInputFormatter : Behavior<Entry>
{
    public string RegExp { get; set; }

    protected override void OnAttachedTo(Entry bindable)
    {
        bindable.TextChanged += OnTextChanged;
    }

    protected override void OnDetachingFrom(Entry bindable)
    {
        bindable.TextChanged -= OnTextChanged;
    }

    private void OnTextChanged(object sender, TextChangedEventArgs e)
    {
        // Clearing the entry is never undone, whatever the pattern.
        if (string.IsNullOrEmpty(e.NewTextValue)) return;

        // The pattern is compiled again on every change.
        Regex regex = new Regex(RegExp);

        if (regex.IsMatch(e.NewTextValue))
        {
            ((Entry)sender).Text = e.OldTextValue;
        }
    }
}
