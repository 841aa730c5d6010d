// Stand-in for ArcGIS Pro (not the real API), written from the add-in's calls.
// Spatial references are made from EPSG codes alone: no projection engine stands behind them.
using System;

namespace ArcGIS.Core.Geometry
{
  /// <summary>Kinds of geometry.</summary>
  public enum GeometryType
  {
    Unknown,
    Point,
    Multipoint,
    Polyline,
    Polygon,
    Envelope
  }

  /// <summary>A coordinate system given by its EPSG codes.</summary>
  public class SpatialReference
  {
    internal SpatialReference(int wkid, int verticalWkid)
    {
      bool geographic = IsGeographic(wkid);
      Wkid = wkid;
      Name = "EPSG:" + wkid;
      Wkt = string.Format("{0}[\"EPSG:{1}\",AUTHORITY[\"EPSG\",{1}]]", geographic ? "GEOGCS" : "PROJCS", wkid);
      GcsWkid = geographic ? wkid : 0;
      GcsWkt = geographic ? Wkt : "";
      VcsWkid = verticalWkid;
      VcsWkt = verticalWkid > 0
        ? string.Format("VERTCS[\"EPSG:{0}\",AUTHORITY[\"EPSG\",{0}]]", verticalWkid)
        : "";
    }

    /// <summary>The horizontal EPSG code.</summary>
    public int Wkid { get; private set; }

    /// <summary>A short WKT-like text naming the horizontal code.</summary>
    public string Wkt { get; private set; }

    /// <summary>"EPSG:{Wkid}".</summary>
    public string Name { get; private set; }

    /// <summary>The geographic code: Wkid for codes 4000..4999, else 0.</summary>
    public int GcsWkid { get; private set; }

    /// <summary>Wkt for geographic codes, else empty.</summary>
    public string GcsWkt { get; private set; }

    /// <summary>The vertical EPSG code, 0 without one.</summary>
    public int VcsWkid { get; private set; }

    /// <summary>A short WKT-like text naming the vertical code, empty without one.</summary>
    public string VcsWkt { get; private set; }

    private static bool IsGeographic(int wkid)
    {
      return wkid >= 4000 && wkid <= 4999;
    }
  }

  /// <summary>Makes spatial references.</summary>
  public static class SpatialReferenceBuilder
  {
    public static SpatialReference CreateSpatialReference(int wkid)
    {
      return CreateSpatialReference(wkid, 0);
    }

    /// <summary>A verticalWkid of 0 means no vertical coordinate system.</summary>
    public static SpatialReference CreateSpatialReference(int wkid, int verticalWkid)
    {
      if (wkid <= 0)
        throw new ArgumentOutOfRangeException("wkid", wkid, "A positive EPSG code is required.");
      if (verticalWkid < 0)
        throw new ArgumentOutOfRangeException("verticalWkid", verticalWkid, "A vertical EPSG code cannot be negative.");
      return new SpatialReference(wkid, verticalWkid);
    }
  }

  /// <summary>A point.</summary>
  public class MapPoint
  {
    internal MapPoint(double x, double y, double z, SpatialReference spatialReference)
    {
      X = x;
      Y = y;
      Z = z;
      SpatialReference = spatialReference;
    }

    public double X { get; private set; }

    public double Y { get; private set; }

    /// <summary>0 when the point has no Z.</summary>
    public double Z { get; private set; }

    public SpatialReference SpatialReference { get; private set; }
  }

  /// <summary>Makes points.</summary>
  public static class MapPointBuilder
  {
    public static MapPoint CreateMapPoint(double x, double y, SpatialReference spatialReference)
    {
      return new MapPoint(x, y, 0, spatialReference);
    }

    public static MapPoint CreateMapPoint(double x, double y, double z, SpatialReference spatialReference)
    {
      return new MapPoint(x, y, z, spatialReference);
    }
  }
}
