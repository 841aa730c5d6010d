/*
 * Implements the GxDialog hooks with ArcGIS Pro and WPF windows: coordinate-system, query-builder,
 * package-property, login and message dialogs, plus Pro item pickers for folders and geodatabases.
 * The coordinate-system, query and package dialogs return a GxResult whose IsCanceled is false
 * only when the window closed with true, and whose Value carries what was chosen. The item pickers
 * instead return the raw dialog result and write the chosen path into a ref argument. Creating a
 * new package repeats the save dialog until the user cancels or names a path that does not exist
 * yet, and toggles a framework state depending on where that path points.
 */
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CoordinateSystemAddin.UI;
using Drametix.GeODinXtn.AGP.UI;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.UI;
using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Drametix.GeODinXtn.FW
{
    public class PxDialog : GxDialog
    {
        public PxDialog():
            base()
        {
        }

        /// <summary>
        /// On OK with a selection, Value is a GoCoordSystem filled with the projected, geographic
        /// and vertical WKIDs and WKTs plus the name. On OK without a selection, IsCanceled is
        /// false but Value is left unset.
        /// </summary>
        public override IGxResult ShowVertCoordSysPicker(int Wkid)
        {
            GoCoordSystem cs = new GoCoordSystem();
            GxResult retVal = new GxResult();
            CoordSysDialog csDlg = new CoordSysDialog();
            // ShowDialog returns bool?, and Equals(true) is false for both false and null, so any
            // close without an explicit true counts as cancel.
            if (csDlg.ShowDialog().Equals(true))
            {
                retVal.IsCanceled = false;
                if (csDlg.SpatialReference != null)
                {
                    cs.Update(csDlg.SpatialReference.Wkid
                            , csDlg.SpatialReference.Wkt
                            , csDlg.SpatialReference.GcsWkid
                            , csDlg.SpatialReference.GcsWkt
                            , csDlg.SpatialReference.VcsWkid
                            , csDlg.SpatialReference.VcsWkt
                            , csDlg.SpatialReference.Name);
                    // Tag keeps the picker's own spatial-reference object alongside the copied
                    // values.
                    cs.Tag = csDlg.SpatialReference;
                    retVal.Value = cs;
                }
            }
            else
            {
                retVal.IsCanceled = true;
            }
            return retVal;
        }

        /// <summary>
        /// Wraps the caller's query node in a builder view model. On OK, Value is that view model's
        /// SQL text rather than the view model itself.
        /// </summary>
        public override IGxResult ShowQryBuilder(GoNodeQry goQryVM)
        {
            GoQryBuilderVM goQryBuilderVM = new GoQryBuilderVM(goQryVM);
            PxQryBuilderWindow dlgQryBuilder = new PxQryBuilderWindow();
            // Owning the window to Pro's main window keeps it modal over the application.
            dlgQryBuilder.Owner = Application.Current.MainWindow;
            dlgQryBuilder.DataContext = goQryBuilderVM;
            GxResult retVal = new GxResult();
            if (dlgQryBuilder.ShowDialog().Equals(true))
            {
                retVal.IsCanceled = false;
                retVal.Value = goQryBuilderVM.SQL;
            }
            else
            {
                retVal.IsCanceled = true;
            }
            return retVal;
        }

        public override MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon)
        {
            return ArcGIS.Desktop.Framework.Dialogs.MessageBox.Show(messageBoxText,caption,button,icon);
        }

        /// <summary>
        /// The result is read from the view model after the modal window closes, not from
        /// ShowDialog, so the window must set messageContext.Result.
        /// </summary>
        public override MessageBoxResult ShowMessage(GxMessageVM messageContext)
        {
            PxMessageWindow msgBox = new PxMessageWindow();
            msgBox.DataContext = messageContext;
            msgBox.ShowDialog();
            return messageContext.Result;
        }

        public override bool? ShowGoPropertyView()
        {
            GoPropertyDockpaneViewModel.Show();
            // The property view is a dock pane shown without waiting, so there is no dialog result
            // to return.
            return null;
        }

        public override IGxResult ShowPkgProperties(GxPkgSettings pkgSettings)
        {
            GxResult retVal = new GxResult();
            GxPkgPropertyWindow gdbProperties = new GxPkgPropertyWindow();
            gdbProperties.ViewModel = new GxPkgPropertyViewModel(pkgSettings);
            gdbProperties.Owner = Application.Current.MainWindow;
            if (gdbProperties.ShowDialog().Equals(true))
            {
                retVal.IsCanceled = false;
                // Value is the edited settings object held by the property view model, not the
                // pkgSettings passed in.
                retVal.Value = gdbProperties.ViewModel.NewSettings;
            }
            else
            {
                retVal.IsCanceled = true;
            }
            return retVal;
        }

        public override bool? ShowOpenFolder(ref string path)
        {
            OpenItemDialog openFolderBrowser = new OpenItemDialog()
            {
                Title = "GeODinXtn - Select Data Folder",
                MultiSelect = false,
                Filter = ItemFilters.folders
            };
            // With MultiSelect off, the loop below assigns at most the single chosen item. On
            // cancel, path keeps its incoming value.
            bool? retVal = openFolderBrowser.ShowDialog();
            // Reading Value would throw InvalidOperationException when the dialog returns null;
            // comparing the nullable with true does not.
            if (retVal == true) //Do not change to: retVal.Value==true
                foreach (Item item in openFolderBrowser.Items)
                    path = item.Path;
            return retVal;
        }

        public override bool? ShowOpenDataPkg(ref string fileGDB)
        {
            OpenItemDialog curDlg = new OpenItemDialog()
            {
                Title = "GeODinXtn - Select Data Package",
                MultiSelect = false,
                Filter = ItemFilters.geodatabases
            };
            bool? retVal = curDlg.ShowDialog();
            if (retVal == true) //Do not change to: retVal.Value==true
                foreach (Item item in curDlg.Items)
                    fileGDB = item.Path;
            return retVal;
        }

        /// <summary>
        /// The dialog's own overwrite prompt is off because existence is checked inside the loop,
        /// which reopens the dialog after each rejected path.
        /// </summary>
        public override bool? ShowNewDataPkg(ref string fileGDB)
        {
            bool? retVal = null;
            string dlgTitle = Properties.Resources.dlg_NewPkg_Title;
            SaveItemDialog dlgNewPkg = new SaveItemDialog()
            {
                Title = dlgTitle,
                DefaultExt = "gdb",
                Filter = ItemFilters.databases,
                OverwritePrompt = false
            };
            string filePath = string.Empty;
            bool loopIt = true;
            while (loopIt)
            {
                retVal = dlgNewPkg.ShowDialog();
                if (retVal == true) //Do not change to: retVal.Value==true
                {
                    // Example: the entry "gdb\gdb\New.gdb" has directory "gdb\gdb", which
                    // uppercases to "GDB\GDB", so it is resolved to a real path and the add-item
                    // state is switched on.
                    if (IsGDBProjectItemPath(dlgNewPkg.FilePath))
                    {
                        filePath = VerifyGDBProjectItemPath(dlgNewPkg.FilePath);
                        GXtn.State.Activate("Drametix_GeODinXtn_AGP_PkgAddItemState");
                    }
                    else
                    {
                        filePath = dlgNewPkg.FilePath;
                        GXtn.State.Deactivate("Drametix_GeODinXtn_AGP_PkgAddItemState");
                    }
                    // The loop ends only when nothing, file or folder, exists at the path. A path
                    // resolved from an existing project geodatabase item therefore always lands in
                    // the error branch.
                    if (!Directory.Exists(filePath) && !File.Exists(filePath))
                    {
                        fileGDB = filePath;
                        loopIt = false;
                    }
                    else
                    {
                        // After the error box, the loop shows the save dialog again with the same
                        // settings.
                        ShowMessage(GXtn.ResxText("dlg_NewPkg_FileExists", "\n", filePath),
                                    dlgTitle,
                                    MessageBoxButton.OK,
                                    MessageBoxImage.Error);
                        loopIt = true;
                    }
                }
                else
                {
                    // On cancel or a null result, the state is cleared and fileGDB is left
                    // untouched.
                    GXtn.State.Deactivate("Drametix_GeODinXtn_AGP_PkgAddItemState");
                    loopIt = false;
                }
            }
            return retVal;
        }

        private bool IsGDBProjectItemPath(string filePath)
        {
            // Matching is case-insensitive through ToUpper and needs the directory part to be
            // exactly GDB\GDB, with no other folders before it.
            return (true && !string.IsNullOrWhiteSpace(filePath)
                         && Path.GetDirectoryName(filePath).ToUpper() == "GDB\\GDB");
        }

        /// <summary>
        /// Resolves a GDB\GDB entry to a disk path. It uses the physical path of a project
        /// geodatabase item with the same name (ignoring case) if there is one; otherwise it uses
        /// that name under the project home folder. Any other path is returned as given.
        /// </summary>
        private string VerifyGDBProjectItemPath(string filePath)
        {
            string retVal = string.Empty;
            if (IsGDBProjectItemPath(filePath))
            {
                string itemName = Path.GetFileName(filePath);
                GDBProjectItem gdbItem = Project.Current.GetItems<GDBProjectItem>().FirstOrDefault(p => p.Name.ToLower() == itemName.ToLower());
                if (gdbItem != null)
                    retVal = gdbItem.PhysicalPath;
                else
                    retVal = Path.Combine(Project.Current.HomeFolderPath, itemName);
            }
            else
                retVal = filePath;
            return retVal;
        }

        protected override bool? OpenDbLogin(IGxDbLogin dbCnn)
        {
            PxDbLoginWindow dbLogin = new PxDbLoginWindow();
            dbLogin.DataContext = dbCnn;
            // The window's DataContext is the caller's login object itself, and the raw dialog
            // result is returned.
            return dbLogin.ShowDialog();
        }
    }
}
