/*
 * Base for Mopups popup view models. It passes the pre-baked popup service to BindablePopupBase
 * and adds SetProperty helpers that store a value and notify only on a real change. Unlike the
 * page bases, Initialize does nothing and no analytics are tracked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Cyvarix.Crafting;
using Mopups.PreBaked.Interfaces;


namespace Cyvarix.Crafting.ViewModels
{
    public abstract class ViewModelPopupBase : BindablePopupBase
    {
        protected ViewModelPopupBase(IPreBakedMopupService popupService)
            : base(popupService)
        {
        }

        protected virtual string ScreenName => GetType().Name;

        public virtual void Initialize()
        {
        }

        public bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string? propertyName = null)
        {
            // Equality uses the default comparer. For example, setting Title to "Done" twice
            // stores and notifies once, and the second call returns false.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }  public bool SetProperty<T>(ref T storage, T value, Action onChanged, [CallerMemberName] string? propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            // The callback runs after the field holds the new value but before notification, so it
            // sees the new state. A null callback is skipped.
            if (onChanged is not null)
            {
                onChanged();
            }
            RaisePropertyChanged(propertyName);
            return true;
        }

        public void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
