/*
 * Represents a map layer item that takes its database from the query it shows.
 */
using Drametix.GeODinXtn.AGP.UI;

namespace Drametix.GeODinXtn
{
    public class GoLayer : GoItem
    {
        private GoLayer()
            : base(enumResxImgCode.GxLyr, "", System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString()) 
        {
            // Layers have no children to load lazily.
            lazyLoadChildren = false;
        }
        public GoLayer(GoQuery qry)
            : this() 
        {
            Qry = qry;
        }

        public override GoDataBase DbRef
        {
            get
            {
                if (Qry != null)
                {
                    return Qry.DbRef;
                }
                return null;
            }
            // The setter stores into the base property, but the getter ignores it and follows Qry,
            // so a layer without a query reports no database.
            internal set { base.DbRef = value; }
        }

        private GxDbConnection DbCnn { get { return (DbRef == null) ? null : DbRef.DbCnn; } }

        public GoQuery Qry { get; internal set; }
    }
}
