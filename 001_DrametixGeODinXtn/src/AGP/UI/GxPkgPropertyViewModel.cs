using System.Windows.Input;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn.AGP.UI
{
  /// <summary>
  /// Package properties being edited: the package path and the geodin.ini it uses.
  /// </summary>
  public class GxPkgPropertyViewModel
  {
    public GxPkgPropertyViewModel(GxPkgSettings pkgSettings)
    {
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

    public string PkgPath { get { return NewSettings.PkgPath; } set { NewSettings.PkgPath = value; } }

    public string PkgConf { get { return NewSettings.PkgConf; } set { NewSettings.PkgConf = value; } }

    public ICommand CmdCreate { get { return new CommandHandler(CreatePackage, true); } }

    public ICommand CmdSave { get { return new CommandHandler(SavePackage, true); } }

    public ICommand CmdDiscard { get { return new CommandHandler(DiscardChanges, true); } }

    /// <summary>
    /// Creates a new package at a path the user picks, with the settings being edited.
    /// </summary>
    private void CreatePackage()
    {
      string path = "";
      if (GXtn.Dialog.ShowNewDataPkg(ref path) == true)
      {
        GxResult result;
        GxPkgSettings settings = new GxPkgSettings() { PkgPath = path, PkgData = NewSettings.PkgData, PkgConf = NewSettings.PkgConf };
        GXtn.Data.DataProvider.Create(settings, out result);
        if (result.IsFailed)
          GXtn.Dialog.ShowMessage(result.ErrorMessage, Drametix.GeODinXtn.Properties.Resources.dlg_NewPkg_Title, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
        else
          NewSettings.PkgPath = path;
      }
    }

    private void SavePackage()
    {
      GxResult result;
      GXtn.Data.DataProvider.Save_PkgSettings(NewSettings, out result);
    }

    private void DiscardChanges()
    {
      NewSettings.PkgPath = OldSettings.PkgPath;
      NewSettings.PkgData = OldSettings.PkgData;
      NewSettings.PkgConf = OldSettings.PkgConf;
    }
  }
}
