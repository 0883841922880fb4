// Stand-in for The49.Maui.BottomSheet: a sheet that is shown over the current page until it is dismissed.
[assembly: XmlnsDefinition("https://schemas.the49.com/dotnet/2023/maui", "The49.Maui.BottomSheet")]

namespace The49.Maui.BottomSheet
{
	/// <summary>How a sheet was dismissed: by code, or by the user's gesture.</summary>
	public enum DismissOrigin { Invoked, Gesture }

	public class BottomSheet : ContentView
	{
		public static readonly BindableProperty HasHandleProperty = BindableProperty.Create(nameof(HasHandle), typeof(bool), typeof(BottomSheet), false);
		public static readonly BindableProperty HasBackdropProperty = BindableProperty.Create(nameof(HasBackdrop), typeof(bool), typeof(BottomSheet), false);
		public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(double), typeof(BottomSheet), 0.0);
		public static readonly BindableProperty HandleColorProperty = BindableProperty.Create(nameof(HandleColor), typeof(Color), typeof(BottomSheet));

		public bool HasHandle { get => (bool)GetValue(HasHandleProperty); set => SetValue(HasHandleProperty, value); }
		public bool HasBackdrop { get => (bool)GetValue(HasBackdropProperty); set => SetValue(HasBackdropProperty, value); }
		public double CornerRadius { get => (double)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
		public Color? HandleColor { get => (Color?)GetValue(HandleColorProperty); set => SetValue(HandleColorProperty, value); }

		/// <summary>True from <see cref="ShowAsync"/> until the sheet is dismissed.</summary>
		public bool IsShown { get; private set; }
		bool parentSet;

		public event EventHandler<DismissOrigin>? Dismissed;

		/// <summary>Shows the sheet over the current page; showing a shown sheet does nothing.</summary>
		public Task ShowAsync(bool animated = true)
		{
			if (IsShown) return Task.CompletedTask;
			if (Parent is null && Application.Current?.Windows.FirstOrDefault()?.Page is { } page) { Parent = page; parentSet = true; }
			IsShown = true;
			return Task.CompletedTask;
		}

		/// <summary>Dismisses a shown sheet and raises <see cref="Dismissed"/>; a sheet not shown stays as it is.</summary>
		public Task DismissAsync(bool animated = true)
		{
			if (IsShown)
			{
				IsShown = false;
				if (parentSet) { Parent = null; parentSet = false; }
				Dismissed?.Invoke(this, DismissOrigin.Invoked);
			}
			return Task.CompletedTask;
		}
	}
}
