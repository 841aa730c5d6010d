// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// The add-in names this namespace in a using but calls nothing in it.
namespace ArcGIS.Core.CIM
{
  /// <summary>Base of the cartographic information model; nothing of it is called.</summary>
  public abstract class CIMObject
  {
  }
}
