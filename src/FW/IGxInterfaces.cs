namespace Drametix.GeODinXtn.FW
{
  /// <summary>
  /// Application states of the host (ids declared by the add-in).
  /// </summary>
  public interface IGXtnState
  {
    bool NoState();
    void Activate(string stateID);
    bool Contains(string stateID);
    void Deactivate(string stateID);
  }

  /// <summary>
  /// Host objects the core asks for.
  /// </summary>
  public interface IGxADF
  {
    IGxSpatialReference Create_SpatialReference();
  }

  /// <summary>
  /// Map layers of the host.
  /// </summary>
  public interface IGxLayerFactory
  {
    void CreateLayer(string source, string layerName = "");
    void CreatePluginLayer(string connectionPath, string tableName, string layerName = "");
    void RefreshLayers(GoQuery goQry, string datastorePath, string tableName, bool redrawMap = true);
    void RefreshLayers(string datastorePath, string tableName, bool redrawMap = true);
    void RedrawMapView(bool clearCache = false);
    void SelectLayers(string datastorePath, string tableName);
    void ShowContentsDockPane();
  }

  public interface IGxSpatialReference
  {
    int Wkid { get; }
    string Wkt { get; }
    string Name { get; }
    GoCoordSystem CS { get; }
  }

  public interface IGxResult
  {
    int ErrorCode { get; }
    string ErrorMessage { get; }
    bool IsCanceled { get; }
    bool IsFailed { get; }
    object Value { get; }
  }
}
