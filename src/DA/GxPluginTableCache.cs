using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Table cache
    /// </summary>
    public class GxPluginTableCache : IGxPluginTableCache
    {
        /// <summary>
        /// Dictionary that stores the tables keyed by their path in the geometry database
        /// </summary>
        private readonly Dictionary<string, object> tableCache = new Dictionary<string, object>();

        /// <summary>
        /// Add a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <param name="table">Table to add</param>
        public void Add(string connectionPath, string name, object table)
        {
            Add(QualifiedName(connectionPath, name), table);
        }

        /// <summary>
        /// Add a table
        /// </summary>
        /// <param name="qualifiedName">Path to the table</param>
        /// <param name="table">Table to add</param>
        public void Add(string qualifiedName, object table)
        {
            // Can't change the case;
            var storedKey = Find(qualifiedName);
            // An existing key that differs only in case is reused, so the dictionary's
            // case-sensitive Add sees it and throws on the duplicate instead of storing a second
            // entry whose spelling differs only in case.
            storedKey = storedKey ?? qualifiedName;
            // Dictionary.Add throws ArgumentException when the key is already present and
            // ArgumentNullException when it is null.
            tableCache.Add(storedKey, table);
        }

        /// <summary>
        /// Clear all tables
        /// </summary>
        public void Clear()
        {
            tableCache.Clear();
        }

        /// <summary>
        /// Does the cache contain this table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>True/false</returns>
        public bool Contains(string connectionPath, string name)
        {
            // Both overloads go through Find, so the check ignores case the same way lookup does.
            return Find(QualifiedName(connectionPath, name)) != null;
        }

        /// <summary>
        /// Does the cache contain this table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>True/false</returns>
        public bool Contains(string qualifiedName)
        {
            return Find(qualifiedName) != null;

        }

        /// <summary>
        /// Find a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>Table path and name or null if not found</returns>
        public string Find(string connectionPath, string name)
        {
            return Find(QualifiedName(connectionPath, name));
        }

        /// <summary>
        /// Find a table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>Table path and name or null if not found</returns>
        public string Find(string qualifiedName)
        {
            // Lookup is a linear scan over all keys with a culture-aware case-insensitive compare,
            // so each call costs O(n) and returns the first matching key as it was stored, not the
            // spelling passed in. A null qualifiedName matches no key and gives null.
            return tableCache.Keys.FirstOrDefault(key => key.Equals(qualifiedName, System.StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// Cached table names
        /// </summary>
        public IList<string> Names { get { return tableCache.Keys.ToList(); } }

        /// <summary>
        /// Build a qualified name for a table
        /// </summary>
        /// <param name="connectionPath">Connection path to the geometry database</param>
        /// <param name="name">Table name</param>
        /// <returns>Qualified name</returns>
        public string QualifiedName(string connectionPath, string name)
        {
            // Path.Combine returns name unchanged when name is rooted, and adds a separator only
            // when connectionPath lacks one, e.g. "C:\db" and "Wells" give "C:\db\Wells". A null
            // argument throws.
            return Path.Combine(connectionPath, name);
        }

        /// <summary>
        /// Remove a table
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        public void Remove(string connectionPath, string name)
        {
            Remove(QualifiedName(connectionPath, name));
        }

        /// <summary>
        /// Remove a table
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        public void Remove(string qualifiedName)
        {
            // Removing an absent name is a no-op rather than an error.
            var storedKey = Find(qualifiedName);
            if (storedKey != null)
                tableCache.Remove(storedKey);
        }

        /// <summary>
        /// Get a table from the cache
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        /// <returns>Table or null if not found</returns>
        public object Table(string connectionPath, string name)
        {
            return Table(QualifiedName(connectionPath, name));
        }

        /// <summary>
        /// Get a table from the cache
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        /// <returns>Table or null if not found</returns>
        public object Table(string qualifiedName)
        {
            // The stored key from Find is needed because the dictionary indexer compares
            // case-sensitively and would throw KeyNotFoundException for a name differing only in
            // case.
            var storedKey = Find(qualifiedName);
            if (storedKey != null)
                return tableCache[storedKey];
            return null;
        }

        /// <summary>
        /// Cached tables
        /// </summary>
        public IList<object> Tables { get { return tableCache.Values.ToList(); } }

        /// <summary>
        /// Update a table in the cache
        /// </summary>
        /// <param name="connectionPath">Geometry database path to the table</param>
        /// <param name="name">Table name</param>
        public void UpdateTable(string connectionPath, string name)
        {
            UpdateTable(QualifiedName(connectionPath, name));
        }

        /// <summary>
        /// Update a table in the cache
        /// </summary>
        /// <param name="qualifiedName">Table path and name</param>
        public void UpdateTable(string qualifiedName)
        {
            // Only tables stored as IGxPluginTable can be reloaded; any other object stored
            // through Add makes this cast throw InvalidCastException.
            var table = Table(qualifiedName);
            if (table != null) 
                ((IGxPluginTable)table).Update();
        }
    }
}
