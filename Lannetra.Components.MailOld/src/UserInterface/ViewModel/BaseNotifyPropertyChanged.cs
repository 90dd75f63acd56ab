using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Lannetra.Components.MailOld.Properties;

namespace Lannetra.Components.MailOld.UserInterface.ViewModel
{
    /// <summary>
    /// Base of the view models: SetProperty sets the field and reports the change.
    /// </summary>
    public abstract class BaseNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
            {
                return false;
            }
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }

        [NotifyPropertyChangedInvocator]
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
