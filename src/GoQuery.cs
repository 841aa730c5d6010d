/*
 * Models one query node of a project, and its ImgCode decides how it behaves: generated type
 * queries (GxTypALL/LOC/INV), stored queries (GxQryLOC/INV/GLQ) and editable queries (GxQryXTN).
 * Factory methods and Restore build instances. Property getters and setters then mask or derive
 * GID, Desc, Owner, QNo and SQL from the current ImgCode, so the code must be set before those
 * setters run. SQL for type and GLQ queries is built on first read from DbRef.DbSQL and cached.
 * Equality and hashing use the same per-code key, and geometry data comes from an EPSG query run
 * through DbRef.DbCnn.
 */
namespace Drametix.GeODinXtn
{
  using Common;
  using DA;
  using Data;
  using DataAccess;
  using log4net;
  using Properties;
  using System;
  using System.Collections.Generic;
  using System.Data;
  using System.Linq;
  using System.Reflection;
  using System.Xml.Serialization;

  public class GoQuery : GoItem, IGoQuery, IEquatable<GoQuery>
  {
    #region Fields

    /// <summary>
    /// Kept only for stored query codes; the GID setter stores 0 for type and GxQryXTN codes.
    /// </summary>
    int _GID = 0;

    string _Desc;

    /// <summary>
    /// Null until assigned; the Owner getter turns null into "".
    /// </summary>
    string _Owner = null;
    string _SQL = null;
    /// <summary>
    /// Write-once: the QNo setter keeps the first nonzero value it receives.
    /// </summary>
    uint _QNo = 0;
    /// <summary>
    /// Cached UID, built on first read or set once through the UID setter.
    /// </summary>
    string _QryUID = null;

    /// <summary>
    /// Created lazily by DefaultTable; UpdateTables only touches it once it exists.
    /// </summary>
    GoTable _DefaultTable;

    /// <summary>
    /// -1 means not yet resolved; the Wkid getter then runs the EPSG query once and caches the
    /// result.
    /// </summary>
    int _Wkid = -1;
    #endregion

    #region Constructor & Factory methods

    public class Key
    {
      public const string Info_GeometryType = "PKG_OPT";
      public const string Info_EPSG = "PKG_UID";
      public const string Info_FldEPSG = "PKG_NAME";
      public const string Info_DESC = "PKG_DESC";
      public const string Info_TEXT = "PKG_TEXT";
      public const string Info_DATA = "PKG_DATA";

      public const string Info_ID = "PRJ_ID";
    }

    /// <summary>
    /// Uses the GxQry code and an empty name, and leaves DbRef and PrjID unset, so members that
    /// reach DbRef need those assigned first.
    /// </summary>
    private GoQuery()
      : base(enumResxImgCode.GxQry, "", MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      lazyLoadChildren = false;
      GeometryType = "Point";
    }

    public GoQuery(GoDataBase dbRef, string prjID, enumResxImgCode code, string name)
      : base(code, name, MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      DbRef = dbRef;
      PrjID = prjID;
      lazyLoadChildren = false;
      GeometryType = "Point";
    }

    /// <summary>
    /// The base constructor sets ImgCode before this body runs, so the Desc, GID and Owner setters
    /// below already filter by the final code. A null info keeps whatever Info the base class
    /// holds.
    /// </summary>
    public GoQuery(GoDataBase dbRef, string prjID, enumResxImgCode code, string name, string desc, int id, long opt, string owner, int cnt, string info)
      : base(code, name, MethodBase.GetCurrentMethod().DeclaringType.ToString())
    {
      DbRef = dbRef;
      PrjID = prjID;

      Desc = desc;
      GID = id;
      OPT = opt;
      Owner = owner;
      Safe = cnt;
      Info = info ?? Info;

      lazyLoadChildren = false;
      GeometryType = "Point";
    }

    internal static IGoQuery TypALL(GoDataBase dbRef, string prjID)
    {
      // Safe = 1 means a single matching row, so ExceptionText falls through to the base text.
      return new GoQuery(dbRef, prjID, enumResxImgCode.GxTypALL, Resources.GoTypALL_Name, null, 0, 0, "", 1, "LOCTYPES");
    }

    internal static IGoQuery TypLOC(GoDataBase dbRef, string prjID, string genNAME, string genTYPE, long genOPT)
    {
      // genTYPE serves as both Desc and Info; Desc keeps it because the code is GxTypLOC.
      return new GoQuery(dbRef, prjID, enumResxImgCode.GxTypLOC, genNAME, genTYPE, 0, genOPT, "", 1, genTYPE);
    }

    internal static IGoQuery TypINV(GoDataBase dbRef, string prjID, string invNAME, string invTYPE, long invOPT)
    {
      return new GoQuery(dbRef, prjID, enumResxImgCode.GxTypINV, invNAME, invTYPE, 0, invOPT, "", 1, invTYPE);
    }

    internal static IGoQuery QryOBJ(GoDataBase dbRef, string prjID, enumResxImgCode code, string objNAME, int objID, long objOPT, string objOWNER, int cnt)
    {
      // For example, objID 42 gives the info "ID: 42".
      string info = string.Format("ID: {0}", objID.ToString());
      return new GoQuery(dbRef, prjID, code, objNAME, null, objID, objOPT, objOWNER, cnt, info);
    }

    internal static IGoQuery QryGLQ(GoDataBase dbRef, string prjID, int glqID, string opCOMMENT, long objOPT, string objOWNER, string info)
    {
      // With opCOMMENT null and glqID 7, the name becomes "GLQ [7]".
      string objNAME = string.Format("{0} [{1}]", opCOMMENT ?? "GLQ", glqID.ToString());

      return new GoQuery(dbRef, prjID, enumResxImgCode.GxQryGLQ, objNAME, null, glqID, objOPT, objOWNER, 1, info);
    }



    internal static GoQuery QryDEF(object objPrjID, object objDESC, object objNAME, object objOWNER)
    {
      // Builds a placeholder with no DbRef and Safe -9. Because -9 is not -1, 0 or above 1,
      // ExceptionText returns the base text. Any member that needs DbRef fails on this object.
      string prjID = objPrjID != null ? objPrjID.ToString() : "_none_";
      enumResxImgCode pkgDESC = ParsePkgDesc(objDESC);
      string name = objNAME != null ? objNAME.ToString() : "_none_";
      string owner = objOWNER != null ? objOWNER.ToString() : "";
      string info = "";

      return new GoQuery(null, prjID, pkgDESC, name, null, 0, 0, owner, -9, info);
    }


    // +V2.2.1300.7 - Force NEW query to XTN-type ALWAYS
    internal static IGoQuery Create(GoDataBase dbRef, string prjID)
    {
      // dbRef must be non-null because its connection user becomes the owner. The query is added
      // to dbRef.Queries before the next number is requested, and the write-once QNo setter
      // accepts that number. For example, a resource name "Query" and QNo 5 give the name "Query
      // 5". SQL defaults to the all-types select, and its project marker is empty when prjID is
      // the database's own project. Save then persists the query through dbRef.
      GoQuery newQry = null;
      string name = GXtn.ResxText("GoQuery_Create_Name");
      string owner = dbRef.DbCnn.DbUsr;
      string info = GXtn.ResxText("GoQuery_Create_Info", DateTime.Today.ToString("d"), Environment.UserName);

      // HARD-CODED to GXS2 type by default ... regardless of Project/Database version
      enumResxImgCode code = enumResxImgCode.GxQryXTN;

      newQry = new GoQuery(dbRef, prjID, code, name, null, 0, 0, owner, 1, info);

      // V2.2.1301.1 -- ADD NEW GXS2-style query to List<>
      dbRef.Queries.Add(newQry);

      newQry.QNo = dbRef.Queries.Next_QNo();
      newQry.Name = string.Format("{0} {1}", newQry.Name, newQry.QNo);
      string marker = dbRef.PrjID == prjID ? "" : prjID;
      newQry.SQL = dbRef.DbSQL.Select_TypLOC(marker);

      newQry.Save();

      return newQry;
    }

    // V5.15 -- Parse Project PKG_DESC column for new GXS enumResxImgCode
    internal static enumResxImgCode ParsePkgDesc(object value)
    {
      // Parse 'value' to pkgDESC
      enumResxImgCode pkgDESC;
      // The parse ignores case, and a null value parses "", which fails and gives GxQryDEF.
      // Enum.TryParse also accepts numeric text, so the IsGxQuery check decides whether such a
      // value stands or falls back to GxQryDEF.
      if (!Enum.TryParse<enumResxImgCode>(value != null ? value.ToString() : string.Empty, true, out pkgDESC))
        pkgDESC = enumResxImgCode.GxQryDEF;

      // Validate int range for XQryXXX codes
      else if (pkgDESC.IsGxQuery())
      {
        // valid code, keep it
      }

      // Return GxQryDEF if not a valid XQryXXX code
      else
        pkgDESC = enumResxImgCode.GxQryDEF;

      return pkgDESC;
    }

    #endregion

    #region Implement IEquatable<GoQuery> and GetHashCode()

    /// <summary>
    /// Compares two queries by project, image code and the key that belongs to the image code.
    /// </summary>
    /// <param name="other"></param>
    /// <returns></returns>
    public bool Equals(GoQuery other)
    {
      // Uses the same keys as HashText. For GxQryXTN only QNo is compared, and Owner for that code
      // always reads "", so the two stay consistent. Any code outside the switch, such as
      // GxQryDEF, is logged and yields false.
      bool result = true;

      result = result && PrjID == other.PrjID && ImgCode == other.ImgCode;
      if (result)
      {
        switch (ImgCode)
        {
          case enumResxImgCode.GxTypALL:
          case enumResxImgCode.GxTypLOC:
          case enumResxImgCode.GxTypINV:
            result = result && Desc == other.Desc;
            break;
          case enumResxImgCode.GxQryLOC:
          case enumResxImgCode.GxQryINV:
            result = result && Owner == other.Owner && Name == other.Name;
            break;
          case enumResxImgCode.GxQryGLQ:
            result = result && Owner == other.Owner && Name == other.Name;
            break;
          case enumResxImgCode.GxQryXTN:
            result = result && QNo == other.QNo;
            break;
          default:
            Log.Fatal(string.Format("GoQuery.Equals() does not support ImgCode '{0}'!", ImgCode.ToString()));
            result = false;
            break;
        }
      }
      return result;
    }

    /// <summary>
    /// Every class that overrides Equals() should have its own GetHashCode()
    /// </summary>
    /// <returns></returns>
    public override int GetHashCode()
    {
      return this.HashText.GetHashCode();
    }

    public string HashText
    {
      get
      {
        // For example, PrjID "P1", GxQryXTN and QNo 10 give "P1::GxQryXTN::_0000000A", since Owner
        // reads "" for that code.
        string hashKey = string.Format("{0}::{1}::", PrjID, ImgCode.ToString());

        switch (ImgCode)
        {
          case enumResxImgCode.GxTypALL:
          case enumResxImgCode.GxTypLOC:
          case enumResxImgCode.GxTypINV:
            hashKey += Desc;
            break;

          case enumResxImgCode.GxQryLOC:
          case enumResxImgCode.GxQryINV:
            hashKey += string.Format("{0}_{1}", Owner, Name);
            break;

          case enumResxImgCode.GxQryGLQ:
            hashKey += string.Format("{0}_{1}", Owner, Name);
            break;

          case enumResxImgCode.GxQryXTN:
            hashKey += string.Format("{0}_{1}", Owner, QNo.ToString("X8"));
            break;

          default:
            // Logs the unsupported code and appends a Guid string, so the key still has a value.
            Log.Fatal(string.Format("GoQuery.GetHashCode() does not support ImgCode '{0}'!", ImgCode.ToString()));
            hashKey += new Guid().ToString();
            break;
        }

        return hashKey;
      }
    }

    public int HashCode
    {
      get { return this.GetHashCode(); }
    }

    #endregion

    #region GoQuery Properties - implement IGoItem

    [XmlIgnore]
    public int GID
    {
      get
      {
        // Type and GxQryXTN queries always report 0, whatever _GID holds.
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV, enumResxImgCode.GxQryXTN))
          return 0;
        else
          return _GID;
      }

      protected set
      {
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV, enumResxImgCode.GxQryXTN))
        {
          _GID = 0;
        }
        else
        {
          _GID = value;
        }
      }
    }

    public string Desc
    {
      get
      {
        // For stored and editable codes, Desc is QNo as eight hex digits, so QNo 26 gives
        // "0000001A". GxTypALL always gives "LOCTYPES". Unsupported codes are logged and return
        // "xxxxxxxx".
        string idFMT = "X8";
        string idDEF = "xxxxxxxx";
        switch (ImgCode)
        {
          case enumResxImgCode.GxTypALL:
            idDEF = "LOCTYPES";   // GoQuery_Root_Name
            break;
          case enumResxImgCode.GxTypINV:
          case enumResxImgCode.GxTypLOC:
            idDEF = _Desc;
            break;
          case enumResxImgCode.GxQryLOC:
          case enumResxImgCode.GxQryINV:
          case enumResxImgCode.GxQryGLQ:
          case enumResxImgCode.GxQryXTN:
            idDEF = QNo.ToString(idFMT);
            break;
          default:
            Log.Fatal(string.Format("GoQuery.Desc does not support ImgCode '{0}'!", ImgCode.ToString()));
            break;
        }
        return idDEF;
      }

      set
      {
        // Only GxTypINV and GxTypLOC keep a value; every other code stores "" because its getter
        // derives Desc instead.
        if (ImgCode.In(enumResxImgCode.GxTypINV, enumResxImgCode.GxTypLOC))
          _Desc = value != null ? value : "";
        else
          _Desc = "";
      }
    }

    [XmlIgnore]
    public long OPT { get; protected set; }

    public string Owner
    {
      get
      {
        // Type and GxQryXTN queries report no owner, which keeps their equality and hash keys
        // independent of the user.
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV, enumResxImgCode.GxQryXTN))
          return "";
        else
          return _Owner != null ? _Owner : "";
      }

      set
      {
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV, enumResxImgCode.GxQryXTN))
          _Owner = "";
        else
          _Owner = value != null ? value : "";
      }
    }

    /// <summary>
    /// Holds a row count. ExceptionText maps -1 to orphaned, 0 to not available and values above 1
    /// to not unique. 1 and other negatives use the base text.
    /// </summary>
    [XmlIgnore]
    internal int Safe { get; private set; }

    [XmlIgnore]
    public override string ExceptionText
    {
      get
      {
        string result;
        if (Safe == -1)
          result = Resources.GoQuery_Exc_Orphaned;
        else if (Safe == 0)
          result = Resources.GoQuery_Exc_NotAvailable;
        else if (Safe > 1)
          result = Resources.GoQuery_Exc_NotUnique;
        else
          result = base.ExceptionText;

        return result;
      }
      set { base.ExceptionText = value; }
    }

    [XmlIgnore]
    public override bool HasException
    {
      // Derived from ExceptionText, so Safe drives it; the setter's base flag does not affect this
      // getter.
      get { return !String.IsNullOrEmpty(ExceptionText); }
      set { base.HasException = value; }
    }
    #endregion

    #region GoQuery Properties - Query specific

    /// <summary>
    /// If TABType = 3 found;  SQL Table name will be "LOC_XYZREG"
    /// </summary>
    private string SqlTableName
    {
      // GxTypLOC reads DbRef.GT_LOCTABTY rows whose GEN_DESC matches Desc and whose TAB_TYPE is 1.
      // It prefers a row with TAB_OPT 1, then the first matching row, then "". GxTypINV uses
      // characters 4 to 6 of Desc, so Desc needs at least seven characters; "ABC_DEF" gives
      // "LOC_DEFREG".
      get
      {
        string result;

        // 'Desc', 'Owner' and 'Safe' properties holds variables for 'genDESC', 'opOWNER' and 'rowCNT'
        switch (ImgCode)
        {
          case enumResxImgCode.GxTypALL:
            result = string.Empty;
            break;

          // LOCTYPES:KKkode -> LOC_KKkodeREG : TABType=0 -> LOC_KKkode : TABType=1
          case enumResxImgCode.GxTypLOC:
            // Lookup tables of TAB_TYPE 1
            var rows = from row in DbRef.GT_LOCTABTY.AsEnumerable()
                       where row.Field<string>("GEN_DESC") == Desc && row.Field<int>("TAB_TYPE") == 1
                       select new { TAB_NAME = string.Format("LOC_{0}", row.Field<string>("TAB_DESC")), TAB_OPT = row.Field<int>("TAB_OPT") };

            // Locate first default table (OPT=1)
            var query = rows.Where(row => row.TAB_OPT == 1)
                             .Select(row => row.TAB_NAME);

            // Set default table if available
            result = query.FirstOrDefault<string>();
            if (String.IsNullOrEmpty(result))
            {
              query = rows.Select(row => row.TAB_NAME);
              result = query.FirstOrDefault<string>();
            }

            result = result ?? string.Empty;
            break;

          // LOCTYPES:KKkode -> LOC_KKkodeREG : 3-char TABType
          case enumResxImgCode.GxTypINV:
            result = string.Format("LOC_{0}REG", Desc.Substring(4, 3));
            break;

          default:
            result = string.Empty;
            break;
        }

        return result;
      }
    }

    public string SQL
    {
      get
      {
        // A null or empty cache is rebuilt on each read. Stored and editable codes add nothing
        // here, so they return _SQL as it is, possibly null. For GxTypINV, the first three
        // characters of Desc are passed, so "ABC_DEF" passes "ABC".
        if (String.IsNullOrEmpty(_SQL))
        {
          string marker = DbRef.PrjID == PrjID ? "" : PrjID;

          switch (ImgCode)
          {
            case enumResxImgCode.GxQryLOC:
            case enumResxImgCode.GxQryINV:
            case enumResxImgCode.GxQryXTN:
              break;
            case enumResxImgCode.GxTypALL:
              _SQL = DbRef.DbSQL.Select_TypLOC(marker);
              break;
            case enumResxImgCode.GxTypLOC:
              _SQL = DbRef.DbSQL.Select_TypLOC(marker, Desc, SqlTableName);
              break;
            case enumResxImgCode.GxTypINV:
              _SQL = DbRef.DbSQL.Select_TypINV(marker, Desc.Substring(0, 3), SqlTableName);
              break;
            case enumResxImgCode.GxQryGLQ:
              _SQL = DbRef.DbSQL.Select_QryGLQ(marker, GID);
              break;
            default:
              Log.Fatal(string.Format("GoQuery.SQL does not support ImgCode '{0}'!", ImgCode.ToString()));
              break;
          }
        }
        return _SQL;
      }

      set
      {
        // For GxQryXTN, a changed value is stored and the change hook runs. The switch below
        // stores the value again for GxQry and GxQryXTN, while the fixed codes ignore the
        // assignment, so their SQL stays generated.
        if (ImgCode == enumResxImgCode.GxQryXTN && _SQL != value)
        {
          _SQL = value;
          OnSqlChanged();
        }

        switch (ImgCode)
        {
          // explicit query SQL
          case enumResxImgCode.GxQry:
          case enumResxImgCode.GxQryXTN:
            _SQL = value;
            break;
          // fixed queries
          case enumResxImgCode.GxTypALL:
          case enumResxImgCode.GxTypLOC:
          case enumResxImgCode.GxTypINV:
          case enumResxImgCode.GxQryLOC:
          case enumResxImgCode.GxQryINV:
          case enumResxImgCode.GxQryGLQ:
            break;
          default:
            Log.Fatal(string.Format("GoQuery.SQL does not support ImgCode '{0}'!", ImgCode.ToString()));
            break;
        }
      }
    }

    private void OnSqlChanged()
    {
    }

    public uint QNo
    {
      get
      {
        // Type queries always number 0. Other codes keep the first nonzero value: setting 5 and
        // then 9 leaves QNo at 5.
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV))
          return 0;

        return _QNo;
      }

      set
      {
        if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV))
          _QNo = 0;
        else
          _QNo = _QNo > 0 ? _QNo : value;
      }
    }

    public string UID
    {
      get
      {
        // Built on first read from PkgID, PrjID, ImgCode and Desc, and then frozen. A null
        // assigned before that read leaves the UID to be built lazily.
        return _QryUID ?? (_QryUID = string.Format("{0}_{1}_{2}_{3}", PkgID, PrjID, ImgCode.ToString(), Desc));
      }

      set
      {
        _QryUID = _QryUID ?? value;
      }
    }
    #endregion

    #region Query SQL Geometry properties

    public string GeometryType { get; set; }

    public int Wkid
    {
      get
      {
        // The first read runs DefaultWkid, which queries the database; later reads use the cached
        // value unless it is -1.
        _Wkid = _Wkid != -1 ? _Wkid : DefaultWkid;
        return _Wkid;
      }
      set { _Wkid = value; }
    }

    internal GoTable DefaultTable
    {
      // The first access creates the table with the current UID as its name, which also fixes the
      // UID at that point.
      get { return _DefaultTable = _DefaultTable ?? new GoTable(this, enumResxImgCode.GxTbl, UID); ; }
    }
    #endregion

    #region Query Properties

    public bool CanCopy { get { return IsQrySQL; } }
    /// <summary>
    /// Editable queries can always be removed; other codes only when Safe is 0, meaning no matching
    /// row.
    /// </summary>
    public bool CanRemove { get { return (ImgCode == enumResxImgCode.GxQryXTN) || (Safe == 0); } }
    public bool CanEdit { get { return true; } }

    /// <summary>
    /// Direct query aka "Table" query or 'SQL' stored query
    /// </summary>
    public bool IsQrySQL { get { return !ImgCode.In(enumResxImgCode.GxQryLOC, enumResxImgCode.GxQryINV); } }
    private bool IsRemoveable { get { return CanRemove && (false); } }

    #endregion

    #region Record Methods

    // public methods
    public void Update(IGoQuery withQuery)
    {
      // The cast requires a GoQuery. Name is copied only for type queries, while OPT and Safe are
      // always copied.
      if (ImgCode.In(enumResxImgCode.GxTypALL, enumResxImgCode.GxTypLOC, enumResxImgCode.GxTypINV))
      {
        Name = ((GoQuery)withQuery).Name;
      }

      OPT = ((GoQuery)withQuery).OPT;
      Safe = ((GoQuery)withQuery).Safe;
    }

    public void RemoveOrOrphaned()
    {
      // A query that cannot be removed is marked Safe 0, which shows the not-available text and
      // makes CanRemove true for the next call.
      if (CanRemove)
        Remove();
      else
        Safe = 0;
    }

    public void Remove()
    {
      // Detaches the tree node after DbRef removes the query.
      DbRef.Remove(this);
      Node = null;
    }

    public void Save()
    {
      DbRef.Save(this);
    }
    #endregion

    #region 'Static' Methods - Create GxQuery items

    // 'Invalid' temp objects used for processing only
    // -- i.e. should NEVER be added to Projects[x].Queries
    public static GoQuery Restore(object objPrjID, object objUID, object objDESC, object objNAME, object objOPT, object objOWNER, object objNOTES, object objDATA)
    {
      // Decompresses objDATA when it is present; otherwise the QryDEF placeholder is used. For
      // decompressed queries, SQL is kept only for GxQryXTN, and ImgCode is set before Owner so
      // the Owner setter filters by the new code. GxQryXTN always ends with Safe 1; other codes
      // keep their decompressed Safe, or -9 for the placeholder.
      GoQuery qry = null;
      enumResxImgCode pkgDESC = ParsePkgDesc(objDESC);

      if (objDATA != null)
      {
        qry = GxPkgData<GoQuery>.Decompress(objDATA);
      }

      if (qry == null)
      {
        qry = QryDEF(objPrjID, objDESC, objNAME, objOWNER);
      }
      else
      {
        qry.SQL = pkgDESC == enumResxImgCode.GxQryXTN ? qry.SQL : null;
        qry.ImgCode = pkgDESC;
        qry.Name = objNAME != null ? objNAME.ToString() : null;
        qry.Owner = objOWNER != null ? objOWNER.ToString() : null;
      }

      qry.UID = objUID != null ? objUID.ToString() : null;
      qry.Safe = pkgDESC != enumResxImgCode.GxQryXTN ? qry.Safe : 1;

      return qry;
    }
    #endregion

    #region Instance Methods

    // Clone GoQuery (GxXXYYZZNNNNNN) queries
    public IGoQuery Clone()
    {
      GoQuery qry = null;

      // Returns null unless IsQrySQL holds. The copy is a new GxQryXTN query numbered by
      // DbRef.Queries, and it takes this query's SQL. Reading that SQL may build it on the spot
      // for type and GLQ codes.
      if (CanCopy)
      {
        string name = GXtn.ResxText("GoQuery_Clone_Name");
        string owner = DbRef.DbCnn.DbUsr;
        string info = GXtn.ResxText("GoQuery_Clone_Info", DateTime.Today.ToString("d"), Environment.UserName, Name);

        // HARD-CODED to GXS2 type by default ...
        // regardless of Project/Database version
        enumResxImgCode code = enumResxImgCode.GxQryXTN;

        qry = new GoQuery(DbRef, PrjID, code, name, null, 0, 0, owner, 1, info);

        // V2.2.1301.1 - ADD NEW GXS2-style query to List<>
        DbRef.Queries.Add(qry);

        qry.QNo = DbRef.Queries.Next_QNo();
        qry.Name = string.Format("{0} {1}", qry.Name, qry.QNo);
        qry.SQL = SQL;

        qry.Save();
      }
      return qry;
    }

    public void UpdateTables()
    {
      // Checks the field rather than the property so that no default table is created just to
      // update it.
      List<GoTable> childTables = new List<GoTable>();
      if (_DefaultTable != null)
        childTables.Add(DefaultTable);

      foreach (var tbl in childTables)
        tbl.Update();
    }

    #region IGxDataPlugIn Members

    public string ConnectionPath { get { return GXtn.Data.DSConnectionPath(DbRef); } }

    public IGxPluginTableInfo TableInfo()
    {
      return DefaultTable.TableInfo();
    }

    #endregion

    #region Methods called by TableInfo() broker

    /// <summary>
    /// Get empty record set of table.<br />
    /// NOTE: It's the callers responsibility to dispose the 'table' instance after usage<br />
    /// Caller ... GxPluginTableInfo.GetTableInfo()
    /// </summary>
    /// <param name="table"></param>
    public void FillTable(DataTable table)
    {
      DefaultTable.FillTable(table);
    }

    public IList<int> Wkids()
    {
      List<int> wkidList;
      if (IsQrySQL)
      {
        // Query distinct EPSG code(s) from query-SQL
        string colName = "EPSG";
        // Wraps the query SQL as a subquery grouped by SQL_EPSG, so the SQL must expose that
        // column as an int. A null EPSG maps to 0. Queries that are not SQL queries get the single
        // entry 0.
        string epsg_SQL = string.Format("select SQL_EPSG as {0}, Count(SQL_EPSG) as {1}_CNT from ({2}) {1}_QRY group by SQL_EPSG;", colName, colName, SQL);
        DataTable tbl = new DataTable();
        DbRef.DbCnn.FillTable(epsg_SQL, -1, tbl);
        wkidList = (from DataRow row in tbl.AsEnumerable()
                    select row.IsNull(colName) ? 0 : (int)row[colName]).ToList();
      }
      else
      {
        wkidList = new List<int>() { 0 };
      }
      return wkidList;
    }

    public int DefaultWkid
    {
      get
      {
        // Takes the first grouped row; with no ORDER BY, the database decides which EPSG comes
        // first. An empty result gives 0.
        var wkidList = Wkids();
        if (wkidList.Count > 0)
          return wkidList[0];
        else
          return 0;
      }
    }

    /// <summary>
    /// Re-runs the EPSG query and overwrites any cached Wkid.
    /// </summary>
    private void InitForTable()
    {
      GeometryType = "Point";

      Wkid = DefaultWkid;
    }
    #endregion
    #endregion

  }
}
