// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The base classes the add-in's module, dock panes, buttons and controls derive from.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace ArcGIS.Desktop.Framework.Contracts
{
  /// <summary>Raises PropertyChanged.</summary>
  public abstract class PropertyChangedBase : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>Tells listeners the property has changed.</summary>
    protected virtual void NotifyPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Sets the field and raises PropertyChanged for the property the expression names; false
    /// (and nothing raised) when the value is equal to the field's.
    /// </summary>
    protected bool SetProperty<T>(ref T field, T value, Expression<Func<T>> property)
    {
      if (EqualityComparer<T>.Default.Equals(field, value))
        return false;
      field = value;
      NotifyPropertyChanged(PropertyName(property));
      return true;
    }

    private static string PropertyName<T>(Expression<Func<T>> property)
    {
      if (property == null)
        throw new ArgumentNullException("property");
      Expression body = property.Body;
      UnaryExpression unary = body as UnaryExpression;
      if (unary != null)
        body = unary.Operand;
      MemberExpression member = body as MemberExpression;
      if (member == null)
        throw new ArgumentException("The expression must name a property, as in () => Name.", "property");
      return member.Member.Name;
    }
  }

  /// <summary>Reads the settings a module saved with the project.</summary>
  public class ModuleSettingsReader
  {
    private readonly Dictionary<string, string> _values;

    internal ModuleSettingsReader(IDictionary<string, string> values)
    {
      _values = new Dictionary<string, string>(values);
    }

    /// <summary>The value saved under the key; null when there is none.</summary>
    public object Get(string key)
    {
      string value;
      return key != null && _values.TryGetValue(key, out value) ? value : null;
    }
  }

  /// <summary>Collects the settings a module saves with the project.</summary>
  public class ModuleSettingsWriter
  {
    private readonly IDictionary<string, string> _values;

    internal ModuleSettingsWriter(IDictionary<string, string> values)
    {
      _values = values;
    }

    /// <summary>Saves the value under the key (a later Add of the key replaces it).</summary>
    public void Add(string key, string value)
    {
      if (key == null)
        throw new ArgumentNullException("key");
      _values[key] = value;
    }
  }

  /// <summary>An add-in's module.</summary>
  public abstract class Module : PropertyChangedBase
  {
    /// <summary>Called once when the module is loaded; false refuses loading.</summary>
    protected virtual bool Initialize()
    {
      return true;
    }

    /// <summary>Called when the module is unloaded.</summary>
    protected virtual void Uninitialize()
    {
    }

    /// <summary>Called when a project with settings for this module is opened.</summary>
    protected virtual Task OnReadSettingsAsync(ModuleSettingsReader settings)
    {
      return Task.FromResult(0);
    }

    /// <summary>Called when the project is saved.</summary>
    protected virtual Task OnWriteSettingsAsync(ModuleSettingsWriter settings)
    {
      return Task.FromResult(0);
    }

    /// <summary>
    /// The host's side: hands the module the settings saved with a project (OnReadSettingsAsync).
    /// </summary>
    public Task ReadSettingsAsync(IDictionary<string, string> settings)
    {
      if (settings == null)
        throw new ArgumentNullException("settings");
      return OnReadSettingsAsync(new ModuleSettingsReader(settings));
    }

    /// <summary>
    /// The host's side: lets the module write its settings into the dictionary when the project
    /// is saved (OnWriteSettingsAsync).
    /// </summary>
    public Task WriteSettingsAsync(IDictionary<string, string> settings)
    {
      if (settings == null)
        throw new ArgumentNullException("settings");
      return OnWriteSettingsAsync(new ModuleSettingsWriter(settings));
    }
  }

  /// <summary>A dock pane's view model.</summary>
  public abstract class DockPane : PropertyChangedBase
  {
    private bool _isActive;

    public bool IsActive
    {
      get { return _isActive; }
      private set { SetProperty(ref _isActive, value, () => IsActive); }
    }

    /// <summary>Shows the pane and makes it the active one.</summary>
    public void Activate(bool focus = false)
    {
      IsActive = true;
    }
  }

  /// <summary>A button.</summary>
  public abstract class Button : PropertyChangedBase
  {
    /// <summary>Called when the button is clicked.</summary>
    protected virtual void OnClick()
    {
    }

    internal void Click()
    {
      OnClick();
    }
  }

  /// <summary>A custom control's view model.</summary>
  public abstract class CustomControl : PropertyChangedBase
  {
  }
}
