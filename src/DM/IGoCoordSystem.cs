namespace Drametix.GeODinXtn.DM
{
    /// <summary>
    /// Coordinate system
    /// </summary>
    public interface IGoCoordSystem
    {
        /// <summary>
        /// The name
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Has vertical datum (DZ)
        /// </summary>
        bool HasVcs { get; }

        /// <summary>
        /// No WKID
        /// </summary>
        bool IsUnknown { get; }

        /// <summary>
        /// Application supplied tag
        /// </summary>
        object Tag { get; }

        /// <summary>
        /// Vertical coordinate system WKID
        /// </summary>
        int VcsWkid { get; }

        /// <summary>
        /// Horizontal coordinate system WKID
        /// </summary>
        int Wkid { get; }
    }
}
