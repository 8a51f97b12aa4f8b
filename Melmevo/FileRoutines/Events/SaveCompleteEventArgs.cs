using System;

namespace Melmevo.FileRoutines.Events
{
    /// <summary>
    /// Tells that a split file has been saved.
    /// </summary>
    public class SaveCompleteEventArgs : EventArgs
    {
    }
}
