/*
 * Base class that raises INotifyPropertyChanged for its subclasses' properties. Setters call
 * SetProperty or SetPropertyNoCheck, which store the value, run an optional callback and then
 * raise PropertyChanged. CallerMemberName fills in the calling property's name.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Architect.MobileApp.Models
{
    /// <summary>
    /// Модель, реализующая интерфейс INotifyPropertyChanged
    /// </summary>
    public class NotifyModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Установить значение свойства с вызовом обработчика
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", System.Action onChanged = null)
        {
            // Uses the type's default equality, so an equal value returns false and raises no
            // event.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
            {
                return false;
            }

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        /// <summary>
        /// Установить значение свойства с вызовом обработчика
        /// </summary>
        protected bool SetPropertyNoCheck<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", System.Action onChanged = null)
        {
            // Raises the event even when the value is unchanged, and always returns true;
            // Document.IsFavorite goes through this path.
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        /// <summary>
        /// Событие INotifyPropertyChanged
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Событие INotifyPropertyChanged
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // With no subscribers, the null-conditional makes this a no-op.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
