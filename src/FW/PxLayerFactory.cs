/*
 * Adds, refreshes and selects map layers in the active ArcGIS Pro map view, running every map call
 * inside QueuedTask.Run on Pro's main CIM thread. Layers for GeODin tables are built through a
 * plugin datastore opened from a connection path and table name. Refreshing and selecting find
 * layers through one query that matches each feature layer's table name and datastore path,
 * ignoring case. Most methods start the queued work without awaiting it, so they return before the
 * map has changed.
 */
using System;
using ArcGIS.Desktop.Mapping;
using System.Collections.Generic;
using System.Linq;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping.Events;
using System.Windows.Input;
using ArcGIS.Core.CIM;

namespace Drametix.GeODinXtn.FW
{
    public class PxLayerFactory : IGxLayerFactory
    {
        private log4net.ILog Log;

        public PxLayerFactory()
        {
            Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }

        public void CreateLayer(string source, string layerName = "")
        {
            Log.Debug(string.Format("{0}...", System.Reflection.MethodBase.GetCurrentMethod().Name));
            // Without a name, the file name without its extension is used, so a source ending in
            // wells.shp gives a layer named wells.
            layerName = !string.IsNullOrEmpty(layerName) ? layerName : System.IO.Path.GetFileNameWithoutExtension(source);
            // The source must form a valid URI; otherwise this throws before any work is queued.
            Uri uri = new Uri(source);
            // The task is not awaited, so the caller continues before the layer exists. The layer
            // is created with an empty name and renamed afterwards.
            QueuedTask.Run(() => { LayerFactory.Instance.CreateLayer(uri
                                                                    , MapView.Active.Map
                                                                    , LayerPosition.AutoArrange
                                                                    , "").SetName(layerName);
                                 });
        }

        /// <summary>
        /// Because this is async void, callers cannot await it. Failures inside the queued work are
        /// logged as fatal rather than thrown.
        /// </summary>
        public async void CreatePluginLayer(string connectionPath, string tableName, string layerName = "")
        {
            string logMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            Log.Debug(string.Format("{0}...", logMethodName));
            layerName = !string.IsNullOrEmpty(layerName) ? layerName : tableName;
            // A relative connection path throws here, outside the try block below.
            Uri uri = new Uri(connectionPath, UriKind.Absolute);
            await QueuedTask.Run(() =>
            {
                try
                {
                    // Opens the named table through the add-in's plugin data source id. The
                    // datastore and table are disposed once the layer has been created.
                    using (ArcGIS.Core.Data.PluginDatastore.PluginDatastore pluginDatastore = new ArcGIS.Core.Data.PluginDatastore.PluginDatastore(new ArcGIS.Core.Data.PluginDatastore.PluginDatasourceConnectionPath("Drametix_GeODinXtn_AGP_Datasource", uri)))
                    using (ArcGIS.Core.Data.Table table = pluginDatastore.OpenTable(tableName))
                    {
                        // The cast fails for a table without geometry; that exception is caught
                        // and logged below.
                        FeatureLayer featureLayer = LayerFactory.Instance.CreateFeatureLayer((ArcGIS.Core.Data.FeatureClass)table, MapView.Active.Map);
                        featureLayer.SetName(layerName);
                        // Turns off the display cache for this layer.
                        featureLayer.SetDisplayCacheType(DisplayCacheType.None);
                    }
                }
                catch (Exception ex)
                {
                    Log.Fatal(logMethodName, ex);
                }

            });
        }

        public void RefreshLayers(GoQuery goQry, string datastorePath, string tableName, bool redrawMap = true)
        {
            QueuedTask.Run(() =>
            {
                // The query's tables are updated before the caches are cleared, so the redraw
                // reads the new data.
                goQry.UpdateTables();
                foreach (FeatureLayer featureLayer in MapViewLayers(MapView.Active,datastorePath,tableName))
                {
                    featureLayer.ClearSelection();
                    featureLayer.ClearDisplayCache();
                }
                // Redraw(true) also clears the view's display cache; pass false to batch several
                // refreshes and redraw once.
                if (redrawMap)
                    MapView.Active.Redraw(true);
            });
        }

        /// <summary>
        /// Same as the overload above but without updating any query tables first.
        /// </summary>
        public void RefreshLayers(string datastorePath, string tableName, bool redrawMap = true)
        {
            QueuedTask.Run(() =>
            {
                foreach (FeatureLayer featureLayer in MapViewLayers(MapView.Active, datastorePath, tableName))
                {
                    featureLayer.ClearSelection();
                    featureLayer.ClearDisplayCache();
                }
                if (redrawMap)
                    MapView.Active.Redraw(true);
            });
        }

        public void RedrawMapView(bool clearCache = false)
        {
            QueuedTask.Run(() =>
            {
                MapView.Active.Redraw(clearCache);
            });
        }

        public void SelectLayers(string datastorePath, string tableName)
        {
            QueuedTask.Run(() =>
            {
                MapView mapView = MapView.Active;
                List<FeatureLayer> featureLayers = MapViewLayers(mapView, datastorePath, tableName).ToList();
                // With exactly one match, the layer is added a second time so the list passes two
                // entries; an empty or longer list is passed unchanged.
                if (featureLayers.Count==1)
                {
                    Log.Debug("Known ProBug...\n\tArcGIS.Desktop.Mapping.MapView.SelectLayers(IReadOnlyCollection<Layer> layers)\n\tverursacht eine Exception, wenn IReadOnlyCollection<Layer> genau ein Eelement hat!");
                    featureLayers.Add(featureLayers[0]);
                    mapView.SelectLayers(featureLayers);
                }
                else
                    mapView.SelectLayers(featureLayers);
            });
        }

        /// <summary>
        /// Lazily evaluated, so it must be enumerated on the CIM thread, as every caller here does
        /// inside QueuedTask.Run. The flattened list includes layers nested in group layers.
        /// </summary>
        private IEnumerable<FeatureLayer> MapViewLayers(MapView mapView, string datastorePath, string tableName)
        {
            // A layer matches only if both its table name and its datastore's local path equal the
            // arguments, ignoring case in the current culture; the table and datastore are
            // disposed for each layer tested.
            return mapView.Map.GetLayersAsFlattenedList()
                            .OfType<FeatureLayer>()
                            .Where(lyr => { using (Table table = lyr.GetTable()) using (Datastore datastore = table.GetDatastore())
                                         return tableName.Equals(table.GetName(), StringComparison.CurrentCultureIgnoreCase)
                                             && datastorePath.Equals(datastore.GetPath().LocalPath, StringComparison.CurrentCultureIgnoreCase); });
        }

        public void ShowContentsDockPane()
        {
            // Runs Pro's built-in Contents-pane command by its id; if the lookup returns nothing
            // usable as an ICommand, nothing happens.
            var plugin = ArcGIS.Desktop.Framework.FrameworkApplication.GetPlugInWrapper("esri_core_showContentsDockPane", true) as ICommand;
            if(plugin != null)
                plugin.Execute(null);
        }
    }
}
