using System.Collections.Generic;

namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Table cache
    /// </summary>
    public interface IGxPluginTableCache
    {
        /// <summary>
        /// Add a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <param name="table">Table to add</param>
        void Add(string connectionPath, string name, object table);

        /// <summary>
        /// Add a table
        /// </summary>
        /// <param name="qualifiedName">Path to the table</param>
        /// <param name="table">Table to add</param>
        void Add(string qualifiedName, object table);

        /// <summary>
        /// Clear all tables
        /// </summary>
        void Clear();

        /// <summary>
        /// Does the cache contain this table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>True/false</returns>
        bool Contains(string connectionPath, string name);

        /// <summary>
        /// Does the cache contain this table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>True/false</returns>
        bool Contains(string qualifiedName);

        /// <summary>
        /// Find a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>Table path and name or null if not found</returns>
        string Find(string connectionPath, string name);

        /// <summary>
        /// Find a table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>Table path and name or null if not found</returns>
        string Find(string qualifiedName);

        /// <summary>
        /// Cached table names
        /// </summary>
        IList<string> Names { get; }

        /// <summary>
        /// Build a qualified name for a table
        /// </summary>
        /// <param name="connectionPath">Connection path to the geometry database</param>
        /// <param name="name">Table name</param>
        /// <returns>Qualified name</returns>
        string QualifiedName(string connectionPath, string name);

        /// <summary>
        /// Remove a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        void Remove(string connectionPath, string name);

        /// <summary>
        /// Remove a table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        void Remove(string qualifiedName);

        /// <summary>
        /// Get a table from the cache
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>Table or null if not found</returns>
        object Table(string connectionPath, string name);

        /// <summary>
        /// Get a table from the cache
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>Table or null if not found</returns>
        object Table(string qualifiedName);

        /// <summary>
        /// Cached tables
        /// </summary>
        IList<object> Tables { get; }

        /// <summary>
        /// Update a table in the cache
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        void UpdateTable(string connectionPath, string name);

        /// <summary>
        /// Update a table in the cache
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        void UpdateTable(string qualifiedName);
    }
}
