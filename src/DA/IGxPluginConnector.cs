namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Simple connection to GeODin via a plugin point
    /// </summary>
    public interface IGxPluginConnector
    {
        /// <summary>
        /// Log file for geodin plugin configuration parameters for a connection
        /// </summary>
        string ConfigLogFile { get; }

        /// <summary>
        /// Log folder for a connection
        /// </summary>
        string LogFolder { get; }

        /// <summary>
        /// An open geometry database interface
        /// Don't create in the constructor as this is called form the main 
        /// thread, and creation will send data back to the main thread as a belt and braces precaution
        /// - It's bad - creates deadlocks
        /// </summary>
        IGxPluginDatastore Datastore { get; }
    }
}
