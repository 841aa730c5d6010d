using System.Collections.Generic;
using System.Data;

namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Caching geometry database interface
    /// </summary>
    public interface IGxPluginDatastore
    {
        /// <summary>
        /// Try to open the geometry database
        /// </summary>
        /// <param name="connectionPath">Geometry database connection path</param>
        /// <returns>True/false</returns>
        bool CanOpen(string connectionPath);

        /// <summary>
        /// Try to open the geometry database
        /// </summary>
        /// <param name="connectionPath">Geometry database connection path</param>
        /// <returns>True/false</returns>
        bool TryOpen(string connectionPath);

        /// <summary>
        /// The table names for an open geometry database
        /// </summary>
        /// <param name="connectionPath">Geometry database connection path</param>
        /// <returns>List of table names</returns>
        List<string> TableNames(string connectionPath);

        /// <summary>
        /// Table information
        /// </summary>
        /// <param name="connectionPath">Geometry database connection path</param>
        /// <param name="name">Table name</param>
        /// <returns>Table information</returns>
        IGxPluginTableInfo TableInfo(string connectionPath, string name);

        /// <summary>
        /// Table cache
        /// </summary>
        IGxPluginTableCache TableCache { get; }

        /// <summary>
        /// Add the data for a table to the DataTable. Get unbound 
        /// geometry columns if available
        /// </summary>
        /// <param name="connectionPath">Geometry database connection path</param>
        /// <param name="name">Table name</param>
        /// <param name="table">DataTable to receive the results</param>
        void FillTable(string connectionPath, string name, DataTable table);
    }
}
