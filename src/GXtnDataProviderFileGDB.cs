namespace Drametix.GeODinXtn
{
  public abstract class GXtnDataProviderFileGDB : GXtnDataProvider
    , IGXtnDataProvider
  {
    /// <summary>
    /// The GeODinXtn_Package is NOT the provider object,
    /// it is the datastructure or database of the provider!
    /// The provider uses a link/connection to access the
    /// GeODinXtn_Package
    /// </summary>
    public GXtnDataProviderFileGDB()
      : base(null)
    {
    }
  }
}
