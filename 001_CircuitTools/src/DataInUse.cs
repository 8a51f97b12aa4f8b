using System.Collections.Generic;

namespace CircuitTools
{
    /// <summary>
    /// Contains Information about when date is being loaded asyncrhorously 
    /// </summary>
    public class DataInUse
    {
        /// <summary>
        /// List of session data that is being process in the background
        /// </summary>
        public List<SessionDataInformation> Sessions = new List<SessionDataInformation>();
    }
}
