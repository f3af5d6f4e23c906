/*
 * A base for bindable objects that raises PropertyChanged only when a property's stored value
 * actually changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Evribex.Tracking.Logistic.Mobile.UI
{
    public abstract class BaseNotificationObject : INotifyPropertyChanged
    {
        /// <summary>
        /// Returns true only when the new value differs by default equality and the optional
        /// validator, given the old value then the new one, accepts it. The value is stored first,
        /// then onChanged runs, and then PropertyChanged is raised.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null, Func<T, T, bool> validateValue = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            if (validateValue != null && !validateValue(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            RaisePropertyChanged(propertyName);

            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The caller's member name fills this in, so a property can announce itself. An explicit
        /// null raises nothing.
        /// </summary>
        protected void RaiseCurrentPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName != null)
                RaisePropertyChanged(propertyName);
        }

        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
