namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Plugin table info spreaded to the table
    /// </summary>
    public interface IGxPluginTable
    {
        /// <summary>
        /// Reload the data
        /// </summary>
        void Update();
    }
}
