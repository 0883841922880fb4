/*
 * Blocks Editor edits whose new text matches RegExp by putting the previous text back. The handler
 * is subscribed on attach and removed on detach, and it tests every text change.
 */
using System.Text.RegularExpressions;

namespace EmbroideryApp.Behaviors;

public class RegExpEditorInputFormatter : Microsoft.Maui.Controls.Behavior<Microsoft.Maui.Controls.Editor>
{
    public string RegExp { get; set; }
    protected override void OnAttachedTo(Microsoft.Maui.Controls.Editor bindable)
    {
        bindable.TextChanged += OnTextChanged;
    }

    protected override void OnDetachingFrom(Microsoft.Maui.Controls.Editor bindable)
    {
        bindable.TextChanged -= OnTextChanged;
    }

    private void OnTextChanged(object? sender, Microsoft.Maui.Controls.TextChangedEventArgs e)
    {
        // Null or empty new text is never tested, so clearing the editor is always accepted.
        if (string.IsNullOrEmpty(e.NewTextValue)) return;
        bool isValid = new Regex(this.RegExp).IsMatch(e.NewTextValue);
        if(isValid == true)
        {
            ((Microsoft.Maui.Controls.Editor)sender).Text = e.OldTextValue;
        }
    }
}
