using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Framework.Contracts;
using Drametix.GeODinXtn.AGP.UI;
using Drametix.GeODinXtn.DM;
using Drametix.GeODinXtn.FW;

namespace Drametix.GeODinXtn.AGP
{
    /// <summary>
    /// The add-in's module (Config.daml): binds the core to ArcGIS Pro and keeps the package
    /// link in the project's settings (GxDocSettings).
    /// </summary>
    internal class GXtnModule : Module
    {
        /// <summary>
        /// The package closes with the project that linked it.
        /// </summary>
        public GXtnModule()
        {
            ProjectClosedEvent.Subscribe(OnProjectClosed);
        }

        private void OnProjectClosed(ProjectEventArgs args)
        {
            GXtn.Settings.DocSettings = new GxDocSettings();
            GXtn.Data.Close();
            GoExplorerViewModel.Refresh();
        }

        protected override bool Initialize()
        {
            GxEnv.AppSubDir = "pgtn";
            GXtn.Initialize(GXtnArcPro.Instance);
            return true;
        }

        protected override void Uninitialize()
        {
            GXtn.Data.Close();
        }

        /// <summary>
        /// Reads the project's header and reopens the package it links.
        /// </summary>
        protected override Task OnReadSettingsAsync(ModuleSettingsReader settings)
        {
            GxDocSettings docSettings = new GxDocSettings();
            foreach (string name in docSettings.Names)
            {
                docSettings.SetItem(name, settings.Get(name));
            }
            docSettings.DocPath = Project.Current.URI;
            GXtn.Settings.DocSettings = docSettings;

            if (docSettings.HasPkgPath)
            {
                GXtn.Data.Open(docSettings);
                GoExplorerViewModel.Refresh();
            }
            return Task.FromResult(0);
        }

        /// <summary>
        /// Writes the header of the project being saved.
        /// </summary>
        protected override Task OnWriteSettingsAsync(ModuleSettingsWriter settings)
        {
            GxDocSettings docSettings = GXtn.Settings.DocSettings;
            docSettings.SavingDocPath = Project.Current.URI;
            docSettings.Update_OnWrite();
            foreach (var item in docSettings.Items)
            {
                settings.Add(item.Key, item.Value);
            }
            return Task.FromResult(0);
        }
    }
}
