// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The add-in names this namespace in a using but calls nothing in it.
namespace ArcGIS.Desktop.Mapping.Events
{
  /// <summary>The event of layers added to a map; nothing of it is called.</summary>
  public class LayersAddedEvent
  {
  }
}
