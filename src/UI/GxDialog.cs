/*
 * Declares the dialogs the core asks its host for, and an abstract base the host fills in;
 * GXtn.Dialog hands out the host's instance. Most dialogs stay abstract, ShowDbLogin forwards to
 * the protected OpenDbLogin, and ShowException logs before it calls the host's ShowMessage.
 * GxMessageVM carries a message window's caption and text and receives the button the user chose.
 */
using System;
using System.Windows;

using Drametix.GeODinXtn.AGP.UI;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;

using log4net;

namespace Drametix.GeODinXtn.UI
{
  /// <summary>
  /// Dialogs the core asks the host for.
  /// </summary>
  public interface IGxDialog
  {
    IGxResult ShowVertCoordSysPicker(int Wkid);
    IGxResult ShowQryBuilder(GoNodeQry goQryVM);
    MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    MessageBoxResult ShowMessage(GxMessageVM messageContext);
    bool? ShowGoPropertyView();
    IGxResult ShowPkgProperties(GxPkgSettings pkgSettings);
    /// <summary>
    /// The ref parameters let the dialog write a chosen path back into the caller's variable.
    /// </summary>
    bool? ShowOpenFolder(ref string path);
    bool? ShowOpenDataPkg(ref string fileGDB);
    bool? ShowNewDataPkg(ref string fileGDB);
    bool? ShowDbLogin(IGxDbLogin dbCnn);
    void ShowException(Exception ex, string caption, ILog log);
  }

  /// <summary>
  /// Base of the host's dialogs; the host overrides each dialog.
  /// </summary>
  public abstract class GxDialog : IGxDialog
  {
    protected GxDialog()
    {
    }

    public abstract IGxResult ShowVertCoordSysPicker(int Wkid);
    public abstract IGxResult ShowQryBuilder(GoNodeQry goQryVM);
    public abstract MessageBoxResult ShowMessage(string messageBoxText, string caption, MessageBoxButton button, MessageBoxImage icon);
    public abstract MessageBoxResult ShowMessage(GxMessageVM messageContext);
    public abstract bool? ShowGoPropertyView();
    public abstract IGxResult ShowPkgProperties(GxPkgSettings pkgSettings);
    public abstract bool? ShowOpenFolder(ref string path);
    public abstract bool? ShowOpenDataPkg(ref string fileGDB);
    public abstract bool? ShowNewDataPkg(ref string fileGDB);

    /// <summary>
    /// Hosts supply the login window here, while callers go through the public ShowDbLogin.
    /// </summary>
    protected abstract bool? OpenDbLogin(IGxDbLogin dbCnn);

    public bool? ShowDbLogin(IGxDbLogin dbCnn)
    {
      return OpenDbLogin(dbCnn);
    }

    /// <summary>
    /// Logs the exception, then shows its message.
    /// </summary>
    public void ShowException(Exception ex, string caption, ILog log)
    {
      // The error is logged before the message is shown, so it is recorded even if showing it
      // fails.
      log.Error(caption, ex);
      ShowMessage(ex.Message, caption, MessageBoxButton.OK, MessageBoxImage.Error);
    }
  }

  /// <summary>
  /// Content of a message window and the button the user chose.
  /// </summary>
  public class GxMessageVM
  {
    public string Caption { get; set; }
    public string Text { get; set; }
    /// <summary>
    /// Stays MessageBoxResult.None until a button handler sets OK or Cancel, so a window closed any
    /// other way leaves None.
    /// </summary>
    public MessageBoxResult Result { get; set; }
  }
}
