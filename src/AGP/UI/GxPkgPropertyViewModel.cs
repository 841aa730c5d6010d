/*
 * Edits a copy of the package settings for the package properties dialog and keeps the passed
 * settings so the user can return to them. PkgPath and PkgConf write through to the copy and raise
 * change notifications; PkgData is copied but has no property of its own. The commands create a
 * package at a new path, pick an existing one, or pick the configuration folder. They can also
 * save the copy through the data provider or restore the original values.
 */
using System;
using System.IO;
using System.Windows.Input;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;
using log4net;

namespace Drametix.GeODinXtn.AGP.UI
{
    /// <summary>
    /// Package properties being edited: the package path and the geodin.ini it uses.
    /// </summary>
    public class GxPkgPropertyViewModel : PropertyChangedBase
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public GxPkgPropertyViewModel(GxPkgSettings pkgSettings)
        {
            // This class never writes to the original object, so DiscardChanges can copy its
            // values back.
            OldSettings = pkgSettings;
            NewSettings = new GxPkgSettings()
            {
                PkgPath = pkgSettings.PkgPath,
                PkgData = pkgSettings.PkgData,
                PkgConf = pkgSettings.PkgConf,
            };
        }

        private GxPkgSettings OldSettings { get; set; }

        public GxPkgSettings NewSettings { get; private set; }

        public string PkgPath
        {
            get { return NewSettings.PkgPath; }
            set { NewSettings.PkgPath = value; NotifyPropertyChanged("PkgPath"); }
        }

        public string PkgConf
        {
            get { return NewSettings.PkgConf; }
            set { NewSettings.PkgConf = value; NotifyPropertyChanged("PkgConf"); }
        }

        public ICommand CmdCreate { get { return new CommandHandler(CreatePackage, true); } }

        public ICommand CmdOpen { get { return new CommandHandler(OpenPackage, true); } }

        public ICommand CmdPkgConf { get { return new CommandHandler(PickPkgConf, true); } }

        public ICommand CmdSave { get { return new CommandHandler(SavePackage, true); } }

        public ICommand CmdDiscard { get { return new CommandHandler(DiscardChanges, true); } }

        /// <summary>
        /// Creates a new package at a path the user picks, with the settings being edited; one
        /// made inside the project's GDB folder is added to the project's items.
        /// </summary>
        private void CreatePackage()
        {
            // Starts empty, so the new-package dialog opens without a preset path.
            string path = "";
            if (GXtn.Dialog.ShowNewDataPkg(ref path) == true)
            {
                GxResult result;
                // The new package gets the picked path together with the data and configuration
                // being edited.
                GxPkgSettings settings = new GxPkgSettings() { PkgPath = path, PkgData = NewSettings.PkgData, PkgConf = NewSettings.PkgConf };
                GXtn.Data.DataProvider.Create(settings, out result);
                if (result.IsFailed)
                    GXtn.Dialog.ShowMessage(result.ErrorMessage, Drametix.GeODinXtn.Properties.Resources.dlg_NewPkg_Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                else
                {
                    // The edited path switches to the new package only after the create succeeds.
                    PkgPath = path;
                    // The project item is added on the ArcGIS worker thread through QueuedTask,
                    // and only while this state is set.
                    if (GXtn.State.Contains("Drametix_GeODinXtn_AGP_PkgAddItemState"))
                        QueuedTask.Run(() => Project.Current.AddItem(ItemFactory.Instance.Create(path) as IProjectItem));
                }
            }
        }

        private void OpenPackage()
        {
            string path = PkgPath;
            if (GXtn.Dialog.ShowOpenDataPkg(ref path) == true)
                PkgPath = path;
        }

        /// <summary>
        /// The configuration is the geodin.ini of the folder the user picks.
        /// </summary>
        private void PickPkgConf()
        {
            string path = "";
            if (GXtn.Dialog.ShowOpenFolder(ref path) == true)
                PkgConf = Path.Combine(path, "geodin.ini");
        }

        private void SavePackage()
        {
            GxResult result;
            try
            {
                // An exception thrown while saving is shown in the exception dialog, under the
                // save command's tooltip as caption.
                GXtn.Data.DataProvider.Save_PkgSettings(NewSettings, out result);
            }
            catch (Exception ex)
            {
                GXtn.Dialog.ShowException(ex, Drametix.GeODinXtn.Properties.Resources.UI_PkgProperty_CmdSave_ToolTip, Log);
            }
        }

        private void DiscardChanges()
        {
            // Path and configuration go through their properties so the view is notified. PkgData
            // is set directly because no property shows it.
            PkgPath = OldSettings.PkgPath;
            NewSettings.PkgData = OldSettings.PkgData;
            PkgConf = OldSettings.PkgConf;
        }
    }
}
