/*
 * Implements a side sheet whose content card slides in from the right over a background that dims.
 * Once the template is applied, the control starts hidden and the card is pushed out by the card
 * width. Showing makes it visible and runs one 100 ms animation that slides the card to 0 and
 * fades the background to 0.25, then raises Displayed. Dismissing reverses both, then hides the
 * control and raises Dismissed.
 */
using quasaBex.App.Shared.Extensions;

namespace quasaBex.SewingAssistant.Views.Controls;

public partial class SideSheet : ContentView
{
	public static readonly BindableProperty ContentMarginProperty = BindableProperty.Create(
		nameof(ContentMargin),
		typeof(Thickness),
		typeof(SideSheet),
		new Thickness(0, 78, 0, 0));

	public Thickness ContentMargin
	{
		get => (Thickness)GetValue(ContentMarginProperty);
		set => SetValue(ContentMarginProperty, value);
	}

	private Border contentBorder;
	private Border bgBorder;
	/// <summary>
	/// Also serves as the hidden TranslationX, so the card rests off to the right by its own width.
	/// </summary>
	private const double ContentCardWidth = 500;
	private const uint AnimationDuration = 100;

    public event EventHandler<EventArgs> Displayed;
	public event EventHandler<EventArgs> Dismissed;

    public SideSheet()
	{
		InitializeComponent();
	}

	protected override void OnApplyTemplate()
	{
		base.OnApplyTemplate();

		contentBorder = GetTemplateChild("contentBorder") as Border;
		bgBorder = GetTemplateChild("bgBorder") as Border;
        IsVisible = false;
        contentBorder.TranslationX = ContentCardWidth;
    }

	public void ShowSideSheet()
	{
		// Both template parts must have been found, or the call does nothing.
		if (contentBorder is not null && bgBorder is not null)
		{
			IsVisible = true;
			bgBorder.IsEnabled = true;

			// Each animation starts from the current values, so showing mid-dismiss continues from
			// wherever the card is.
			var contentAnimation = new Animation(v => contentBorder.TranslationX = v, contentBorder.TranslationX, 0, Easing.CubicIn);
            var bgAnimation = new Animation(v => bgBorder.Opacity = v, bgBorder.Opacity, 0.25, Easing.CubicIn);

            var animation = new Animation();
            animation.Add(0, 1, contentAnimation);
            animation.Add(0, 1, bgAnimation);
            animation.Commit(this, "ContentAndBgAnimation", 16, AnimationDuration, null, (v, c) =>
            {
                Displayed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

    public void DismissSideSheet()
    {
        if (contentBorder is not null && bgBorder is not null)
        {
            var contentAnimation = new Animation(v => contentBorder.TranslationX = v, contentBorder.TranslationX, ContentCardWidth, Easing.CubicIn);
            var bgAnimation = new Animation(v => bgBorder.Opacity = v, bgBorder.Opacity, 0, Easing.CubicIn);

            var animation = new Animation();
            animation.Add(0, 1, contentAnimation);
            animation.Add(0, 1, bgAnimation);
            animation.Commit(this, "ContentAndBgAnimation", 16, AnimationDuration, null, (v, c) =>
            {
                // The control is hidden only after the slide-out finishes, so the motion stays
                // visible.
                IsVisible = false;
                Dismissed?.Invoke(this, EventArgs.Empty);
            });
        }
    }

	/// <summary>
	/// Tapping the dimmed background closes the sheet through the same animated dismissal.
	/// </summary>
	void BgBorder_Tapped(object sender, TappedEventArgs e)
	{
        DismissSideSheet();
    }

    void ContentBorder_Tapped(object sender, TappedEventArgs e)
    {
        // NOTE: do nothing to stop propagatation.
    }
}
