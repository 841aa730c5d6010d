/*
 * Implements IGxADF, creating a logger for its own type and handing out spatial-reference wrappers
 * that start without any ArcGIS spatial reference.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using Drametix.GeODinXtn.AGP.Properties;
using log4net;
using System.Reflection;

namespace Drametix.GeODinXtn.FW
{
    internal class PxADF : IGxADF
    {
        private ILog Log;

        public PxADF()
        {
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        public IGxSpatialReference Create_SpatialReference()
        {
            // Null equals the wrapper's default field value, so the SR setter skips its update and
            // HasSR stays false.
            return new PxSpatialReference(null);
        }
    }
}
