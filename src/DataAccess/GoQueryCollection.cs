using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Drametix.GeODinXtn.DataAccess
{
  /// <summary>
  /// The queries of one database: live queries from the database and queries stored in the
  /// package, for the database pseudo-project and every project.
  /// </summary>
  public class GoQueryCollection : List<IGoQuery>
  {
    private readonly GoDataBase DbRef;

    public GoQueryCollection(GoDataBase dbRef)
    {
      DbRef = dbRef;
    }

    /// <summary>
    /// Rebuilds the list; a stored query equal to a live one takes the live query's state and
    /// stands in its place.
    /// </summary>
    public void Remake()
    {
      Clear();

      var prjIDs = new List<string> { DbRef.PrjID };
      prjIDs.AddRange(DbRef.PRJList().Select(prj => prj.PrjID));

      foreach (string prjID in prjIDs)
      {
        List<IGoQuery> liveQrys = DbRef.Read_Queries(prjID).ToList();
        foreach (GoQuery pkgQry in DbRef.Read_PkgQueries(prjID).ToList())
        {
          GoQuery liveQry = liveQrys.OfType<GoQuery>().FirstOrDefault(qry => pkgQry.Equals(qry));
          if (liveQry != null)
          {
            pkgQry.Update(liveQry);
            liveQrys.Remove(liveQry);
          }
          Add(pkgQry);
        }
        AddRange(liveQrys);
      }
    }

    /// <summary>
    /// Highest query number + 1.
    /// </summary>
    public uint Next_QNo()
    {
      return Count == 0 ? 1 : this.Max(qry => qry.QNo) + 1;
    }
  }

  /// <summary>
  /// Object data kept in a package blob: the inverse of GXtnDataProvider.Compress.
  /// </summary>
  public static class GxPkgData<T> where T : class
  {
    /// <summary>
    /// The object from a blob column's stream, or null when the data is missing or not a T.
    /// </summary>
    public static T Decompress(object pkgData)
    {
      MemoryStream dataStream = pkgData as MemoryStream;
      if (dataStream == null) { return null; }

      try
      {
        using (MemoryStream mem = GXtnDataProvider.Decompress(dataStream))
        {
          return new XmlSerializer(typeof(T)).Deserialize(mem) as T;
        }
      }
      catch (System.Exception ex)
      {
        log4net.LogManager.GetLogger(typeof(GxPkgData<T>)).Error(string.Format("Decompress {0} failed!", typeof(T).Name), ex);
        return null;
      }
    }
  }
}
