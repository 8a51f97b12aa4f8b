using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace CircuitTools
{
    /// <summary>
    /// The tab of one session in the session window; its content is the session's laps table.
    /// </summary>
    public class SessionTab : TabItem
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="fileData">The session's data file.</param>
        /// <param name="sessionData">The whole session as one lap.</param>
        /// <param name="lapsData">The laps of the session.</param>
        public SessionTab(FileData fileData, Lap sessionData, List<Lap> lapsData)
        {
            Session session = new Session(fileData, sessionData, lapsData);
            Content = session;
            // The header is bound to ShortSessionName rather than copied from it, so its text
            // comes from the session. Dispose removes this binding.
            SetBinding(HeaderProperty, new Binding(nameof(Session.ShortSessionName)) { Source = session });
        }

        /// <summary>
        /// The session shown in the tab.
        /// </summary>
        public Session Session => (Session)Content;

        /// <summary>
        /// Releases the session's laps, and its data file if asked.
        /// </summary>
        /// <param name="clearFileData">Whether the session's file data is released too.</param>
        public void Dispose(bool clearFileData)
        {
            Session.Dispose(clearFileData);
            // Clearing the binding stops the header binding from holding the session after it has
            // been released.
            BindingOperations.ClearBinding(this, HeaderProperty);
        }
    }
}
