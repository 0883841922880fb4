/*
 * Base class for popup view models built on a Mopups popup view model that takes a dictionary
 * parameter. It adds setters that check for a change and report it through the base
 * OnPropertyChanged.
 */
using System.Runtime.CompilerServices;
using Mopups.PreBaked.Interfaces;
using Mopups.PreBaked.AbstractClasses;

namespace quasaBex.App.Shared.HelpView.ViewModels;

public abstract class ViewModelPopupBase : PopupViewModel<Dictionary<string, object>>
{

	protected ViewModelPopupBase(IPreBakedMopupService popupService)
		: base(popupService) { }

	protected virtual string ScreenName => GetType().Name;

	public virtual void Initialize()
	{
	}

	public bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
	{
		// An equal value leaves storage untouched and raises no notification. The false result
		// tells the caller that nothing changed.
		if (EqualityComparer<T>.Default.Equals(storage, value))
			return false;

		storage = value;
		RaisePropertyChanged(propertyName);

		return true;
	}

	public bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string propertyName = null)
	{
		if (EqualityComparer<T>.Default.Equals(storage, value))
			return false;

		storage = value;
		// The onChanged callback runs after the new value is stored and before listeners are
		// notified, so it already sees the new value.
		onChanged?.Invoke();
		RaisePropertyChanged(propertyName);

		return true;
	}

	public void RaisePropertyChanged([CallerMemberName] string propertyName = null) =>
		OnPropertyChanged(propertyName);
}
