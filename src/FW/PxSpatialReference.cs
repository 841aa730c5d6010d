/*
 * Wraps an ArcGIS SpatialReference and, whenever a different reference is assigned, mirrors its
 * Wkid, Wkt and Name into the base class's fields and coordinate-system object.
 */
using ArcGIS.Core.Geometry;

namespace Drametix.GeODinXtn.FW
{
    public class PxSpatialReference : GxSpatialReference
    {
        private SpatialReference _SR;

        public PxSpatialReference(SpatialReference sr)
        {
            this.SR = sr;
        }

        public SpatialReference SR
        {
            get { return _SR; }
            set
            {
                // Assigning the same reference, including null on a fresh instance, skips all
                // updates, so the fields keep whatever they already held.
                if (value != _SR)
                {
                    _SR = value;
                    if(this.HasSR)
                        this.CS.Update(this.SR.Wkid, this.SR.Wkt, this.SR.Name);
                    else
                        this.CS.Update();
                    this.Wkid = this.HasSR ? this.SR.Wkid : 0;
                    this.Wkt = this.HasSR ? this.SR.Wkt : "";
                    // Once the reference is cleared, the fields fall back to Wkid 0, an empty Wkt
                    // and the name "<unknown>".
                    this.Name = this.HasSR ? this.SR.Name : "<unknown>";
                }
            }
        }

        public bool HasSR
        {
            get { return (this._SR != null); }
        }

        public object Value { get { return this._SR; } }
    }
}
