namespace Drametix.GeODinXtn.FW
{
  /// <summary>
  /// GxSpatialReference: Coordinate system with its well known ID, WKT and name
  /// </summary>
  public class GxSpatialReference : IGxSpatialReference
  {
    public GxSpatialReference()
    {
      // Defaults mean no known system: Wkid 0, empty WKT and the name "<unknown>", which ToString
      // returns.
      CS = new GoCoordSystem();
      Wkid = 0;
      Wkt = "";
      Name = "<unknown>";
    }

    public int Wkid { get; set; }
    public string Wkt { get; set; }
    public string Name { get; set; }

    public GoCoordSystem CS { get; set; }

    public override string ToString()
    {
      return Name;
    }
  } // GxSpatialReference
} // Drametix.GeODinXtn.FW
