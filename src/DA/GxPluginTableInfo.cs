/*
 * Property holder describing a query table: its geometry type, coordinate system, the names of its
 * coordinate columns and whether the table is cached.
 */
using Drametix.GeODinXtn.DM;

namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Table info of a query table
    /// </summary>
    public class GxPluginTableInfo : IGxPluginTableInfo
    {
        public string GeometryType { get; set; }

        public IGoCoordSystem CoordSystem { get; set; }

        /// <summary>
        /// False both when no coordinate system is set and when the one set reports itself unknown.
        /// </summary>
        public bool HasCoordSystem { get { return CoordSystem != null && !CoordSystem.IsUnknown; } }

        public string Column_EPSG { get; set; }

        public string Column_X1 { get; set; }

        public string Column_Y1 { get; set; }

        public string Column_Z1 { get; set; }

        public string Column_X2 { get; set; }

        public string Column_Y2 { get; set; }

        public string Column_Z2 { get; set; }

        public bool IsCached { get; set; }
    }
}
