/*
 * Represents a project of a database as a tree item whose label and sort key come from that
 * database's format strings.
 */
using System.Reflection;

namespace Drametix.GeODinXtn
{
    public class GoGrpPRJ : GoItem
    {
        public string Alias = "";
        public string Autor = "";
        public string Datum = "";

        public GoGrpPRJ(GoDataBase dbRef, string prjID, string prjName)
            : base(enumResxImgCode.GoPrj, prjName, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString())
        {
            DbRef = dbRef;
            PrjID = prjID;
        }
        private string _NodeOrder = null;
        public override string NodeOrder
        {
            get
            {
                // Computed once and cached, so Alias, Autor and Datum must be filled in before
                // NodeOrder or Text is first read; later changes are not picked up.
                _NodeOrder = _NodeOrder ?? Format_NodeOrder();
                return _NodeOrder;
            }
        }
        private string _Text = null;
        public override string Text
        {
            get
            {
                _Text = _Text ?? Format_NodeLabel();
                return _Text;
            }
        }
        private string Format_NodeLabel()
        {
            string label = Name;
            if (DbRef != null)
            {
                // Format arguments are {0} PrjID, {1} Name, {2} Alias, {3} and {4} empty, {5}
                // Autor and {6} Datum; without a database the plain name is used.
                label = string.Format(DbRef.RegVal.PrjListVisual, PrjID, Name, Alias, "", "", Autor, Datum);
            }
            return label;
        }
        private string Format_NodeOrder()
        {
            string label = Name;
            if (DbRef!=null)
            {
                label = string.Format(DbRef.RegVal.PrjListOrder, PrjID, Name, Alias, "", "", Autor, Datum);
            }
            return FormatNodeOrder(ImgCode, label);
        }
    }
}
