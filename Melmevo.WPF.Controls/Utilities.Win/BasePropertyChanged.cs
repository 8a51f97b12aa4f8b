namespace Melmevo.Utilities.Win
{
    /// <summary>
    /// A base for classes shown in WPF bindings that tell when a property changes: OnPropertyChanged raises
    /// PropertyChanged on the calling thread, ClearPropertyChanged drops every handler (to let go of bindings on Dispose).
    /// </summary>
    public abstract class BasePropertyChanged : Melmevo.Utilities.BasePropertyChanged
    {
    }
}
