/*
 * Base for bindable objects: DoNotify raises PropertyChanged, and when called from a property
 * setter the compiler supplies that property's name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PetWaterPowerDock.common
{
    internal class NotifyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void DoNotify([CallerMemberName] string propName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
    }
}
