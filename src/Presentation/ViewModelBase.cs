using System;
using System.ComponentModel;

namespace NORSAVEX.Presentation
{
    /// <summary>
    /// Base of the view models: change notification for bindings, and disposal.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void Dispose()
        {
            DisposeManagedResources();
        }

        /// <summary>
        /// Overrides release what they hold and call the base.
        /// </summary>
        protected virtual void DisposeManagedResources()
        {
            PropertyChanged = null;
        }
    }
}
