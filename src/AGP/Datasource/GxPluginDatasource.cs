/*
 * Exposes the queries of one package database to ArcGIS Pro as read-only plugin tables. Open turns
 * the URI into a local path and has the datastore open it. The datastore is fetched through the
 * connector on first use. OpenTable reuses a table cached under that path and name, or creates one
 * and adds it to the cache. Each table loads the query's rows into a DataTable when it is created
 * and again on Update, and builds its spatial reference from the table info. When coordinate
 * columns are present, each row also gets a point. Search filters the current snapshot and hands a
 * cursor a list of rows that is already built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.PluginDatastore;
using ArcGIS.Core.Geometry;
using Drametix.GeODinXtn.DA;
using Drametix.GeODinXtn.FW;
using log4net;

namespace Drametix.GeODinXtn.AGP
{
    /// <summary>
    /// Connection of the plugin datasource to the add-in's datastore (GXtnData).
    /// </summary>
    internal class GxPluginConnector : IGxPluginConnector
    {
        /// <summary>
        /// Set on the first read of Datastore and kept for every later read.
        /// </summary>
        private IGxPluginDatastore _Datastore;

        public string LogFolder { get { return Path.Combine(GxEnv.LocalAppData, "Log"); } }

        public string ConfigLogFile { get { return Path.Combine(LogFolder, "GxPluginConnector.log"); } }

        /// <summary>
        /// Made on first use, on the worker thread that asks for it.
        /// </summary>
        public IGxPluginDatastore Datastore { get { return _Datastore ?? (_Datastore = GXtn.Data); } }
    }

    /// <summary>
    /// Plugin datasource "Drametix_GeODinXtn_AGP_Datasource": one package database; its tables
    /// are the database's queries.
    /// </summary>
    public class GxPluginDatasource : PluginDatasourceTemplate
    {
        private readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Each datasource gets its own connector, and the connector fetches the datastore when it
        /// is first used.
        /// </summary>
        private readonly IGxPluginConnector Connector = new GxPluginConnector();
        /// <summary>
        /// Local path of the open connection. Open sets it and Close clears it, and every datastore
        /// and cache call uses it as the key.
        /// </summary>
        private string ConnectionPath;

        public override void Open(Uri connectionPath)
        {
            ConnectionPath = connectionPath.LocalPath;
            Log.Debug(string.Format("{0} «{1}»", MethodBase.GetCurrentMethod().Name, ConnectionPath));

            // A false result from TryOpen becomes an exception, so the host is told that the
            // datasource did not open.
            if (!Connector.Datastore.TryOpen(ConnectionPath))
            {
                throw new GxDatastoreException(enumExcLevel.Error, string.Format("Datastore {0} could not be opened!", ConnectionPath), null);
            }
        }

        public override void Close()
        {
            // Only the path is dropped; the datastore and the cached tables are not touched here.
            ConnectionPath = null;
        }

        public override IReadOnlyList<string> GetTableNames()
        {
            return Connector.Datastore.TableNames(ConnectionPath);
        }

        /// <summary>
        /// Tables are kept in the datastore's cache, so a refresh of the query reaches them.
        /// </summary>
        public override PluginTableTemplate OpenTable(string name)
        {
            // The cache is keyed by path and table name. A cached object that is not a
            // GxPluginTable counts as a miss, and a new table is added.
            IGxPluginTableCache cache = Connector.Datastore.TableCache;
            GxPluginTable table = cache.Table(ConnectionPath, name) as GxPluginTable;
            if (table == null)
            {
                table = new GxPluginTable(Connector.Datastore, ConnectionPath, name);
                cache.Add(ConnectionPath, name, table);
            }
            return table;
        }
    }

    /// <summary>
    /// The rows of one query; points come from its coordinate columns.
    /// </summary>
    public class GxPluginTable : PluginTableTemplate, IGxPluginTable
    {
        /// <summary>
        /// Names of the leading object id field and the trailing shape field that surround the
        /// query's own columns.
        /// </summary>
        private const string OidField = "OBJECTID";
        private const string ShapeField = "SHAPE";

        private readonly IGxPluginDatastore Datastore;
        private readonly string ConnectionPath;
        private readonly string Name;
        private readonly IGxPluginTableInfo Info;
        private readonly SpatialReference SR;
        /// <summary>
        /// Snapshot of the query's rows. Update swaps in a whole new table rather than refilling
        /// this one.
        /// </summary>
        private DataTable Rows;

        public GxPluginTable(IGxPluginDatastore datastore, string connectionPath, string name)
        {
            Datastore = datastore;
            ConnectionPath = connectionPath;
            Name = name;
            // The info may be null, in which case the table has no spatial reference and no shape.
            Info = Datastore.TableInfo(connectionPath, name);
            if (Info != null && Info.HasCoordSystem)
            {
                // With a vertical system, the reference combines the horizontal and vertical
                // WKIDs; otherwise it uses the horizontal WKID alone.
                SR = Info.CoordSystem.HasVcs
                    ? SpatialReferenceBuilder.CreateSpatialReference(Info.CoordSystem.Wkid, Info.CoordSystem.VcsWkid)
                    : SpatialReferenceBuilder.CreateSpatialReference(Info.CoordSystem.Wkid);
            }
            // Rows must be loaded here, because HasPoints, GetFields and Search all read it.
            Update();
        }

        private bool HasPoints
        {
            get
            {
                // This is checked against the current Rows on every call, so a reload that drops
                // the X or Y column also drops the shape.
                return Info != null && Info.GeometryType == "Point"
                    && Rows.Columns.Contains(Info.Column_X1) && Rows.Columns.Contains(Info.Column_Y1);
            }
        }

        /// <summary>
        /// Reloads the rows from the database.
        /// </summary>
        public void Update()
        {
            // The new table is filled completely before it is assigned, so Rows never refers to a
            // table that is only half filled.
            DataTable rows = new DataTable(Name);
            Datastore.FillTable(ConnectionPath, Name, rows);
            Rows = rows;
        }

        public override string GetName()
        {
            return Name;
        }

        public override GeometryType GetShapeType()
        {
            return HasPoints ? GeometryType.Point : GeometryType.Unknown;
        }

        public override IReadOnlyList<PluginField> GetFields()
        {
            // Field order is OID, then the DataTable's columns in their order, then SHAPE.
            // ToPluginRow builds its values in the same order, so the two must change together.
            List<PluginField> fields = new List<PluginField>() { new PluginField(OidField, OidField, FieldType.OID) };
            fields.AddRange(Rows.Columns.Cast<DataColumn>().Select(col => new PluginField(col.ColumnName, col.ColumnName, ToFieldType(col.DataType))));
            if (HasPoints)
            {
                fields.Add(new PluginField(ShapeField, ShapeField, FieldType.Geometry));
            }
            return fields;
        }

        public override PluginCursorTemplate Search(QueryFilter queryFilter)
        {
            // One snapshot is used throughout, so an Update during the search cannot mix rows from
            // two loads.
            DataTable rows = Rows;
            // Object ids are row positions plus one, so the row at index 2 gets OID 3.
            IEnumerable<int> oids = Enumerable.Range(0, rows.Rows.Count);
            if (queryFilter != null && !string.IsNullOrWhiteSpace(queryFilter.WhereClause))
            {
                // DataTable.Select evaluates the clause in its own expression syntax and throws on
                // a clause it cannot parse. The matches go into a set so the loop keeps the
                // original positions, which the OIDs depend on.
                var selected = new HashSet<DataRow>(rows.Select(queryFilter.WhereClause));
                oids = oids.Where(oid => selected.Contains(rows.Rows[oid]));
            }
            return new GxPluginCursor(oids.Select(oid => ToPluginRow(rows.Rows[oid], oid + 1)).ToList());
        }

        private PluginRow ToPluginRow(DataRow row, int oid)
        {
            List<object> values = new List<object>() { oid };
            // DBNull values are turned into null.
            values.AddRange(row.ItemArray.Select(val => val == DBNull.Value ? null : val));
            if (HasPoints)
            {
                // The point goes last, matching the SHAPE field that GetFields appends under the
                // same condition.
                values.Add(ToPoint(row));
            }
            return new PluginRow(values);
        }

        private MapPoint ToPoint(DataRow row)
        {
            // A row missing X or Y gets a null shape.
            if (row.IsNull(Info.Column_X1) || row.IsNull(Info.Column_Y1)) { return null; }
            // When the table has a spatial reference and the row has an EPSG value, a code that
            // differs from the table's WKID gives a null shape. For example, a table WKID of 25832
            // and a row EPSG of 4326 yields null.
            if (SR != null && Rows.Columns.Contains(Info.Column_EPSG) && !row.IsNull(Info.Column_EPSG) && Convert.ToInt32(row[Info.Column_EPSG]) != Info.CoordSystem.Wkid) { return null; }

            double x = Convert.ToDouble(row[Info.Column_X1]);
            double y = Convert.ToDouble(row[Info.Column_Y1]);
            // Z is used only when its column exists and the row has a value; otherwise the point
            // is two-dimensional.
            bool hasZ = Rows.Columns.Contains(Info.Column_Z1) && !row.IsNull(Info.Column_Z1);
            return hasZ
                ? MapPointBuilder.CreateMapPoint(x, y, Convert.ToDouble(row[Info.Column_Z1]), SR)
                : MapPointBuilder.CreateMapPoint(x, y, SR);
        }

        /// <summary>
        /// Maps a column's CLR type by its type code. Int64 and Decimal map to Double and byte[]
        /// maps to Blob. Every other unlisted type, such as Boolean, Byte or Guid, maps to String.
        /// </summary>
        private static FieldType ToFieldType(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16: return FieldType.SmallInteger;
                case TypeCode.Int32: return FieldType.Integer;
                case TypeCode.Int64: return FieldType.Double;
                case TypeCode.Single: return FieldType.Single;
                case TypeCode.Double:
                case TypeCode.Decimal: return FieldType.Double;
                case TypeCode.DateTime: return FieldType.Date;
                default: return type == typeof(byte[]) ? FieldType.Blob : FieldType.String;
            }
        }
    }

    /// <summary>
    /// Forward-only cursor over rows that are already built; it starts before the first row.
    /// </summary>
    internal class GxPluginCursor : PluginCursorTemplate
    {
        private readonly IList<PluginRow> Rows;
        /// <summary>
        /// Starts at -1 so the first MoveNext lands on row 0.
        /// </summary>
        private int Index = -1;

        public GxPluginCursor(IList<PluginRow> rows)
        {
            Rows = rows;
        }

        public override PluginRow GetCurrentRow()
        {
            // Valid only after MoveNext has returned true.
            return Rows[Index];
        }

        public override bool MoveNext()
        {
            // The index is raised before the comparison, so with two rows the calls return true,
            // true, false.
            return ++Index < Rows.Count;
        }
    }
}
