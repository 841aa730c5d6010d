using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Drametix.GeODinXtn.Properties
{
    /// <summary>
    /// strongly typed access to the localized resource strings
    /// </summary>
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    public class Resources
    {
        private static ResourceManager resourceMan;

        private static CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Drametix.GeODinXtn.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        public static string cmd_GoCopy_Text { get { return ResourceManager.GetString("cmd_GoCopy_Text", resourceCulture); } }
        public static string cmd_GoCopy_ToolTip { get { return ResourceManager.GetString("cmd_GoCopy_ToolTip", resourceCulture); } }
        public static string cmd_GoDataBaseAdd_ToolTip { get { return ResourceManager.GetString("cmd_GoDataBaseAdd_ToolTip", resourceCulture); } }
        public static string cmd_GoDataBaseClose_Text { get { return ResourceManager.GetString("cmd_GoDataBaseClose_Text", resourceCulture); } }
        public static string cmd_GoDataBaseOpen_Text { get { return ResourceManager.GetString("cmd_GoDataBaseOpen_Text", resourceCulture); } }
        public static string cmd_GoDataBaseRefresh_Text { get { return ResourceManager.GetString("cmd_GoDataBaseRefresh_Text", resourceCulture); } }
        public static string cmd_GoDataBaseRemove_Text { get { return ResourceManager.GetString("cmd_GoDataBaseRemove_Text", resourceCulture); } }
        public static string cmd_GoDiscard_ToolTip { get { return ResourceManager.GetString("cmd_GoDiscard_ToolTip", resourceCulture); } }
        public static string cmd_GoGeODin_Text { get { return ResourceManager.GetString("cmd_GoGeODin_Text", resourceCulture); } }
        public static string cmd_GoProperties_Text { get { return ResourceManager.GetString("cmd_GoProperties_Text", resourceCulture); } }
        public static string cmd_GoQueryCopy_Text { get { return ResourceManager.GetString("cmd_GoQueryCopy_Text", resourceCulture); } }
        public static string cmd_GoQueryCreate_Text { get { return ResourceManager.GetString("cmd_GoQueryCreate_Text", resourceCulture); } }
        public static string cmd_GoQueryEdit_Text { get { return ResourceManager.GetString("cmd_GoQueryEdit_Text", resourceCulture); } }
        public static string cmd_GoQueryLayerAdd_Text { get { return ResourceManager.GetString("cmd_GoQueryLayerAdd_Text", resourceCulture); } }
        public static string cmd_GoQueryLayerRefresh_Text { get { return ResourceManager.GetString("cmd_GoQueryLayerRefresh_Text", resourceCulture); } }
        public static string cmd_GoQueryLayerSelect_Text { get { return ResourceManager.GetString("cmd_GoQueryLayerSelect_Text", resourceCulture); } }
        public static string cmd_GoQueryRefresh_Text { get { return ResourceManager.GetString("cmd_GoQueryRefresh_Text", resourceCulture); } }
        public static string cmd_GoQueryRemove_Text { get { return ResourceManager.GetString("cmd_GoQueryRemove_Text", resourceCulture); } }
        public static string cmd_GoRemove_Text { get { return ResourceManager.GetString("cmd_GoRemove_Text", resourceCulture); } }
        public static string cmd_GoRemove_ToolTip { get { return ResourceManager.GetString("cmd_GoRemove_ToolTip", resourceCulture); } }
        public static string cmd_GoSave_ToolTip { get { return ResourceManager.GetString("cmd_GoSave_ToolTip", resourceCulture); } }
        public static string Conf_XtnDBGroupHidden { get { return ResourceManager.GetString("Conf_XtnDBGroupHidden", resourceCulture); } }
        public static string Conf_XtnDBGroupPackage { get { return ResourceManager.GetString("Conf_XtnDBGroupPackage", resourceCulture); } }
        public static string Conf_XtnDBSection { get { return ResourceManager.GetString("Conf_XtnDBSection", resourceCulture); } }
        public static string dlg_NewPkg_FileExists { get { return ResourceManager.GetString("dlg_NewPkg_FileExists", resourceCulture); } }
        public static string dlg_NewPkg_Title { get { return ResourceManager.GetString("dlg_NewPkg_Title", resourceCulture); } }
        public static string gApp_COM_Member_NotSupported { get { return ResourceManager.GetString("gApp_COM_Member_NotSupported", resourceCulture); } }
        public static string gApp_Prog_Available { get { return ResourceManager.GetString("gApp_Prog_Available", resourceCulture); } }
        public static string gApp_Prog_HasLicence { get { return ResourceManager.GetString("gApp_Prog_HasLicence", resourceCulture); } }
        public static string gApp_Prog_HasNotLicence { get { return ResourceManager.GetString("gApp_Prog_HasNotLicence", resourceCulture); } }
        public static string gApp_Prog_NotAvailable { get { return ResourceManager.GetString("gApp_Prog_NotAvailable", resourceCulture); } }
        public static string gApp_Prog_NotFound { get { return ResourceManager.GetString("gApp_Prog_NotFound", resourceCulture); } }
        public static string gApp_Prog_NotRegistered { get { return ResourceManager.GetString("gApp_Prog_NotRegistered", resourceCulture); } }
        public static string gApp_Prog_NotRunning { get { return ResourceManager.GetString("gApp_Prog_NotRunning", resourceCulture); } }
        public static string gApp_Prog_NotSupported { get { return ResourceManager.GetString("gApp_Prog_NotSupported", resourceCulture); } }
        public static string gApp_Prog_Unkown { get { return ResourceManager.GetString("gApp_Prog_Unkown", resourceCulture); } }
        public static string GoClsADC_Name { get { return ResourceManager.GetString("GoClsADC_Name", resourceCulture); } }
        public static string GoClsINV_Name { get { return ResourceManager.GetString("GoClsINV_Name", resourceCulture); } }
        public static string GoClsLOC_Name { get { return ResourceManager.GetString("GoClsLOC_Name", resourceCulture); } }
        public static string GoClsXTN_Name { get { return ResourceManager.GetString("GoClsXTN_Name", resourceCulture); } }
        public static string GoDataBase { get { return ResourceManager.GetString("GoDataBase", resourceCulture); } }
        public static string GoDataBase_Exc_DbCnnProvider { get { return ResourceManager.GetString("GoDataBase_Exc_DbCnnProvider", resourceCulture); } }
        public static string GoDataBase_Exc_DecryptPwd { get { return ResourceManager.GetString("GoDataBase_Exc_DecryptPwd", resourceCulture); } }
        public static string GoDatabase_Exc_XtnHidden { get { return ResourceManager.GetString("GoDatabase_Exc_XtnHidden", resourceCulture); } }
        public static string GoDataBase_Exc_XtnPackage { get { return ResourceManager.GetString("GoDataBase_Exc_XtnPackage", resourceCulture); } }
        public static string GoDBGroup_Info_XtnHidden { get { return ResourceManager.GetString("GoDBGroup_Info_XtnHidden", resourceCulture); } }
        public static string GoDBGroup_Info_XtnPackage { get { return ResourceManager.GetString("GoDBGroup_Info_XtnPackage", resourceCulture); } }
        public static string GoLayer_Exc_CreatePluginLayerFailed { get { return ResourceManager.GetString("GoLayer_Exc_CreatePluginLayerFailed", resourceCulture); } }
        public static string GoProperty_Caption { get { return ResourceManager.GetString("GoProperty_Caption", resourceCulture); } }
        public static string GoProperty_DlgMsg_SaveChanges { get { return ResourceManager.GetString("GoProperty_DlgMsg_SaveChanges", resourceCulture); } }
        public static string GoQuery { get { return ResourceManager.GetString("GoQuery", resourceCulture); } }
        public static string GoQuery_Clone_Info { get { return ResourceManager.GetString("GoQuery_Clone_Info", resourceCulture); } }
        public static string GoQuery_Clone_Name { get { return ResourceManager.GetString("GoQuery_Clone_Name", resourceCulture); } }
        public static string GoQuery_Create_Info { get { return ResourceManager.GetString("GoQuery_Create_Info", resourceCulture); } }
        public static string GoQuery_Create_Name { get { return ResourceManager.GetString("GoQuery_Create_Name", resourceCulture); } }
        public static string GoQuery_Exc_NotAvailable { get { return ResourceManager.GetString("GoQuery_Exc_NotAvailable", resourceCulture); } }
        public static string GoQuery_Exc_NotUnique { get { return ResourceManager.GetString("GoQuery_Exc_NotUnique", resourceCulture); } }
        public static string GoQuery_Exc_Orphaned { get { return ResourceManager.GetString("GoQuery_Exc_Orphaned", resourceCulture); } }
        public static string GoTypALL_Name { get { return ResourceManager.GetString("GoTypALL_Name", resourceCulture); } }
        public static string GoTypLOC_Any_Name { get { return ResourceManager.GetString("GoTypLOC_Any_Name", resourceCulture); } }
        public static string GxDbCnn_Exc_CnnNotSupported { get { return ResourceManager.GetString("GxDbCnn_Exc_CnnNotSupported", resourceCulture); } }
        public static string GxDbCnn_Exc_OpenFailed { get { return ResourceManager.GetString("GxDbCnn_Exc_OpenFailed", resourceCulture); } }
        public static string GxDbCnn_Exc_ProNotInstalled { get { return ResourceManager.GetString("GxDbCnn_Exc_ProNotInstalled", resourceCulture); } }
        public static string GxDbCnn_Exc_ProviderError { get { return ResourceManager.GetString("GxDbCnn_Exc_ProviderError", resourceCulture); } }
        public static string GxDbCnn_Exc_SchemaError { get { return ResourceManager.GetString("GxDbCnn_Exc_SchemaError", resourceCulture); } }
        public static string GxDbCnn_Exc_StringInvalid { get { return ResourceManager.GetString("GxDbCnn_Exc_StringInvalid", resourceCulture); } }
        public static string GxDbCnn_Log_ProviderNotSupported { get { return ResourceManager.GetString("GxDbCnn_Log_ProviderNotSupported", resourceCulture); } }
        public static string GxDBConnection_Exc_OleDbProviders_CaseSensitive { get { return ResourceManager.GetString("GxDBConnection_Exc_OleDbProviders_CaseSensitive", resourceCulture); } }
        public static string GxDbLogin_Dlg_Label_DbName { get { return ResourceManager.GetString("GxDbLogin_Dlg_Label_DbName", resourceCulture); } }
        public static string GxDbLogin_Dlg_Label_DbPwd { get { return ResourceManager.GetString("GxDbLogin_Dlg_Label_DbPwd", resourceCulture); } }
        public static string GxDbLogin_Dlg_Label_DbUsr { get { return ResourceManager.GetString("GxDbLogin_Dlg_Label_DbUsr", resourceCulture); } }
        public static string GxDbLogin_Dlg_Title { get { return ResourceManager.GetString("GxDbLogin_Dlg_Title", resourceCulture); } }
        public static string GxDbPrv_Lab_ODBC_DSN { get { return ResourceManager.GetString("GxDbPrv_Lab_ODBC_DSN", resourceCulture); } }
        public static string GxDbPrv_Lab_OLE_Provider { get { return ResourceManager.GetString("GxDbPrv_Lab_OLE_Provider", resourceCulture); } }
        public static string GxSettings_UdlFileText { get { return ResourceManager.GetString("GxSettings_UdlFileText", resourceCulture); } }
        public static string mni_GenericGeODin_Text { get { return ResourceManager.GetString("mni_GenericGeODin_Text", resourceCulture); } }
        public static string mni_GenericProperties_Text { get { return ResourceManager.GetString("mni_GenericProperties_Text", resourceCulture); } }
        public static string mni_GenericUpdateAll_Text { get { return ResourceManager.GetString("mni_GenericUpdateAll_Text", resourceCulture); } }
        public static string mni_GenericUpdateExt_Text { get { return ResourceManager.GetString("mni_GenericUpdateExt_Text", resourceCulture); } }
        public static string resx_ImageKey { get { return ResourceManager.GetString("resx_ImageKey", resourceCulture); } }
        public static string UI_Dialog_BtnCancel_Text { get { return ResourceManager.GetString("UI_Dialog_BtnCancel_Text", resourceCulture); } }
        public static string UI_Dialog_BtnHelp_Text { get { return ResourceManager.GetString("UI_Dialog_BtnHelp_Text", resourceCulture); } }
        public static string UI_Dialog_BtnNo_Text { get { return ResourceManager.GetString("UI_Dialog_BtnNo_Text", resourceCulture); } }
        public static string UI_Dialog_BtnOK_Text { get { return ResourceManager.GetString("UI_Dialog_BtnOK_Text", resourceCulture); } }
        public static string UI_Dialog_BtnYes_Text { get { return ResourceManager.GetString("UI_Dialog_BtnYes_Text", resourceCulture); } }
        public static string UI_GxProperty_AppConf_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_AppConf_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_AppConf_Name { get { return ResourceManager.GetString("UI_GxProperty_AppConf_Name", resourceCulture); } }
        public static string UI_GxProperty_AppGroup_Name { get { return ResourceManager.GetString("UI_GxProperty_AppGroup_Name", resourceCulture); } }
        public static string UI_GxProperty_AppLicence_Name { get { return ResourceManager.GetString("UI_GxProperty_AppLicence_Name", resourceCulture); } }
        public static string UI_GxProperty_AppPath_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_AppPath_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_AppPath_Name { get { return ResourceManager.GetString("UI_GxProperty_AppPath_Name", resourceCulture); } }
        public static string UI_GxProperty_AppPath_TbxToolTip { get { return ResourceManager.GetString("UI_GxProperty_AppPath_TbxToolTip", resourceCulture); } }
        public static string UI_GxProperty_LogFile_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_LogFile_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_LogFile_Name { get { return ResourceManager.GetString("UI_GxProperty_LogFile_Name", resourceCulture); } }
        public static string UI_GxProperty_LogFolder_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_LogFolder_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_LogFolder_Name { get { return ResourceManager.GetString("UI_GxProperty_LogFolder_Name", resourceCulture); } }
        public static string UI_GxProperty_PkgConf_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgConf_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgConf_Name { get { return ResourceManager.GetString("UI_GxProperty_PkgConf_Name", resourceCulture); } }
        public static string UI_GxProperty_PkgConf_OpenDlgToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgConf_OpenDlgToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgData_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgData_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgData_Name { get { return ResourceManager.GetString("UI_GxProperty_PkgData_Name", resourceCulture); } }
        public static string UI_GxProperty_PkgData_OpenDlgToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgData_OpenDlgToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgGroup_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgGroup_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgGroup_Name { get { return ResourceManager.GetString("UI_GxProperty_PkgGroup_Name", resourceCulture); } }
        public static string UI_GxProperty_PkgPath_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgPath_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_PkgPath_Name { get { return ResourceManager.GetString("UI_GxProperty_PkgPath_Name", resourceCulture); } }
        public static string UI_GxProperty_PkgPath_OpenDlgToolTip { get { return ResourceManager.GetString("UI_GxProperty_PkgPath_OpenDlgToolTip", resourceCulture); } }
        public static string UI_GxProperty_TmpFolder_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_TmpFolder_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_TmpFolder_Name { get { return ResourceManager.GetString("UI_GxProperty_TmpFolder_Name", resourceCulture); } }
        public static string UI_GxProperty_TmpGroup_Name { get { return ResourceManager.GetString("UI_GxProperty_TmpGroup_Name", resourceCulture); } }
        public static string UI_GxProperty_UdlFile_BtnToolTip { get { return ResourceManager.GetString("UI_GxProperty_UdlFile_BtnToolTip", resourceCulture); } }
        public static string UI_GxProperty_UdlFile_Name { get { return ResourceManager.GetString("UI_GxProperty_UdlFile_Name", resourceCulture); } }
        public static string UI_PkgProperty_CmdCreate_ToolTip { get { return ResourceManager.GetString("UI_PkgProperty_CmdCreate_ToolTip", resourceCulture); } }
        public static string UI_PkgProperty_CmdDiscrad_ToolTip { get { return ResourceManager.GetString("UI_PkgProperty_CmdDiscrad_ToolTip", resourceCulture); } }
        public static string UI_PkgProperty_CmdSave_ToolTip { get { return ResourceManager.GetString("UI_PkgProperty_CmdSave_ToolTip", resourceCulture); } }
    }
}
