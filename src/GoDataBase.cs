/*
 * Keeps one configured GeODin database connection together with its settings, the lookup tables
 * loaded from it and the query objects built on them. A GoDataBase comes from a GoDBConfig through
 * Apply, or from compressed package data through Restore. Open creates and opens a GxDbConnection,
 * loads every GT_ table and the package queries, then rebuilds Queries. Close and Remove drop
 * those tables again. The table adapter methods at the end look up entries of Queries by UID. Most
 * public operations hold goDataBaseLock so that opening, reloading, closing and table access don't
 * run at the same time.
 */
using Drametix.GeODinXtn.Common;
using Drametix.GeODinXtn.DA;
using Drametix.GeODinXtn.FW;
using Drametix.GeODinXtn.DataAccess;
using Drametix.GeODinXtn.Properties;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Drametix.GeODinXtn {
    #region GoDataBase
    public class GoDataBase : GoDBConfig, ISerializable {
        #region Definition of GoDataBase
        const string nonDbUID = "dbxxxx";
        public const string DbPrjID = "DBDEF";
        /// <summary>
        /// Hides the base Desc constant with new, so code reading Desc through a GoDataBase
        /// reference gets this value, while code reading it through a GoDBConfig reference still
        /// gets the base value.
        /// </summary>
        public new const string Desc = "GxDBConf";

        /// <summary>
        /// Built once in the constructor with this instance as owner; _Reload, InitializeTables and
        /// Remove(GoQuery) change its content.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public readonly GoQueryCollection Queries;
        #region Class GoQryDefs
        /// <summary>
        /// Query list that stamps every query added through its own Add with the owning database.
        /// The Add hides List.Add rather than overriding it, so AddRange, Insert or an Add call
        /// through a List&lt;GoQuery&gt; reference leave DbRef unset.
        /// </summary>
        public class GoQryDefs : List<GoQuery> {
            public GoQryDefs(GoDataBase goDB) { DbRef = goDB; }
            private GoDataBase DbRef { get; }
            public new void Add(GoQuery goQry) {
                goQry.DbRef = DbRef;
                base.Add(goQry);
            }
        }
        #endregion
        #region Class GoQryTbls
        /// <summary>
        /// Same pattern as GoQryDefs for GoItem entries: only calls through this type's Add set
        /// DbRef on the item.
        /// </summary>
        public class GoQryTbls : List<GoItem> {
            public GoQryTbls(GoDataBase goDB) { DbRef = goDB; }
            private GoDataBase DbRef { get; }
            public new void Add(GoItem goRep) {
                goRep.DbRef = DbRef;
                base.Add(goRep);
            }
        }
        #endregion
        /// <summary>
        /// Backing field for DbCnn; the setter removes the previous connection before replacing it.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        GxDbConnection _DbCnn;
        /// <summary>
        /// Text returned by ExceptionText only when none of the hidden, package or
        /// unsupported-provider cases applies.
        /// </summary>
        string _ExceptionText;
        #endregion
        #region Constructor for GoDataBase
        /// <summary>
        ///   Constructor for GoDataBase-Object derived from an empty GoDBConfig-Object
        /// </summary>
        public GoDataBase()
            : this(enumDBSrc.GxPkgDataBase, "") {
        }

        /// <summary>
        /// Guards Open, Reload, Close, Remove, Save(), InitializeTables and the table lookups.
        /// Read_Queries, Reload_Queries and the query Save and Remove overloads do not take it.
        /// </summary>
        readonly object goDataBaseLock = new object();

        /// <summary>
        /// Shared by every public constructor. It creates the two package lists and Queries with
        /// this instance as owner, so later Adds can stamp DbRef. DbUID starts empty, and Save
        /// assigns the real value.
        /// </summary>
        GoDataBase(enumDBSrc source, string name)
            : base(source, name, MethodBase.GetCurrentMethod().DeclaringType.ToString()) {
            PL_QRYDEFS = new GoQryDefs(this);
            PL_QRYTBLS = new GoQryTbls(this);
            Queries = new GoQueryCollection(this);
            DbUID = "";
            CoordSystem = new GoCoordSystem();
        }
        /// <summary>
        ///   Constructor for GoDataBase-Object derived from an GoDBConfig-Object
        /// </summary>
        /// <param name="dbConf">GoDBConfig-Object representing the initializabion data</param>
        public GoDataBase(GoDBConfig dbConf)
            : this(dbConf.Source, dbConf.Name) {
            // Apply runs after the chained constructor, so Name and Source are already set when it
            // builds RegSettings and the connection.
            Apply(dbConf);
        }
        /// <summary>
        /// Starts from an empty package database, then fills in the fields from the serialized
        /// data. GetObjectData writes only the Name.
        /// </summary>
        GoDataBase(SerializationInfo info, StreamingContext context)
            : this(enumDBSrc.GxPkgDataBase, "") {
            SetObjectData(info, context);
        }
        /// <summary>
        ///   Returns a GoDataBase-Object from the serialized database uid, configuration name, configuration text and configuration data.
        /// </summary>
        /// <param name="pkgUID">PackageUID of the configured database</param>
        /// <param name="pkgName">Name of the database connection configuration</param>
        /// <param name="pkgText">Information text of the database connection configuration</param>
        /// <param name="pkgData">Compressed serialized data of the the database connection configuration</param>
        /// <returns>GoDataBase object</returns>
        public static GoDataBase Restore(object pkgUID, object pkgName, object pkgText, object pkgData) {
            // Restore never returns null: without data, or if decompression yields nothing, an
            // empty package database is used instead.
            GoDataBase goDB = null;

            if (pkgData != null) {
                goDB = GxPkgData<GoDataBase>.Decompress(pkgData);
            }
            goDB = goDB == null ? new GoDataBase(enumDBSrc.GxPkgDataBase, "") : goDB;
            // These values are always overwritten from the arguments, whatever the decompressed
            // data held. Because GOMGroup is the package group, ExceptionText and HasException
            // report the package case until Apply sets another group.
            goDB.IsPresent = true;
            goDB.GOMGroup = GAppConfig.Instance.XtnDBGroupPackage;
            goDB.DbUID = pkgUID == null ? "" : pkgUID.ToString();
            goDB.Name = pkgName == null ? "" : pkgName.ToString();
            // A missing info text falls back to the name that was just set, e.g. pkgText null and
            // pkgName "Main" give Info "Main".
            goDB.Info = pkgText == null ? goDB.Name : pkgText.ToString();
            goDB.NodeOrder = goDB.FormatNodeOrder(enumResxImgCode.GoDBCnn, goDB.Name);
            return goDB;
        }
        #endregion
        #region Properties of GoDataBase
        /// <summary>
        ///   Returns or sets The info text of this database
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override string Info {
            // While a connection is open and has a user, the user is put in front, e.g. DbUsr "U"
            // and base info "Main" give "U@Main". When the database is closed, the base text comes
            // back unchanged.
            get {
                string info = base.Info;
                if (IsOpened && !string.IsNullOrEmpty(DbCnn.DbUsr)) {
                    info = string.Format("{0}@{1}", DbCnn.DbUsr
                                                  , info);
                }

                return info;
            }
            set {
                base.Info = value;
            }
        }
        /// <summary>
        ///   Returns this GoDataBase object (as a reference to the owner of a sub-object)
        /// </summary>
        public override GoDataBase DbRef {
            get {
                return this;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public IGxSpatialReference DbSR { get; set; }
        public GoCoordSystem CoordSystem { get; set; }

        [System.Xml.Serialization.XmlIgnore]
        public string DbUID { get; private set; }
        /// <summary>
        ///   Returns the special 'database' project ID: "DBDEF".<br/>
        ///   This allows to activate properties and such as specific to the database.
        /// </summary>
        public override string PrjID {
            get {
                return DbPrjID;
            }
        }
        /// <summary>
        /// Null when no connection object exists; otherwise the root reported by the connection,
        /// whether or not it is open.
        /// </summary>
        public string DbRoot {
            get {
                if (DbCnn != null) {
                    return DbCnn.DbRoot;
                }
                return null;
            }
        }
        public string ConfigTblPrefix() {
            return GAppConfig.ExtractConfigStrParameter(Config, "OneTableSetPrefix", "GEODIN");
        }
        /// <summary>
        /// Takes the first entry of the comma-separated Owner parameter, e.g. "A, B" gives "A". An
        /// empty or missing parameter is returned as it is.
        /// </summary>
        public string ConfigTblOwner() {
            string owners = GAppConfig.ExtractConfigStrParameter(Config, "Owner", null);
            string tblOwner = owners;
            if (!string.IsNullOrEmpty(owners)) {
                tblOwner = owners.Split(',')[0].Trim();
            }
            return tblOwner;
        }
        /// <summary>
        /// With a single owner the table owner is used again. With two or more, the second entry is
        /// used, e.g. "A, B, C" gives "B" and "A" gives "A". A missing parameter returns null.
        /// </summary>
        public string ConfigIdxOwner() {
            string owners = GAppConfig.ExtractConfigStrParameter(Config, "Owner", null);
            string idxOwner = owners;
            if (!string.IsNullOrEmpty(owners)) {
                if (owners.Split(',').Length == 1) {
                    idxOwner = owners.Split(',')[0].Trim();
                }
                else {
                    idxOwner = owners.Split(',')[1].Trim();
                }
            }
            return idxOwner;
        }
        /// <summary>
        /// Without an ObjOwner parameter, the connection user is used, or "" when there is no
        /// connection.
        /// </summary>
        public string ConfigObjOwner() {
            string objOwner = GAppConfig.ExtractConfigStrParameter(Config, "ObjOwner", null);
            if (string.IsNullOrEmpty(objOwner)) {
                objOwner = DbCnn == null ? "" : DbCnn.DbUsr;
            }
            else if (objOwner.ToUpper() == "WorkStationLogin".ToUpper()) {
                // The keyword is matched without regard to case; it maps to the Windows login of
                // the current process.
                objOwner = Environment.UserName;
            }
            else {
                // Any other value is logged as unexpected but still returned as the owner.
                Log.Warn(string.Format("Unexpected GeODin Parameter: ObjOwner = {0}"
                                     , objOwner));
            }
            return objOwner;
        }
        /// <summary>
        /// Defaults to 0. Only the value 0 lets _Reload load the project list.
        /// </summary>
        public int ConfigUniqueLocationID() {
            return GAppConfig.ExtractConfigIntParameter(Config, "UniqueLocationID", 0);
        }
        public string ConfigProjectListDataSource() {
            return GAppConfig.ExtractConfigStrParameter(Config, "ProjectListDataSource", "LOCPRMGR");
        }
        [System.Xml.Serialization.XmlIgnore]
        public RegSettings RegVal { get; private set; }
        #region Class RegSettings
        /// <summary>
        /// Registry-backed project list settings for one database name, read once in the
        /// constructor. Apply and _Reload replace the instance so that the settings stay current.
        /// </summary>
        public class RegSettings {
            public readonly string RegSZ;

            /// <summary>
            /// The key path depends on the database name, so a rename takes effect only after
            /// RegVal is rebuilt.
            /// </summary>
            public RegSettings(string dbName) {
                RegSZ = GRegistry.Key.Database(dbName);
                Request_RegSZ();
            }

            public string PrjListVisual { get; private set; }
            public string PrjListOrder { get; private set; }

            void Request_RegSZ() {
                PrjListVisual = Request_PrjListVisual();
                PrjListOrder = Request_PrjListOrder();
            }
            /// <summary>
            /// Returns a string.Format pattern for a project list entry.
            /// </summary>
            string Request_PrjListVisual() {
                string listVisual = GRegistry.GetStrValue(RegSZ, "VisualDefinition", "");
                if (string.IsNullOrEmpty(listVisual)) {
                    //used by PROJECT List
                    listVisual = GRegistry.GetStrValue(RegSZ, "ProjectListVisual", "1");
                    // The stored value is wrapped as a placeholder index, e.g. the default "1"
                    // gives "{1}".
                    listVisual = "{" + listVisual + "}";
                }
                else {
                    // Each keyword is replaced by a fixed placeholder index, e.g. "Kennung - Name"
                    // becomes "{0} - {1}". Replace is case-sensitive, so other spellings stay
                    // literal text.
                    listVisual = listVisual.Replace("Kennung", "{0}");
                    listVisual = listVisual.Replace("Name", "{1}");
                    listVisual = listVisual.Replace("Alias", "{2}");
                    listVisual = listVisual.Replace("Autor", "{5}");
                    listVisual = listVisual.Replace("Datum", "{6}");
                }
                return listVisual;
            }
            string Request_PrjListOrder() {
                string listOrder = GRegistry.GetStrValue(RegSZ, "ProjectListOrder", "1");
                // Wrapped in the same way as the visual pattern, e.g. the default "1" gives "{1}".
                listOrder = "{" + listOrder + "}";
                return listOrder;
            }
        }
        #endregion

        /// <summary>
        /// Returns an empty list when no project list was loaded. Otherwise the query is deferred,
        /// so it reads GT_LOCPRMGR when enumerated, not when PRJList is called.
        /// </summary>
        public IEnumerable<GoGrpPRJ> PRJList() {
            IEnumerable<GoGrpPRJ> prjs;
            if (GT_LOCPRMGR == null) {
                prjs = new List<GoGrpPRJ>();
            }
            else {
                prjs = from row in GT_LOCPRMGR.AsEnumerable()
                       select new GoGrpPRJ(this, row.Field<string>("PRJ_ID")
                                               , row.Field<string>("PRJ_NAME"));
            }
            return prjs;
        }
        public string Find_PrjName(string prjID) {
            string prjName;
            // An empty ID gives the placeholder "???".
            if (string.IsNullOrEmpty(prjID)) {
                prjName = "???";
            }
            else if (prjID == DbRef.PrjID) {
                // The database's own pseudo-project ("DBDEF") gets a fixed name without a table
                // lookup.
                prjName = "<Datenbank>";
            }
            else {
                // A missing project table counts as no rows. An unknown ID, or a row with an empty
                // name, gives the placeholder text below.
                var prjQuery = from row in GT_LOCPRMGR?.AsEnumerable() ?? Enumerable.Empty<DataRow>()
                               where row.Field<string>("PRJ_ID") == prjID
                               select row.Field<string>("PRJ_NAME");
                prjName = prjQuery.FirstOrDefault();
                prjName = string.IsNullOrEmpty(prjName) ? "<unbekannt>" : prjName;
            }
            return prjName;
        }
        /// <summary>
        ///   Returns an Enumerable GoQueries corresponding to the package database queries without active database reference.
        /// </summary>
        /// <param name="prjID"></param>
        /// <returns></returns>
        internal IEnumerable<IGoQuery> Read_PkgQueries(string prjID = DbPrjID) {
            // Deferred filter over the package definitions. It needs no open connection and only
            // keeps entries whose image code counts as a query.
            var sqls = from qry in PL_QRYDEFS
                       where qry.PrjID == prjID && qry.ImgCode.IsGxQuery()
                       select qry;
            return sqls;
        }
        internal IEnumerable<IGoQuery> Read_Queries(string prjID = DbPrjID) {
            // The default parameter covers only an omitted argument; this line also turns null or
            // "" into the database project ID.
            prjID = string.IsNullOrEmpty(prjID) ? DbRef.PrjID : prjID;
            bool doClose = false;
            try {
                // The connection is opened only if it was closed, and doClose makes sure only a
                // connection opened here is closed again in finally.
                if (!DbCnn.IsOpened) {
                    DbCnn.Open();
                    doClose = true;
                }
                IEnumerable<IGoQuery> locTyps = List_TypLOC(prjID);
                IEnumerable<IGoQuery> locQrys = List_QryOBJ(prjID, enumResxImgCode.GxQryLOC);
                IEnumerable<IGoQuery> locGlqs = List_QryGLQ(prjID);
                IEnumerable<IGoQuery> invTyps = List_TypINV(prjID);
                IEnumerable<IGoQuery> invQrys = List_QryOBJ(prjID, enumResxImgCode.GxQryINV);

                // All five parts are materialized lists, so the deferred Union can still be
                // enumerated after finally closes the connection. Union drops duplicates according
                // to the IGoQuery equality. Extension queries from List_QryXTN are not part of the
                // result.
                var qrys = locTyps.Union(locQrys).Union(locGlqs).Union(invTyps).Union(invQrys);

                return qrys;
            }
            catch (Exception exc) {
                Log.Fatal(string.Format("Catch {0} @List_Queries(){1}{2}"
                                      , exc.GetType(), GxEnv.LogMsgNewLine, exc.Message), exc);
                // Any failure is logged and turns into an empty result, so the caller can't tell
                // an error from a project without queries.
                return new List<IGoQuery>();
            }
            finally {
                if (doClose) {
                    DbCnn.Close(true);
                }
            }
        }
        /// <summary>
        /// The database pseudo-project has no location types. For a real project, only the types
        /// that exist for that project in the database are kept, matched by GEN_DESC.
        /// </summary>
        IEnumerable<IGoQuery> List_TypLOC(string prjID = DbPrjID) {
            List<IGoQuery> goQrys;
            if (PrjID == prjID) {
                goQrys = new List<IGoQuery>();
            }
            else {
                IList<string> existingTypes = DbCnn.Load_ExistingLOCTYPES(prjID);
                goQrys = (from row in GT_LOCTYPES.AsEnumerable()
                          join obj in existingTypes on row.Field<string>("GEN_DESC") equals obj
                          select GoQuery.TypLOC(this, prjID
                                              , row.Field<string>("GEN_NAME")
                                              , row.Field<string>("GEN_DESC")
                                              , row.Field<int>("GEN_OPT")))
                             .ToList();
                // An "all types" entry comes first, but only when at least one type matched.
                if (goQrys.Count > 0) {
                    goQrys.Insert(0, GoQuery.TypALL(this, prjID));
                }
            }
            return goQrys;
        }
        IEnumerable<IGoQuery> List_TypINV(string prjID = DbPrjID) {
            List<IGoQuery> goQrys;
            if (PrjID == prjID) {
                goQrys = new List<IGoQuery>();
            }
            else {
                IList<string> existingTypes = DbCnn.Load_ExistingINVTYPES(prjID);
                // Matches on the first three characters of each existing type name, e.g. an
                // existing "ABC1" joins the INV_TYPE "ABC", and the full name "ABC1" is passed on.
                // A name shorter than three characters makes Substring throw, and Read_Queries
                // catches that.
                goQrys = (from row in GT_INVTYPES.AsEnumerable()
                          join obj in existingTypes on row.Field<string>("INV_TYPE") equals obj.Substring(0, 3)
                          select GoQuery.TypINV(this, prjID
                                              , row.Field<string>("INV_NAME")
                                              , obj
                                              , row.Field<int>("INV_OPT")))
                             .ToList();
            }
            return goQrys;
        }
        /// <summary>
        /// Builds the stored location or measurement queries of a project from GT_PRJDEFS. Any
        /// other code throws ArgumentException, which Read_Queries catches.
        /// </summary>
        IEnumerable<IGoQuery> List_QryOBJ(string prjID, enumResxImgCode code) {
            string descQUERY;
            string descGROUP;
            switch (code) {
            case enumResxImgCode.GxQryLOC:
                descQUERY = "LOCQUERY";
                descGROUP = "LOCGROUP";
                break;
            case enumResxImgCode.GxQryINV:
                descQUERY = "MESQUERY";
                descGROUP = "MESGROUP";
                break;
            default:
                throw new ArgumentException(string.Format("Code paramter value \"{0}\" is not supported!", code.ToString()), "code");
            }

            // The query rows of the project, ordered by OBJ_ID, with ID, option and owner.
            var allObjs = from row in GT_PRJDEFS.AsEnumerable()
                          where row.Field<string>("PRJ_ID") == prjID
                                && row.Field<string>("OBJ_DESC") == descQUERY
                          orderby row.Field<int>("OBJ_ID")
                          select new {ID = row.Field<int>("OBJ_ID"), NAME = row.Field<string>("OBJ_NAME"), OPT = row.Field<int>("OBJ_OPT"), OWNER = row.Field<string>("OBJ_OWNER") };
            // Counts the query rows and the group rows for each name, e.g. one LOCQUERY row "X"
            // plus two LOCGROUP rows "X" give GRP_COUNT 3.
            var allCounts = from row in GT_PRJDEFS.AsEnumerable()
                            where row.Field<string>("PRJ_ID") == prjID
                                  && (row.Field<string>("OBJ_DESC") == descQUERY
                                   || row.Field<string>("OBJ_DESC") == descGROUP)
                            group row by row.Field<string>("OBJ_NAME") into grp
                            select new { GRP_NAME = grp.Key, GRP_COUNT = grp.Count() };

            // A name that has only group rows has no query object, so it is left out. If a name
            // has several query rows, the one with the lowest OBJ_ID is used, and the output
            // follows the order of allCounts.
            var queries = from cnt in allCounts
                          join obj in allObjs on cnt.GRP_NAME equals obj.NAME into grObjs
                          let qryObj = grObjs.Where(o => o.NAME == cnt.GRP_NAME).FirstOrDefault()
                          where qryObj != null
                          select GoQuery.QryOBJ(this, prjID, code, cnt.GRP_NAME, qryObj.ID, qryObj.OPT, qryObj.OWNER, cnt.GRP_COUNT);
            return queries.ToList();
        }
        /// <summary>
        /// Returns an empty list when no GLQEXEC table was loaded.
        /// </summary>
        IEnumerable<IGoQuery> List_QryGLQ(string prjID = DbPrjID) {
            List<IGoQuery> addOns = new List<IGoQuery>();
            if (GT_GLQEXEC != null) {
                // GLQEXEC entries store the linked GLQ_ID as their OBJ_NAME, so the name is turned
                // into a number, e.g. "17" gives 17. Convert.ToInt32 gives 0 for a null name and
                // throws for non-numeric text once ToList runs.
                var useObjs = from row in GT_PRJDEFS.AsEnumerable()
                              where row.Field<string>("PRJ_ID") == prjID
                                    && row.Field<string>("OBJ_DESC") == "GLQEXEC"
                              orderby row.Field<int>("OBJ_ID")
                              select new { ID = row.Field<int>("OBJ_ID")
                                         , NAME = row.Field<string>("OBJ_NAME")
                                         , OPT = row.Field<int>("OBJ_OPT")
                                         , OWNER = row.Field<string>("OBJ_OWNER")
                                         , SID = Convert.ToInt32(row.Field<string>("OBJ_NAME"))
                              };

                // Only execution rows that a GLQEXEC entry of the project refers to become
                // queries, with option and owner taken from that entry.
                addOns = (from row in GT_GLQEXEC.AsEnumerable()
                          join obj in useObjs on row.Field<int>("GLQ_ID") equals obj.SID
                          select GoQuery.QryGLQ(this, prjID
                                              , row.Field<int>("GLQ_ID")
                                              , row.Field<string>("OP_COMMENT")
                                              , obj.OPT
                                              , obj.OWNER
                                              , row.Field<string>("OP_NAME")))
                         .ToList();
            }
            return addOns;
        }
        /// <summary>
        /// Deferred filter over the package definitions: the extension queries of one project.
        /// </summary>
        IEnumerable<IGoQuery> List_QryXTN(string prjID) {
            var qrys = from qry in PL_QRYDEFS
                       where qry.ImgCode == enumResxImgCode.GxQryXTN
                             && qry.PrjID == prjID
                       select qry;
            return qrys;
        }
        /// <summary>
        ///   Returns an enumerable of adc-items.
        /// </summary>
        /// <param name="prjID"></param>
        /// <returns></returns>
        public IEnumerable<GoLnkADC> List_ADCItems(string prjID = DbPrjID) {
            IEnumerable<GoLnkADC> adcStubs;
            if (GT_ADCDATA == null) {
                adcStubs = new List<GoLnkADC>();
            }
            else {
                List<string> incTypes = new List<string> { "SHP", "TIF", "GRD" };
                DataColumn colPrjID = GT_ADCDATA.Columns["PRJ_ID"];
                DataColumn colType = GT_ADCDATA.Columns["ADC_TYPE"];
                DataColumn colName = GT_ADCDATA.Columns["ADC_NAME"];
                DataColumn colFile = GT_ADCDATA.Columns["ADC_FILE"];
                // Keeps only SHP, TIF and GRD entries of the given project that have a file. The
                // type comparison ignores case; an entry without a type is left out.
                var incAdcs = from row in GT_ADCDATA.AsEnumerable()
                              where !row.IsNull(colPrjID)
                                     && row.Field<string>(colPrjID) == prjID
                                     && !row.IsNull(colFile)
                                     && !row.IsNull(colType)
                                     && incTypes.Contains(row.Field<string>(colType).ToUpper())
                              select row;
                // Deferred as well, so the ADC table is read when enumerated; each matching row
                // becomes a new GoLnkADC.
                adcStubs = from row in incAdcs
                           select new GoLnkADC(this, prjID, row.Field<string>(colName)) {
                               ADC_TYPE = row.Field<string>(colType)
                             , ADC_NAME = row.Field<string>(colName)
                             , ADC_FILE = row.Field<string>(colFile)
                           };
            }
            return adcStubs;
        }

        /// <summary>
        /// The GT_ tables are set only by _Reload or Reload_Queries and set back to null by
        /// _Unload, so they are null while the database is closed.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_LOCPRMGR { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_PRJDEFS { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_GLQEXEC { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_LOCTYPES { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_LOCTABTY { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_INVTYPES { get; private set; }
        [System.Xml.Serialization.XmlIgnore]
        public DataTable GT_ADCDATA { get; private set; }
        /// <summary>
        /// True only while the ADC table is loaded, i.e. after a reload and before the next unload.
        /// </summary>
        public bool HasADCDATA { get { return GT_ADCDATA != null; } }

        [System.Xml.Serialization.XmlIgnore]
        public GoQryDefs PL_QRYDEFS { get; }
        [System.Xml.Serialization.XmlIgnore]
        public GoQryTbls PL_QRYTBLS { get; }

        [System.Xml.Serialization.XmlIgnore]
        public GxDbConnection DbCnn {
            get {
                return _DbCnn;
            }
            set {
                // The old connection is removed before the new one is stored. Assigning the same
                // object again removes that very object first.
                if (_DbCnn != null) {
                    _DbCnn.Remove();
                }
                _DbCnn = value;
            }
        }
        public IGxDbCommandText DbSQL {
            get {
                // Requires DbCnn to be set; there is no null check here.
                return DbCnn.DbSQL;
            }
        }
        /// <summary>
        /// The fixed cases come first, in this order: hidden, package group, unsupported or missing
        /// connection. Text set through the setter shows only when none of them applies.
        /// </summary>
        public override string ExceptionText {
            get {
                if (XtnHide) {
                    return Resources.GoDatabase_Exc_XtnHidden;
                }
                if (GOMGroup == GAppConfig.Instance.XtnDBGroupPackage) {
                    return Resources.GoDataBase_Exc_XtnPackage;
                }
                if (!IsDbCnnSupported) {
                    return Resources.GoDataBase_Exc_DbCnnProvider;
                }
                return _ExceptionText;
            }
            set {
                _ExceptionText = value;
            }
        }
        /// <summary>
        /// The fixed cases always count as an exception, so setting false clears only the stored
        /// text and cannot clear them.
        /// </summary>
        public override bool HasException {
            get {
                if (XtnHide || (GOMGroup == GAppConfig.Instance.XtnDBGroupPackage) || !IsDbCnnSupported) {
                    return true;
                }
                return !string.IsNullOrEmpty(ExceptionText);
            }
            set {
                // Setting true has no effect; text has to be given through ExceptionText.
                if (!value) {
                    _ExceptionText = string.Empty;
                }
            }
        }
        /// <summary>
        /// False when no connection object exists.
        /// </summary>
        public bool IsDbCnnSupported {
            get {
                return (DbCnn != null && DbCnn.IsSupported);
            }
        }
        internal bool IsPresent { get; private set; }    // GoDataBase is present in the Package
        /// <summary>
        ///   Returns a boolean value indicating whether the GCF database connection is established
        /// </summary>
        public bool IsOpened {
            get {
                return DbCnn != null && DbCnn.IsOpened;
            }
        }
        /// <summary>
        ///   Returns a boolean value indicating whether this GoDataBase has an associated TreeViewNode
        /// </summary>
        public bool HasTreeViewNode {
            get { return Node != null; }
        }
        #endregion
        #region Methods of GoDataBase
        /// <summary>
        ///   Overloads the GoDataBase by the configuration data from a GoDBConfig-Object.
        ///   Used to change the configuration data but keep the remaining properties of the GoDataBase-Object.
        /// </summary>
        /// <param name="dbConf">GoDBConfig-Object representing the new configuration data</param>
        internal void Overload(GoDBConfig dbConf) {
            // A null configuration is ignored; otherwise the configuration data is replaced while
            // Queries and the lists are kept.
            if (dbConf != null) {
                Log.Debug(string.Format("{0} «{1}»..."
                                      , MethodBase.GetCurrentMethod().Name, Name));

                Apply(dbConf);
            }
        }
        /// <summary>
        /// Copies the configuration onto this object and builds a fresh connection for it. The
        /// previous connection is removed by the DbCnn setter.
        /// </summary>
        void Apply(GoDBConfig dbConf) {
            Config = dbConf.Config;
            // Uses the current Name, so the registry settings follow the name that was set before
            // Apply.
            RegVal = new RegSettings(Name);
            XtnHide = dbConf.XtnHide;
            GOMGroup = XtnHide ? GAppConfig.Instance.XtnDBGroupHidden : dbConf.GOMGroup;

            // Once present, a database stays present. Otherwise the AutoOpen flag of the
            // configuration decides.
            IsPresent = IsPresent ? IsPresent : dbConf.AutoOpen;

            FireDACConnection = dbConf.FireDACConnection;
            ADOConnection = dbConf.ADOConnection;

            // An empty FireDAC string selects the ADO image code, otherwise the FireDAC one.
            if (string.IsNullOrEmpty(FireDACConnection)) {
                ImgCode = enumResxImgCode.GoDBCnnADO;
            }
            else {
                ImgCode = enumResxImgCode.GoDBCnnDAC;
            }
            Info = dbConf.Info;
            // Created after all connection strings are copied, so the new connection sees the
            // current configuration.
            DbCnn = new GxDbConnection(this);
            NodeOrder = FormatNodeOrder(enumResxImgCode.GoDBCnn, Name);
        }
        /// <summary>
        ///   Open and initializes the GeODin data base connection
        /// </summary>
        public void Open() {
            // The open check is made under the lock, so a second caller finds the database open.
            lock (goDataBaseLock) {
                // A call on an open database only logs and returns, so tables are not reloaded.
                // Use Reload for that.
                if (IsOpened) {
                    Log.Debug(string.Format("{0} «{1}»\n\t GoDataBase is already open!"
                                          , MethodBase.GetCurrentMethod().Name, Name));
                    return;
                }
                Log.Debug(string.Format("{0} «{1}»..."
                                      , MethodBase.GetCurrentMethod().Name, Name));
                _Open();
            }
        }
        /// <summary>
        ///   Reloads the queries and tables stored in the GeODin data base
        /// </summary>
        public void Reload() {
            // Same reload as Open performs, but without the open check, so it needs DbCnn to
            // exist.
            lock (goDataBaseLock) {
                _Reload();
            }
        }
        /// <summary>
        ///   Reloads the queries stored in the GeODin data base
        /// </summary>
        internal void Reload_Queries() {
            // Refreshes only the query sources (project definitions, GLQEXEC rows, package
            // queries), opening the connection for the time needed. Queries is not rebuilt here.
            bool doClose = false;
            try {
                if (!DbCnn.IsOpened) {
                    DbCnn.Open();
                    doClose = true;
                }
                // Definitions are loaded for the connection user.
                GT_PRJDEFS = DbCnn.Load_PRJDEFS(DbCnn.DbUsr);
                GT_GLQEXEC = DbCnn.Load_GLQEXEC();
                // Package queries are read again into the two lists; their Add methods set this
                // database as owner.
                GXtn.Data.Load_Query(PkgID, PL_QRYDEFS, PL_QRYTBLS);
            }
            catch (Exception exc) {
                Log.Fatal(string.Format("Catch {0} @Reload_Queries(){1}{2}"
                                      , exc.GetType(), GxEnv.LogMsgNewLine, exc.Message), exc);
            }
            finally {
                if (doClose) {
                    DbCnn.Close(true);
                }
            }
        }
        /// <summary>
        ///   Closes the GeODin data base connection
        /// </summary>
        public void Close() {
            // After closing, the state is Normal and every GT_ table is null.
            lock (goDataBaseLock) {
                Log.Debug(string.Format("{0} «{1}»..."
                                      , MethodBase.GetCurrentMethod().Name, Name));
                _Close();
            }
        }
        /// <summary>
        ///   Closes the GeODin data base connection
        /// </summary>
        internal void Remove() {
            lock (goDataBaseLock) {
                Log.Debug(string.Format("{0} «{1}»..."
                                      , MethodBase.GetCurrentMethod().Name, Name));
                // Closing comes first, so the tables are dropped before the provider forgets this
                // database.
                _Close();
                // The tree node is then cleared and IsPresent reset, so Apply sets IsPresent from
                // AutoOpen again.
                GXtn.Data.DataProvider.Remove_GoDataBase(this);
                State = enumGoItemState.Normal;
                Node = null;
                IsPresent = false;
            }
        }
        /// <summary>
        /// Picks the lowest free ID of the form "db" plus four hex digits, e.g. with db0001 and
        /// db0002 taken it returns "db0003". It tries 1 to 0xFFF (up to "db0FFF") and returns null
        /// if all are used.
        /// </summary>
        string Build_DbUID() {
            string result = null;
            string nxtDbUID = null;
            List<string> alreadyInUse = (from db in GXtn.Data.DataBases
                                         where !string.IsNullOrEmpty(db.DbUID)
                                         select db.DbUID).ToList();
            for (int i = 1; i <= 0xFFF; ++i) {
                nxtDbUID = string.Format("db{0}", i.ToString("X4"));
                // FirstOrDefault gives null when nxtDbUID is not in the list, which marks it as
                // free.
                if (string.IsNullOrEmpty(alreadyInUse.FirstOrDefault(s => s == nxtDbUID))) {
                    result = nxtDbUID;
                    break;
                }
            }
            return result;
        }
        void _Open() {
            // Keeps an existing connection and creates one only when none exists.
            DbCnn = DbCnn ?? new GxDbConnection(this);
            DbCnn.Open_GoDatabase();
            State = enumGoItemState.Opened;
            // State is set to Opened before the tables are loaded, so it stays Opened even if the
            // reload throws.
            _Reload();
        }
        /// <summary>
        /// Tables are always unloaded, even if there is no connection to close.
        /// </summary>
        void _Close() {
            if (DbCnn != null) {
                DbCnn.Close_GoDataBase();
                State = enumGoItemState.Normal;
            }
            _Unload();
        }
        void _Reload() {
            // Unloading first means a failed load leaves the remaining tables null rather than
            // stale.
            _Unload();
            RegVal = new RegSettings(Name);
            // The project list is loaded only when UniqueLocationID is 0. For any other value
            // GT_LOCPRMGR stays null, and PRJList and Find_PrjName find no project.
            if (ConfigUniqueLocationID() == 0) {
                GT_LOCPRMGR = DbCnn.Load_LOCPRMGR(ConfigProjectListDataSource());
            }
            GT_PRJDEFS = DbCnn.Load_PRJDEFS(DbCnn.DbUsr);
            GT_GLQEXEC = DbCnn.Load_GLQEXEC();
            GT_LOCTYPES = DbCnn.Load_LOCTYPES();
            GT_LOCTABTY = DbCnn.Load_LOCTABTY();
            GT_INVTYPES = DbCnn.Load_INVTYPES();
            GT_ADCDATA = DbCnn.Load_ADCDATA();
            // Queries is rebuilt only after all tables and the package queries are in place.
            GXtn.Data.Load_Query(PkgID, PL_QRYDEFS, PL_QRYTBLS);
            Queries.Remake();
        }
        /// <summary>
        /// Only drops the references; the connection and the package query lists are untouched.
        /// </summary>
        void _Unload() {
            GT_ADCDATA = null;
            GT_INVTYPES = null;
            GT_LOCTABTY = null;
            GT_LOCTYPES = null;
            GT_GLQEXEC = null;
            GT_PRJDEFS = null;
            GT_LOCPRMGR = null;
        }
        /// <summary>
        ///   Saves this GoDataBase object in the database list (independent of when the datasbase name has been changed).
        /// </summary>
        public void Save() {
            lock (goDataBaseLock) {
                Log.Debug(string.Format("{0} {1}"
                                , MethodBase.GetCurrentMethod().Name, Name));
                // A DbUID is given once and kept on later saves, so renaming the database does not
                // change it.
                DbUID = !string.IsNullOrEmpty(DbUID) ? DbUID : Build_DbUID();
                GXtn.Data.DataProvider.Add_GoDataBase(this);
            }
        }
        /// <summary>
        ///   Saves this GoQuery object in the "DBDEF"-property gallery.
        /// </summary>
        internal void Save(GoQuery goQry) {
            // Persists the query first, then adds it to the package list only if no equal entry
            // exists. GoQryDefs.Add sets DbRef.
            GXtn.Data.Save_Query(goQry);

            // Equality uses GoQuery.Equals, so a distinct but equal object is not added a second
            // time.
            if (PL_QRYDEFS.FirstOrDefault(qry => qry.Equals(goQry)) == null) {
                PL_QRYDEFS.Add(goQry);
            }
        }
        /// <summary>
        ///   Remove this GoQuery object from the "DBDEF"-property gallery.
        /// </summary>
        internal void Remove(GoQuery goQry) {
            // Removes the query from the provider, from Queries and from the package list.
            // List.Remove also uses Equals, so it removes the first equal entry.
            GXtn.Data.DataProvider.Remove(goQry);
            DbRef.Queries.Remove(goQry);
            if (PL_QRYDEFS.FirstOrDefault(qry => qry.Equals(goQry)) != null) {
                PL_QRYDEFS.Remove(goQry);
            }
        }
        #endregion
        #region Methods for ISerializable
        /// <summary>
        /// Only Name is serialized; everything else comes from configuration or is reloaded.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Name", Name);
        }
        #endregion
        #region Methods used by the Table Adapter
        [System.Xml.Serialization.XmlIgnore]
        internal string PkgPath {
            get {
                return GXtn.Data.PkgPath;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        internal string ConnectionPath {
            get {
                return GXtn.Data.DSConnectionPath(this);
            }
        }
        /// <summary>
        /// Makes sure the database is open and Queries is rebuilt before tables are served.
        /// </summary>
        internal void InitializeTables() {
            lock (goDataBaseLock) {
                if (!IsOpened) {
                    // Opening already rebuilds Queries through _Reload, so in that case the Remake
                    // below runs a second time.
                    _Open();
                }
                // Checked again because _Open may return without an open connection; the method
                // then logs an error and leaves Queries as it was.
                if (!IsOpened) {
                    Log.Error(string.Format("GoDataBase '{0}' could not be opened!", Name));
                    return;
                }
                Log.Debug(string.Format("GoDataBase '{0}'...", Name));
                Queries.Remake();
            }
        }
        /// <summary>
        /// Table names are the UIDs of Queries, in the collection's order.
        /// </summary>
        internal List<string> TableNames() {
            lock (goDataBaseLock) {
                return (from tbl in Queries
                        select tbl.UID).ToList();
            }
        }
        internal IGxPluginTableInfo TableInfo(string name) {
            lock (goDataBaseLock) {
                IGxPluginTableInfo tableInfo = null;
                // Names match without regard to case under the current culture. Null is returned
                // when no query matches.
                IGoQuery goQry = Queries.FirstOrDefault(tbl => tbl.UID.Equals(name, StringComparison.CurrentCultureIgnoreCase));
                if (goQry != null) {
                    tableInfo = goQry.TableInfo();
                }
                return tableInfo;
            }
        }
        internal string TableCmdText(string name) {
            lock (goDataBaseLock) {
                // Returns an empty string for every name.
                return "";
            }
        }
        /// <summary>
        /// An unknown name leaves the table untouched; otherwise the matched query fills it.
        /// </summary>
        internal void FillTable(string name, DataTable table) {
            lock (goDataBaseLock) {
                IGoQuery goQry = Queries.FirstOrDefault(tbl => tbl.UID.Equals(name, StringComparison.CurrentCultureIgnoreCase));
                if (goQry != null) {
                    goQry.FillTable(table);
                }
            }
        }
        #endregion
    }
    #endregion
}
