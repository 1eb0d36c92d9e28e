/*
 * Base class for view models that raise PropertyChanging before a value changes and
 * PropertyChanged after it. SetValue compares the old and new value with the default equality
 * comparer. It writes the field and raises events only when they differ, and it returns whether a
 * change happened. The remaining helpers raise the events for one name, for several names, or for
 * all properties by passing a null name.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DesktopClient.Agent.Library.ViewModels
{
    public abstract class NotifyPropertyModel : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangingEventHandler? PropertyChanging;
        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when none is passed.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void OnPropertyChanged(params string[] properties)
        {
            foreach (var property in properties)
            {
                OnPropertyChanged(property);
            }
        }

        protected void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void OnPropertyChanging(params string[] properties)
        {
            foreach (var property in properties)
            {
                OnPropertyChanging(property);
            }
        }

        protected void OnAllPropertyChangingChanged()
        {
            OnAllPropertyChanging();
            OnAllPropertyChanged();
        }

        protected void OnPropertyChangingChanged([CallerMemberName] string propertyName = null)
        {
            OnPropertyChanging(propertyName);
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// Every Changing event is raised before any Changed event, so listeners see the whole
        /// batch announced first.
        /// </summary>
        protected void OnPropertyChangingChanged(params string[] properties)
        {
            foreach (var property in properties)
            {
                OnPropertyChanging(property);
            }
            foreach (var property in properties)
            {
                OnPropertyChanged(property);
            }
        }

        /// <summary>
        /// A null property name in the event arguments signals that all properties may have
        /// changed.
        /// </summary>
        protected void OnAllPropertyChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null));
        }

        protected void OnAllPropertyChanging()
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(null));
        }

        private bool EqualValue<T>(T value, T newValue)
        {
            return System.Collections.Generic.EqualityComparer<T>.Default.Equals(value, newValue);
        }

        /// <summary>
        /// For example, with the field false, setting true raises Changing, writes the field,
        /// raises Changed and returns true; setting true again returns false and raises nothing.
        /// </summary>
        protected bool SetValue<T>(ref T value, T newValue, [CallerMemberName] string propertyName = null)
        {
            if (EqualValue(value, newValue))
            {
                return false;
            }

            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
            value = newValue;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

            return true;
        }

        /// <summary>
        /// Only the listed names are announced, not the caller's own property. With exactly one
        /// extra string argument, C# binds the overload above instead, so this one runs only for
        /// two or more names or an explicit array.
        /// </summary>
        protected bool SetValue<T>(ref T value, T newValue, params string[] affectedProperties)
        {
            if (EqualValue(value, newValue))
            {
                return false;
            }

            foreach (var name in affectedProperties)
            {
                PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(name));
            }

            value = newValue;

            foreach (var name in affectedProperties)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            }

            return true;
        }
    }
}
