/*
 * Base class for the observable models. SetProperty stores a value and raises PropertyChanged only
 * when the default equality comparer finds a difference, and it returns whether a change happened.
 * RaisePropertyChanged notifies for derived or directly written values.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Pn2MbConfigurator.Models;

public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
            return false;

        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        return true;
    }

    protected void RaisePropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
