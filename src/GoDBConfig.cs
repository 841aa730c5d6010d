/*
 * Builds a database connection item from stored configuration. The constructor loads the raw
 * config for the name and source and reads the auto-open flag. It then derives a FireDAC
 * connection string and, from it, an ADO.Net string. It also decides which group lists the
 * database, and ends by turning the ADO.Net string into a short server/database label for Info,
 * falling back to the name.
 */
using System;

namespace Drametix.GeODinXtn
{
    public class GoDBConfig : GoItem
    {
        private string _cnnDAC;                 // FireDAC connection-string
        private string _cnnADO;                 // ADO.Net connection-string

        /// <summary>
        /// Public entry point; it passes this class's type name so that log output is tagged with
        /// it.
        /// </summary>
        public GoDBConfig(enumDBSrc source, string name)
            : this(source, name, System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType.ToString())
        {
        }
        protected GoDBConfig(enumDBSrc source, string name, string loggerName="")
            : base(enumResxImgCode.GoDBCnn, name, loggerName)
        {
            Source = source;
            GOMGroup = "";
            AutoOpen = false;
            XtnHide = false;
            //
            Config = GAppConfig.LoadDBConfig(Name, Source);
            AutoOpen = GAppConfig.ExtractConfigBlnParameter(Config, "AutoOpen");
            // The FireDAC string is loaded before the ADO.Net one because the ADO.Net loader takes
            // it as an input.
            _cnnDAC = GAppConfig.LoadDBDACConnection(Name, Source, Config);
            _cnnADO = GAppConfig.LoadDBADOConnection(Name, Source, Config, _cnnDAC);
            // Group and hide flag are read from config only for the system database; other sources
            // keep the empty group and false flag set above.
            if (Source == enumDBSrc.SystemDataBase)
            {
                GOMGroup = GAppConfig.ExtractConfigStrParameter(Config, "GOMGroup", GOMGroup);
                XtnHide = GAppConfig.ExtractConfigBlnParameter(Config, "XtnHideDatabase");
            }
            // A hidden database is moved into the hidden group, overriding any GOMGroup read from
            // config.
            if (XtnHide)
            {
                GOMGroup = GAppConfig.Instance.XtnDBGroupHidden;
            }
            //
            Info = ExtractInfoFromADOCnn(_cnnADO, name);
        }


        [System.Xml.Serialization.XmlIgnore]
        public string FireDACConnection
        {
            get { return _cnnDAC; }
            protected set { _cnnDAC = value; }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string ADOConnection
        {
            get { return _cnnADO; }
            internal set { _cnnADO = value; }
        }

        [System.Xml.Serialization.XmlIgnore]
        public enumDBSrc Source { get; protected set; }

        [System.Xml.Serialization.XmlIgnore]
        public bool AutoOpen { get; protected set; }
        [System.Xml.Serialization.XmlIgnore]
        public bool XtnHide { get; protected set; }
        [System.Xml.Serialization.XmlIgnore]
        public string GOMGroup { get; protected set; }
        [System.Xml.Serialization.XmlIgnore]
        public string Config { get; protected set; }


        /// <summary>
        /// Builds a 'server/database' label from the Data Source and Initial Catalog keys. For
        /// example, 'Data Source=srv;Initial Catalog=geo' gives 'srv/geo', a server alone gives
        /// 'srv', and neither gives '/', which trims to empty so aDefaultValue is returned.
        /// </summary>
        protected string ExtractInfoFromADOCnn(string aADOCnn, string aDefaultValue = null)
        {
            string info = string.Empty;
            //
            System.Data.Common.DbConnectionStringBuilder scb = new System.Data.Common.DbConnectionStringBuilder();
            try
            {
                scb.ConnectionString = aADOCnn;
                string sServer = scb.ContainsKey("Data Source") ? scb["Data Source"].ToString() : "";
                string sDatabase = scb.ContainsKey("Initial Catalog") ? scb["Initial Catalog"].ToString() : "";
                char[] chars = { '/', ' ' };
                info = string.Format("{0}{1}{2}", sServer, chars[0], sDatabase).Trim(chars);
            }
            catch (Exception ex)
            {
                // A malformed string throws while being parsed; it is logged at debug level and
                // info stays empty, so the default is returned.
                Log.Debug(string.Format("Catch {1}{0}{2}", FW.GxEnv.LogMsgNewLine, ex.GetType(), ex.Message));
            }
            //
            if (!string.IsNullOrEmpty(info))
            {
                return info;
            }
            //
            return aDefaultValue;
        }
    }
}
