/*
 * Passes add-in state checks and changes straight to the ArcGIS Pro framework state, which DAML
 * conditions read to enable or show controls; each call takes a state id string.
 */
using ArcGIS.Desktop.Framework;
using log4net;

namespace Drametix.GeODinXtn.FW
{
    internal class PxState:IGXtnState
    {
        public bool NoState()
        {
            return FrameworkApplication.State.NoState;
        }

        public void Activate(string stateID)
        {
            FrameworkApplication.State.Activate(stateID);
        }

        public bool Contains(string stateID)
        {
            return ArcGIS.Desktop.Framework.FrameworkApplication.State.Contains(stateID);
        }

        public void Deactivate(string stateID)
        {
            FrameworkApplication.State.Deactivate(stateID);
        }
    }
}
