// Stand-in for the CommunityToolkit.Maui start-up pieces: the builder extensions, popup registration and
// the popup service, and AppThemeColor.
using System.Globalization;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;

namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder)
		{
			builder.Services.AddSingleton<IPopupService, PopupService>();
			return builder;
		}

		public static MauiAppBuilder UseMauiCommunityToolkitMediaElement(this MauiAppBuilder builder) => builder;

		/// <summary>Registers a popup and its view model, so that <see cref="IPopupService"/> can show the popup for that view model.</summary>
		public static IServiceCollection AddTransientPopup<TPopup, TViewModel>(this IServiceCollection services)
			where TPopup : Popup where TViewModel : class
		{
			PopupService.Register(typeof(TViewModel), typeof(TPopup));
			services.AddTransient<TPopup>();
			services.AddTransient<TViewModel>();
			return services;
		}
	}

	/// <summary>Creates the popup registered for a view model, opens it and hands back what it closes with.</summary>
	public class PopupService(IServiceProvider services) : IPopupService
	{
		static readonly Dictionary<Type, Type> popups = new();

		internal static void Register(Type viewModel, Type popup) { lock (popups) popups[viewModel] = popup; }

		public async Task<object?> ShowPopupAsync<TViewModel>(Action<TViewModel> onPresenting, CancellationToken token = default)
		{
			Type? popupType;
			lock (popups) popups.TryGetValue(typeof(TViewModel), out popupType);
			if (popupType is null) throw new InvalidOperationException($"No popup is registered for {typeof(TViewModel).FullName}; call AddTransientPopup");
			var popup = (Popup)services.GetRequiredService(popupType);
			if (popup.BindingContext is not TViewModel viewModel)
				popup.BindingContext = viewModel = services.GetRequiredService<TViewModel>();
			onPresenting?.Invoke(viewModel);
			return await popup.Open().WaitAsync(token);
		}
	}

	/// <summary>A light and a dark colour; its binding gives the one for the app's current theme.</summary>
	public class AppThemeColor : IValueConverter
	{
		public Color? Light { get; set; }
		public Color? Dark { get; set; }
		public Color? Default { get; set; }

		public BindingBase GetBinding() => new Binding(".", source: this, converter: this);

		object? IValueConverter.Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
			(Application.Current?.RequestedTheme == AppTheme.Dark ? Dark : Light) ?? Default;
		object? IValueConverter.ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
	}
}

namespace CommunityToolkit.Maui.Markup
{
	public static class AppBuilderExtensions
	{
		public static MauiAppBuilder UseMauiCommunityToolkitMarkup(this MauiAppBuilder builder) => builder;
	}
}
