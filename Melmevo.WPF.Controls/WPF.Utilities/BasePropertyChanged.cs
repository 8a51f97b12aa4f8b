namespace Melmevo.WPF.Utilities
{
    /// <summary>
    /// A base for the WPF library's classes that tell bindings when a property changes (see Melmevo.Utilities.BasePropertyChanged).
    /// </summary>
    public abstract class BasePropertyChanged : Melmevo.Utilities.BasePropertyChanged
    {
    }
}
