using Drametix.GeODinXtn.DM;

namespace Drametix.GeODinXtn.DA
{
    /// <summary>
    /// Table info
    /// </summary>
    public interface IGxPluginTableInfo
    {
        /// <summary>
        /// Table geometry column GeODin type
        /// </summary>
        string GeometryType { get; }

        /// <summary>
        /// Coordinate system - may be absent
        /// </summary>
        IGoCoordSystem CoordSystem { get; }

        /// <summary>
        /// Is there a cordinate system - SRS
        /// </summary>
        bool HasCoordSystem { get; }

        /// <summary>
        /// Column which has EPSG codes if any
        /// </summary>
        string Column_EPSG { get; }

        /// <summary>
        /// Column with x coordinate for location 1
        /// </summary>
        string Column_X1 { get; }

        /// <summary>
        /// Column with y coordinate for location 1
        /// </summary>
        string Column_Y1 { get; }

        /// <summary>
        /// Column with z coordinate for location 1
        /// </summary>
        string Column_Z1 { get; }

        /// <summary>
        /// Column with x coordinate for location 2
        /// </summary>
        string Column_X2 { get; }

        /// <summary>
        /// Column with y coordinate for location 2
        /// </summary>
        string Column_Y2 { get; }

        /// <summary>
        /// Column with z coordinate for location 2
        /// </summary>
        string Column_Z2 { get; }

        /// <summary>
        /// Is this info refered to by another structure
        /// </summary>
        bool IsCached { get; }
    }
}
