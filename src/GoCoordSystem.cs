/*
 * Holds a coordinate system as a WKID/WKT pair with optional geographic and vertical parts, where
 * a WKID of 0 means unknown. The Update overloads assign Wkid and VcsWkid before they read
 * IsUnknown and HasVcs, so the other fields are cleared to match. XML serialization keeps the data
 * properties and skips the derived flags and Tag.
 */
using System;
using System.Xml.Serialization;

namespace Drametix.GeODinXtn
{
  public class GoCoordSystem : GeODinXtn.DM.IGoCoordSystem
  {
    /// <summary>
    /// 0 marks a missing WKID for Wkid, GcsWkid and VcsWkid.
    /// </summary>
    private const int noWkid = 0;

    public GoCoordSystem()
    {
      #region Unknown
      Update();
      #endregion
    }

    public GoCoordSystem(int wkid)
    {
      #region Unknown
      Update(wkid, null, null);
      #endregion
    }

    public int GcsWkid { get; set; }

    public string GcsWkt { get; set; }

    #region IGoCoordSystem Members

    [XmlAttribute(AttributeName = "Name")]
    public string Name { get; set; }

    [XmlIgnore()]
    public bool HasVcs
    {
      get { return ((VcsWkid != noWkid) ? true : false); }
    }

    [XmlIgnore()]
    public bool IsUnknown
    {
      get { return ((this.Wkid == noWkid) ? true : false); }
    }

    [XmlIgnore()]
    public object Tag { get; set; }

    public int VcsWkid { get; set; }

    public string VcsWkt { get; set; }

    public int Wkid { get; set; }

    public string Wkt { get; set; }
    #endregion

    public void Update()
    {
      #region Update
      Update(noWkid,
              null,
              noWkid,
              null,
              noWkid,
              null,
              null);
      #endregion
    }

    public void Update(int wkid, String wkt, String name = null)
    {
      #region Update
      Update(wkid,
              wkt,
              noWkid,
              null,
              noWkid,
              null,
              name);
      #endregion
    }

    /// <summary>
    /// Leaves GcsWkid and GcsWkt unchanged. Example: Update(0, wkt, 7, vwkt) gives a null Wkt and
    /// Name 'unknown' but keeps VcsWkid 7 and its VcsWkt.
    /// </summary>
    public void Update(int wkid, String wkt,
                        int vcsWkid,
                        string vcsWkt = null,
                        String name = null)
    {
      #region Update
      Tag = null;
      Wkid = wkid;
      Wkt = (IsUnknown) ? null : wkt;
      VcsWkid = vcsWkid;
      VcsWkt = (HasVcs) ? vcsWkt : null;
      Name = (IsUnknown) ? "unknown" : name;
      #endregion
    }

    /// <summary>
    /// When wkid is 0, every other field is cleared and Name becomes 'unknown', so HasVcs is false
    /// too.
    /// </summary>
    public void Update(
      int wkid, String wkt,
      int gcsWkid,
      String gcsWkt,
      int vcsWkid,
      String vcsWkt,
      String name = null)
    {
      #region Update
      Tag = null;
      Wkid = wkid;
      Wkt = (IsUnknown) ? null : wkt;
      GcsWkid = (IsUnknown) ? noWkid : gcsWkid;
      GcsWkt = (IsUnknown) ? null : gcsWkt;
      VcsWkid = (IsUnknown) ? noWkid : vcsWkid;
      VcsWkt = (HasVcs) ? vcsWkt : null;
      Name = (IsUnknown) ? "unknown" : name;
      #endregion
    }
    public override string ToString()
    {
      #region  ToString

      // Example: with Name null, Wkid 1234 and VcsWkid 5678 the result is '1234 /Vcs: 5678'; with
      // Wkid 0 it is 'unknown'.
      String convToString = (IsUnknown) ? "unknown" : Name;

      if (String.IsNullOrEmpty(convToString))
      {
        convToString = (HasVcs)
          ? String.Format("{0} /Vcs: {1}", Wkid, VcsWkid)
          : String.Format("{0}", Wkid);
      }
      return convToString;
      #endregion
    }
    #region Clone
    /// <summary>
    /// The default constructor resets to unknown first, then the initializer copies the values; Tag
    /// is not copied and stays null.
    /// </summary>
    public GoCoordSystem Clone()
    {
      return new GoCoordSystem()
      {
        Wkid = this.Wkid,
        Wkt = this.Wkt,
        GcsWkid = this.GcsWkid,
        GcsWkt = this.GcsWkt,
        VcsWkid = this.VcsWkid,
        VcsWkt = this.VcsWkt,
        Name = this.Name
      };
    }
    #endregion
  }
}
