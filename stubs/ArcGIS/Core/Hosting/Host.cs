// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The add-in names this namespace in a using but calls nothing in it.
namespace ArcGIS.Core.Hosting
{
  /// <summary>Standalone hosting; nothing of it is called.</summary>
  public static class Host
  {
  }
}
