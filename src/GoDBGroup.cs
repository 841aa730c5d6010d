/*
 * Represents a named group of databases in the tree. The constructor gives the hidden and package
 * groups their own sort prefix and info text. The read-only queries filter the shared database
 * list by GOMGroup and sort by name, re-reading the list on each access.
 */
using System.Linq;

namespace Drametix.GeODinXtn
{
    public class GoDBGroup : GoItem
    {
        #region constructors
        public GoDBGroup(string name)
            : base(enumResxImgCode.GoDBGrp, name, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString())
        {
            NodeOrder = (name == GAppConfig.Instance.XtnDBGroupHidden) ?
                FormatNodeOrder(enumResxImgCode.GoDBGrpHidden, name) :
                NodeOrder;

            NodeOrder = (name == GAppConfig.Instance.XtnDBGroupPackage) ?
                FormatNodeOrder(enumResxImgCode.GoDBGrpPackage, name) :
                NodeOrder;

            // Ordinary groups get null Info instead of the name the base set. If a name matched
            // both special groups, the package text and order win because they are applied second.
            Info = (name == GAppConfig.Instance.XtnDBGroupHidden) ?
                Drametix.GeODinXtn.Properties.Resources.GoDBGroup_Info_XtnHidden :
                null;
            Info = (name == GAppConfig.Instance.XtnDBGroupPackage) ?
                Drametix.GeODinXtn.Properties.Resources.GoDBGroup_Info_XtnPackage :
                Info;
        }
        #endregion constructors


        public override GoDataBase DbRef
        {
            get { return null;  }
        }

        public override string PrjID { get { return null; } }

        #region Linq ReadOnly Properties
        public IOrderedEnumerable<GoDataBase> GroupDataBases
        {
            get { return GXtnData.Instance.DataBases.FindAll(db => db.GOMGroup == Name).OrderBy(db=>db.Name); }
        }
        public IOrderedEnumerable<GoDataBase> FindMenuItemDataBases
        {
            // Menu items are the group's databases that are neither present nor in the tree,
            // exactly the complement of FindTreeViewDataBases within the group.
            get { return GXtnData.Instance.DataBases.FindAll(db => db.GOMGroup == Name && !db.IsPresent && !db.HasTreeViewNode).OrderBy(db => db.Name); }
        }
        public IOrderedEnumerable<GoDataBase> FindTreeViewDataBases
        {
            get { return GXtnData.Instance.DataBases.FindAll(db => db.GOMGroup == Name && (db.IsPresent || db.HasTreeViewNode)).OrderBy(db => db.Name); }
        }
        #endregion Linq ReadOnly Properties
    }

}
