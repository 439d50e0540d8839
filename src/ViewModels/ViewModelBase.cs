/*
 * Base classes for view models; BaseViewModel adds nothing to ViewModelBase, whose property
 * setters pass their backing field to SetProperty.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace SeldaLor.ViewModels
{
    /// <summary>
    /// Raises PropertyChanged when SetProperty stores a new value.
    /// </summary>
    internal abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Default equality decides what counts as a change, so an equal value (or null over
            // null) returns false without storing or notifying.
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace SeldaLor.ViewModels.Core
{
    internal abstract class BaseViewModel : ViewModelBase
    {
    }
}
