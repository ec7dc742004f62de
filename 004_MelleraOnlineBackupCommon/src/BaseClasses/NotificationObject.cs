/*
 * Gives bindable objects two ways to raise PropertyChanging and PropertyChanged: by a string name,
 * or by a lambda. For a lambda, PropertySupport extracts the property name and then hands it to
 * the string overload. Only the string overloads are virtual, so a subclass that overrides them
 * also intercepts every lambda-based call.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Mellera.OnlineBackup.Common.BaseClasses
{
    /// <summary>
    /// Base for bindable objects: raises PropertyChanging and PropertyChanged by name or from a
    /// lambda such as () =&gt; IsBusy.
    /// </summary>
    public abstract class NotificationObject : INotifyPropertyChanged, INotifyPropertyChanging
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // The null-conditional invoke does nothing when no handler is subscribed, so raising
            // is harmless on an unbound object.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanged(PropertySupport.ExtractPropertyName(propertyExpression));
        }

        protected virtual void RaisePropertyChanging(string propertyName)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        protected void RaisePropertyChanging<T>(Expression<Func<T>> propertyExpression)
        {
            RaisePropertyChanging(PropertySupport.ExtractPropertyName(propertyExpression));
        }
    }
}
