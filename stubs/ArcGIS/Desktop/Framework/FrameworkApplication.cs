// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The application: its states, and the add-in's dock panes and buttons as
// registered in Config.daml, each created once.
using System;
using System.Collections.Generic;
using System.Linq;
using TargetInvocationException = System.Reflection.TargetInvocationException;
using System.Windows.Input;
using System.Xml.Linq;
using ArcGIS.Desktop.Framework.Contracts;

namespace ArcGIS.Desktop.Framework
{
  /// <summary>The application's themes.</summary>
  public enum ApplicationTheme
  {
    Default,
    Dark,
    HighContrast
  }

  /// <summary>The application's entry points for add-ins.</summary>
  public static class FrameworkApplication
  {
    private static readonly object _lock = new object();
    private static readonly Dictionary<string, object> _created = new Dictionary<string, object>();
    private static readonly ApplicationState _state = new ApplicationState();
    private static readonly DockPaneManager _dockPaneManager = new DockPaneManager();

    /// <summary>The active states.</summary>
    public static ApplicationState State
    {
      get { return _state; }
    }

    /// <summary>Finds the add-in's dock panes.</summary>
    public static DockPaneManager DockPaneManager
    {
      get { return _dockPaneManager; }
    }

    /// <summary>Always Default here.</summary>
    public static ApplicationTheme ApplicationTheme
    {
      get { return ApplicationTheme.Default; }
    }

    /// <summary>
    /// A command for the button registered under this id (its Execute runs the button's OnClick);
    /// null for an id Config.daml has no button for. When the button's class cannot be created
    /// the error is thrown with showErrors, else null is returned.
    /// </summary>
    public static IPlugInWrapper GetPlugInWrapper(string id, bool showErrors = false)
    {
      try
      {
        Button button = CreateOnce<Button>("button", id);
        return button == null ? null : new PlugInWrapper(id, button);
      }
      catch (Exception)
      {
        if (showErrors)
          throw;
        return null;
      }
    }

    /// <summary>The dock pane registered under this id, created once; null for an unknown id.</summary>
    internal static DockPane FindDockPane(string id)
    {
      return CreateOnce<DockPane>("dockPane", id);
    }

    private static T CreateOnce<T>(string elementName, string id) where T : class
    {
      if (string.IsNullOrEmpty(id))
        return null;
      lock (_lock)
      {
        string key = elementName + "|" + id;
        object known;
        if (_created.TryGetValue(key, out known))
          return known as T;
        DamlConfig config = DamlConfig.Current;
        if (config == null)
          return null;
        XElement element = config.FindById(elementName, id);
        if (element == null)
          return null;
        object created;
        try
        {
          created = config.CreateInstance((string)element.Attribute("className"));
        }
        catch (TargetInvocationException ex)
        {
          throw ex.InnerException ?? ex;
        }
        T instance = created as T;
        if (instance == null)
          throw new InvalidCastException(string.Format("The class of {0} {1} is not a {2}.", elementName, id, typeof(T).Name));
        _created[key] = instance;
        return instance;
      }
    }
  }

  /// <summary>The set of active state ids.</summary>
  public class ApplicationState
  {
    private readonly object _lock = new object();
    private readonly HashSet<string> _active = new HashSet<string>();

    internal ApplicationState()
    {
    }

    /// <summary>True while no state is active.</summary>
    public bool NoState
    {
      get { lock (_lock) return _active.Count == 0; }
    }

    public void Activate(string stateID)
    {
      if (string.IsNullOrEmpty(stateID))
        throw new ArgumentNullException("stateID");
      lock (_lock) _active.Add(stateID);
    }

    public void Deactivate(string stateID)
    {
      if (string.IsNullOrEmpty(stateID))
        throw new ArgumentNullException("stateID");
      lock (_lock) _active.Remove(stateID);
    }

    public bool Contains(string stateID)
    {
      if (stateID == null)
        return false;
      lock (_lock) return _active.Contains(stateID);
    }
  }

  /// <summary>Finds dock panes by their Config.daml id.</summary>
  public class DockPaneManager
  {
    internal DockPaneManager()
    {
    }

    /// <summary>The dock pane registered under this id, created once; null for an unknown id.</summary>
    public DockPane Find(string id)
    {
      return FrameworkApplication.FindDockPane(id);
    }
  }

  /// <summary>A wrapper around a registered control.</summary>
  public interface IPlugInWrapper
  {
    /// <summary>The control's Config.daml id.</summary>
    string ID { get; }
  }

  /// <summary>The wrapper around a button: a command that clicks it.</summary>
  internal class PlugInWrapper : IPlugInWrapper, ICommand
  {
    private readonly Button _button;

    internal PlugInWrapper(string id, Button button)
    {
      ID = id;
      _button = button;
    }

    public string ID { get; private set; }

    public event EventHandler CanExecuteChanged
    {
      add { }
      remove { }
    }

    public bool CanExecute(object parameter)
    {
      return true;
    }

    public void Execute(object parameter)
    {
      _button.Click();
    }
  }
}
