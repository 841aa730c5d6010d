/*
 * Backs the explorer dock pane. It builds a tree of nodes from the data layer's database groups,
 * databases, projects, queries and catalogue items, and exposes one command property per action on
 * the selected node. The view sets SelectedNode, and each change raises a notification for all
 * properties, so WPF reads every command again. Each read returns a new command whose can-execute
 * flag reflects the current selection. Actions that open, close, reload, remove, create, copy or
 * delete end with Rebuild, which discards all nodes and the selection. Every command runs its
 * action inside a handler that shows any exception.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using Drametix.GeODinXtn.FW;
using Drametix.GeODinXtn.Properties;
using log4net;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Explorer pane: the database groups with their databases; an opened database lists its
    /// queries and its projects with their queries and catalogue items.
    /// </summary>
    internal class GoExplorerViewModel : DockPane
    {
        /// <summary>
        /// Id used to look up this pane in the dock pane manager; Show and Refresh do nothing when
        /// no pane is found.
        /// </summary>
        internal const string DockPaneID = "Drametix_GeODinXtn_AGP_Dockpane_GoExplorer";

        /// <summary>
        /// Caption of the coordinate system command, in the menu and in its error.
        /// </summary>
        public const string CoordSysCaption = "Coordinate system";

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private GoNode _SelectedNode;

        protected GoExplorerViewModel()
        {
            // The collection is created once and only cleared and refilled afterwards, so the
            // view's binding to Nodes stays valid.
            Nodes = new ObservableCollection<GoNode>();
            // The tree is filled from the current data as soon as the pane is created.
            Rebuild();
        }

        public ObservableCollection<GoNode> Nodes { get; private set; }

        /// <summary>
        /// The node selected in the tree; the commands act on its item.
        /// </summary>
        internal GoNode SelectedNode
        {
            get { return _SelectedNode; }
            set
            {
                _SelectedNode = value;
                // The commands' availability follows the selection.
                NotifyPropertyChanged("");
            }
        }

        /// <summary>
        /// Null when nothing is selected. The typed getters below then return null too, which
        /// disables their commands.
        /// </summary>
        internal GoItem SelectedItem { get { return SelectedNode == null ? null : SelectedNode.Item; } }

        private GoDataBase SelectedDataBase { get { return SelectedItem as GoDataBase; } }

        private GoQuery SelectedQuery { get { return SelectedItem as GoQuery; } }

        private GoLnkADC SelectedADC { get { return SelectedItem as GoLnkADC; } }

        /// <summary>
        /// Shows the explorer pane.
        /// </summary>
        internal static void Show()
        {
            var pane = FrameworkApplication.DockPaneManager.Find(DockPaneID);
            if (pane == null)
                return;
            pane.Activate();
        }

        /// <summary>
        /// Rebuilds the tree of the explorer pane, if the pane is there.
        /// </summary>
        internal static void Refresh()
        {
            // The cast also yields null for a pane of another type, and then nothing is rebuilt.
            var pane = FrameworkApplication.DockPaneManager.Find(DockPaneID) as GoExplorerViewModel;
            if (pane == null)
                return;
            pane.Rebuild();
        }

        private void Rebuild()
        {
            // The old nodes are discarded, so the selection is cleared with them. A null selection
            // disables the commands until the user picks a new node.
            Nodes.Clear();
            SelectedNode = null;
            foreach (GoDBGroup grp in GXtn.Data.DataBaseGroups)
            {
                GoNode grpNode = new GoNode(grp);
                // Only the group's tree databases get nodes here; the group's menu databases are
                // offered as add commands.
                foreach (GoDataBase db in grp.FindTreeViewDataBases)
                {
                    grpNode.Children.Add(DataBaseNode(db));
                }
                Nodes.Add(grpNode);
            }
        }

        /// <summary>
        /// An unopened database becomes a leaf. An opened one gets its own queries, those carrying
        /// the database's project id. It then gets one node per project, holding that project's
        /// queries and catalogue items.
        /// </summary>
        private static GoNode DataBaseNode(GoDataBase db)
        {
            GoNode dbNode = new GoNode(db);
            if (db.IsOpened)
            {
                AddQueries(dbNode, db, db.PrjID);
                foreach (GoGrpPRJ prj in db.PRJList())
                {
                    GoNode prjNode = new GoNode(prj);
                    AddQueries(prjNode, db, prj.PrjID);
                    foreach (GoLnkADC adc in db.List_ADCItems(prj.PrjID))
                    {
                        prjNode.Children.Add(new GoNode(adc));
                    }
                    dbNode.Children.Add(prjNode);
                }
            }
            return dbNode;
        }

        private static void AddQueries(GoNode node, GoDataBase db, string prjID)
        {
            // Entries that are not GoQuery are skipped. A query appears under the database or
            // project whose id it carries.
            foreach (GoQuery qry in db.Queries.OfType<GoQuery>().Where(qry => qry.PrjID == prjID))
            {
                node.Children.Add(new GoNodeQry(qry));
            }
        }

        #region Commands on the selected node

        /// <summary>
        /// On a group: one command per database of the group that has no node yet; it adds the
        /// database's node under the group.
        /// </summary>
        public IEnumerable<KeyValuePair<string, ICommand>> CmdDataBaseAdd
        {
            get
            {
                // The node is captured when the property is read, so a click adds the database
                // under this group even if the selection moves before the click.
                GoNode grpNode = SelectedNode;
                GoDBGroup grp = SelectedItem as GoDBGroup;
                if (grp == null)
                    return Enumerable.Empty<KeyValuePair<string, ICommand>>();
                // The added node lives only until the next Rebuild, which builds the group from
                // its tree databases again. Setting SelectedNode afterwards raises the
                // notification, so the commands are read again.
                return grp.FindMenuItemDataBases.Select(db => new KeyValuePair<string, ICommand>(db.Name,
                    Command(Resources.cmd_GoDataBaseAdd_ToolTip, () => { grpNode.Children.Add(DataBaseNode(db)); SelectedNode = grpNode; }, true))).ToList();
            }
        }

        /// <summary>
        /// The can-execute flag is fixed from the selection at the moment of reading. The
        /// notification from SelectedNode makes the view read a fresh command.
        /// </summary>
        public ICommand CmdDataBaseOpen { get { return Command(Resources.cmd_GoDataBaseOpen_Text, OpenDataBase, SelectedDataBase != null && !SelectedDataBase.IsOpened); } }

        public ICommand CmdDataBaseClose { get { return Command(Resources.cmd_GoDataBaseClose_Text, CloseDataBase, SelectedDataBase != null && SelectedDataBase.IsOpened); } }

        public ICommand CmdDataBaseRefresh { get { return Command(Resources.cmd_GoDataBaseRefresh_Text, ReloadDataBase, SelectedDataBase != null && SelectedDataBase.IsOpened); } }

        /// <summary>
        /// Saving needs only a selected database; whether it is opened is not checked.
        /// </summary>
        public ICommand CmdDataBaseSave { get { return Command(Resources.cmd_GoSave_ToolTip, () => SelectedDataBase.Save(), SelectedDataBase != null); } }

        public ICommand CmdDataBaseRemove { get { return Command(Resources.cmd_GoDataBaseRemove_Text, RemoveDataBase, SelectedDataBase != null); } }

        /// <summary>
        /// A layer can come from an SQL query or from a catalogue item, and AddLayer chooses its
        /// path by which of the two is selected.
        /// </summary>
        public ICommand CmdLayerAdd { get { return Command(Resources.cmd_GoQueryLayerAdd_Text, AddLayer, (SelectedQuery != null && SelectedQuery.IsQrySQL) || SelectedADC != null); } }

        public ICommand CmdQueryLayerRefresh { get { return Command(Resources.cmd_GoQueryLayerRefresh_Text, () => GXtn.LayerFactory.RefreshLayers(SelectedQuery, SelectedQuery.ConnectionPath, SelectedQuery.UID), SelectedQuery != null); } }

        public ICommand CmdQueryLayerSelect { get { return Command(Resources.cmd_GoQueryLayerSelect_Text, () => GXtn.LayerFactory.SelectLayers(SelectedQuery.ConnectionPath, SelectedQuery.UID), SelectedQuery != null); } }

        /// <summary>
        /// Editing is offered only for queries with the GxQryXTN image code; the coordinate system
        /// command below uses the same test.
        /// </summary>
        public ICommand CmdQueryEdit { get { return Command(Resources.cmd_GoQueryEdit_Text, EditQuery, SelectedQuery != null && SelectedQuery.ImgCode == enumResxImgCode.GxQryXTN); } }

        public ICommand CmdQueryCoordSys { get { return Command(CoordSysCaption, PickCoordSys, SelectedQuery != null && SelectedQuery.ImgCode == enumResxImgCode.GxQryXTN); } }

        /// <summary>
        /// Any selected item whose database reference is open can take a new query, created under
        /// that item's project id.
        /// </summary>
        public ICommand CmdQueryCreate { get { return Command(Resources.cmd_GoQueryCreate_Text, CreateQuery, SelectedItem != null && SelectedItem.DbRef != null && SelectedItem.DbRef.IsOpened); } }

        public ICommand CmdQueryCopy { get { return Command(Resources.cmd_GoQueryCopy_Text, CopyQuery, SelectedQuery != null && SelectedQuery.CanCopy); } }

        public ICommand CmdQueryRemove { get { return Command(Resources.cmd_GoQueryRemove_Text, RemoveQuery, SelectedQuery != null); } }

        public ICommand CmdProperties { get { return Command(Resources.cmd_GoProperties_Text, () => GXtn.Dialog.ShowGoPropertyView(), SelectedItem != null); } }

        /// <summary>
        /// A command whose failure is shown to the user.
        /// </summary>
        private static ICommand Command(string caption, Action action, bool canExecute)
        {
            // Exceptions thrown by the action are caught and passed, with the caption and this
            // class's logger, to the exception dialog.
            return new CommandHandler(() =>
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    GXtn.Dialog.ShowException(ex, caption, Log);
                }
            }, canExecute);
        }

        /// <summary>
        /// Asks for user and password first when the connection holds no password.
        /// </summary>
        private void OpenDataBase()
        {
            GoDataBase db = SelectedDataBase;
            // When the connection holds a password, the login dialog is skipped. Otherwise any
            // result other than true, whether false or null, cancels the open.
            if (!db.DbCnn.DbCnnHasPwd && GXtn.Dialog.ShowDbLogin(db.DbCnn) != true)
                return;
            db.Open();
            // Rebuild replaces the database's leaf node with one that lists its contents.
            Rebuild();
        }

        private void CloseDataBase()
        {
            SelectedDataBase.Close();
            Rebuild();
        }

        private void ReloadDataBase()
        {
            SelectedDataBase.Reload();
            Rebuild();
        }

        private void RemoveDataBase()
        {
            SelectedDataBase.Remove();
            Rebuild();
        }

        private void AddLayer()
        {
            // A selected query is added through the plugin datasource by its connection path and
            // UID; a catalogue item is added from its file.
            if (SelectedQuery != null)
                GXtn.LayerFactory.CreatePluginLayer(SelectedQuery.ConnectionPath, SelectedQuery.UID, SelectedQuery.Name);
            else
                GXtn.LayerFactory.CreateLayer(SelectedADC.File);
        }

        /// <summary>
        /// On OK the builder has saved the SQL; the query's tables and layers refresh.
        /// </summary>
        private void EditQuery()
        {
            GoQuery qry = SelectedQuery;
            // The layers are refreshed only when the builder's result is not failed.
            if (!GXtn.Dialog.ShowQryBuilder((GoNodeQry)SelectedNode).IsFailed)
                GXtn.LayerFactory.RefreshLayers(qry, qry.ConnectionPath, qry.UID);
        }

        private void PickCoordSys()
        {
            GoQuery qry = SelectedQuery;
            // The picker starts from the query's current WKID. A failed result or a null value
            // leaves the query unchanged.
            IGxResult result = GXtn.Dialog.ShowVertCoordSysPicker(qry.Wkid);
            if (!result.IsFailed && result.Value != null)
            {
                qry.Wkid = ((GoCoordSystem)result.Value).Wkid;
                qry.Save();
                // The next layer opens the query's table in the picked system.
                GXtn.Data.TableCache.Remove(qry.ConnectionPath, qry.UID);
            }
        }

        private void CreateQuery()
        {
            // The new query takes the selected item's database and project id, and Rebuild then
            // shows it in the tree.
            GoQuery.Create(SelectedItem.DbRef, SelectedItem.PrjID);
            Rebuild();
        }

        private void CopyQuery()
        {
            SelectedQuery.Clone();
            Rebuild();
        }

        private void RemoveQuery()
        {
            // The query is either removed or marked as orphaned. Either way the tree is rebuilt
            // from the data.
            SelectedQuery.RemoveOrOrphaned();
            Rebuild();
        }

        #endregion
    }
}
