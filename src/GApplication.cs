/*
 * Detects, describes and queries a locally installed GeODin program through COM late binding,
 * exposed as a single shared instance. On construction, UpdateProgItems reads the registered
 * server path and file version to derive a state code and display texts, then UpdateProgLicence
 * uses those results to ask a live program for licence details. COM work follows a bind, request,
 * unbind pattern: BindComObject reuses the stored program object when one is held, or else creates
 * a temporary one, and UnbindComObject releases only that temporary one. The Request methods
 * invoke members by name and record the program's exception code and message after each call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

using Drametix.GeODinXtn.FW;

using log4net;


namespace Drametix.GeODinXtn
{
    /// <summary>
    /// This class represents some basic GeODin Program items.
    /// A partial GeODin object model is implemented, 
    /// which covers sufficient functionality for the user interface of the Add-In.
    /// </summary>
    public class GApplication
    {
        #region Fields...

        /// <summary>
        /// Created by the static initializer on first use of the type, so the constructor's
        /// registry and file probing runs at that moment; Dispose sets it to null, after which
        /// Instance returns null.
        /// </summary>
        private static GApplication _instance = new GApplication();

        private readonly ILog        Log;
        /// <summary>
        /// Long-lived COM object; while it is non-null, BindComObject and ProgGeODinINIPath_90
        /// reuse it instead of creating a temporary one, and it is released only by Dispose.
        /// </summary>
        private          object      Prog;
        /// <summary>
        /// Raw stored state; the ProgState getter can report a more specific value than this field
        /// holds.
        /// </summary>
        private          enumGAppCode _ProgState = enumGAppCode.Prog_Unkown;

        #endregion


        #region Constructors...

        // <summary>
        // The private constructor of a new instance of the object.
        // </summary>
        private GApplication() 
        {
            Log = LogManager.GetLogger (MethodInfo.GetCurrentMethod().DeclaringType);

            // Runs before Instance is returned, so every property is filled from the registry and
            // file system before any caller reads it.
            UpdateProgItems();
        }

        public static GApplication Instance
        {
            get { return _instance; }
        }

        public void Dispose() 
        { 
            // Drops all runtime references to the stored COM object before the singleton is
            // cleared.
            ReleaseComObject (ref Prog);
            _instance = null;
        }

        #endregion


        #region Properties...

        internal bool 
        IsProgConnected
        {
            // Holds only while the ProgID resolves to a registered type and a COM object is held
            // in Prog.
            get {return (this.ProgType != null) && (this.Prog != null);}
        }

        internal bool 
        IsProgRunning
        {
            // Treats a handle above zero from GRegistry as meaning the program process is up,
            // independent of whether this instance holds a COM object.
            get {return (this.ProgType != null) && (GRegistry.GetHandle() > 0);}
        }

        internal bool 
        IsProgSupported
        {
            // true if the GeODin core version is greater than 8.4.
            get {return (this.ProgVersion != null) && new Version("8.4").CompareTo(this.ProgVersion) < 0;}
        }

        /// <summary>
        /// Return current programm state value ...
        /// </summary>
        internal enumGAppCode 
        ProgState
        {
            // Only the Prog_Available state is refined at read time: a held object turns it into
            // Prog_Connected, otherwise a running process turns it into Prog_Running; every other
            // stored code is returned unchanged.
            get
            {
                enumGAppCode aState = _ProgState;

                if (aState == enumGAppCode.Prog_Available)
                {
                    if          (this.IsProgConnected) { aState = enumGAppCode.Prog_Connected;}
                    else if     (this.IsProgRunning)   { aState = enumGAppCode.Prog_Running;}
                }
                return aState;
            }
            // Rejects any code outside the enum range from Prog_Available to Prog_Supported with
            // an ArgumentException.
            set
            {
                // only use state IDs from range enumGAppCode.Prog_Available until enumGAppCode.Prog_Supported.
                if ((value < enumGAppCode.Prog_Available) || (enumGAppCode.Prog_Supported < value))
                {
                    throw new System.ArgumentException(string.Format("Value {0} can not set to ProgState porperty!", value.ToString()));
                }
                _ProgState = value;
            }
        }

        internal string 
        ProgName
        {
            get {return "GeODin";}
        }

        internal string 
        ProgID
        {
            // late binding ...
            get{return "geodin.GeODinApplication";}
        }

        internal Type 
        ProgType
        {
            // Resolved anew on each read; null means the ProgID is not registered on this machine,
            // which makes every COM path below a no-op.
            get{return Type.GetTypeFromProgID(this.ProgID);}
        }

        internal string 
        ProgInfo
        {
            get;
            private set;
        }

        internal string 
        ProgDesc   
        {
            get;
            private set;
        }

        internal string 
        ProgPath   
        {
            get;
            private set;
        }

        internal Version 
        ProgVersion 
        {
            get;
            private set;
        }

        internal string 
        ProgLicenceText
        {
            get;
            private set;
        }

        internal string 
        ProgLicenceInfo
        {
            get;
            private set;
        }

        #endregion


        #region Update items...

        /// <summary>
        /// Recomputes all program items and must run before UpdateProgLicence, because that method
        /// depends on ProgState, ProgInfo and ProgVersion set here.
        /// </summary>
        internal void 
        UpdateProgItems()
        {
            Log.Debug(string.Format("{0}...", MethodBase.GetCurrentMethod().Name));

            enumGAppCode aState  = enumGAppCode.Prog_Unkown;
                 
            // Reset first so that a failed probe leaves the plain name, an empty path and no
            // version rather than stale values.
            this.ProgDesc = this.ProgName;
            this.ProgPath = "";
            this.ProgVersion = null;

            if (this.ProgType == null) { aState = enumGAppCode.Prog_NotAvailable; }
            else
            {
                // Falls through three checks in order: unregistered type, no server path in the
                // registry, then a server file that is missing on disk; only after all three pass
                // is the version read.
                ProgPath = GRegistry.GetLocalServer32(ProgID);
                if      (string.IsNullOrEmpty(ProgPath))    { aState = enumGAppCode.Prog_NotRegistered;}      // no local server name found!
                else if (!File.Exists(ProgPath))            { aState = enumGAppCode.Prog_NotFound;}            // GeODin is not accessible!
                else
                {
                    aState = enumGAppCode.Prog_Available;

                    FileVersionInfo aInfo = FileVersionInfo.GetVersionInfo (ProgPath);
                    string aVersion = aInfo.FileVersion.Replace(",", ".");
                    this.ProgVersion = new Version(aVersion);
                    this.ProgState = IsProgSupported ? enumGAppCode.Prog_Supported : enumGAppCode.Prog_NotSupported;

                    FileInfo aFileInfo = new FileInfo(ProgPath);
                    DateTime aDate = aFileInfo.LastWriteTime;
                    // Produces the program name followed by major.minor.build and the executable's
                    // last-write date formatted as dd.MM.yyyy.
                    this.ProgDesc = string.Format("{0} {1}.{2}.{3} ({4})", this.ProgName, this.ProgVersion.Major, this.ProgVersion.Minor, this.ProgVersion.Build, aDate.ToString("dd.MM.yyyy"));
                }
            }
            // Chooses the resource text from the state code and passes ProgDesc as its format
            // argument.
            this.ProgInfo = this.ResxText(aState, this.ProgDesc);
            this.ProgState = aState;

            // update licence state ...
            this.UpdateProgLicence();
        }


        /// <summary>
        /// Fills the licence texts in two stages: a default from the program state, then, when a
        /// COM object can be bound, the licence info and, for supported versions, a has-licence or
        /// has-not-licence message for the ArcGISExtension module.
        /// </summary>
        private void 
        UpdateProgLicence()
        {
            Log.Debug(string.Format("{0}...", MethodBase.GetCurrentMethod().Name));

            object       aProg     = null;
            enumGeODinModul aModul   = enumGeODinModul.ArcGISExtension;
            
            string       aInfo  = string.Empty;
            string       aText  = string.Empty;

            // States below Prog_Supported reuse the availability text; otherwise the not-running
            // text is used until a bound object says more. ProgVersion is only dereferenced on
            // that second branch.
            if (this.ProgState < enumGAppCode.Prog_Supported) { aText = this.ProgInfo; }
            else
            {
                aText = this.ResxText(enumGAppCode.Prog_NotRunning, this.ProgName, this.ProgVersion.Major, this.ProgVersion.Minor);
            }

            // Binding succeeds only when the program is connected or running; if it fails, the
            // licence info stays empty and the default text is kept.
            if (this.BindComObject(ref aProg))
            {
                aInfo = this.RequestLicenceInfo(aProg);

                if (this.IsProgSupported)
                {
                    if (this.RequestHasLicence(aProg, aModul)) 
                    { 
                        aText = this.ResxText(enumGAppCode.Prog_HasLicence, this.ProgName,  this.ProgVersion.Major, this.ProgVersion.Minor, aModul.ToString());
                    }
                    else 
                    { 
                        aText = this.ResxText(enumGAppCode.Prog_HasNotLicence, this.ProgName, this.ProgVersion.Major, this.ProgVersion.Minor, aModul.ToString());
                    }
                }
                // Releases the object only when it was created for this call, leaving a stored
                // Prog untouched.
                this.UnbindComObject(ref aProg);
            }

            this.ProgLicenceInfo = aInfo;
            this.ProgLicenceText = aText;
        }

        /// <summary>
        /// Returns an empty string unless the program is running; versions below 9.0 build the path
        /// from the registry, while 9.0 and later ask the program itself, so 8.5 takes the registry
        /// route and 9.0 the COM route.
        /// </summary>
        internal string 
        ProgGeODinINIPath()
        {
            string aPath = "";

            if (this.IsProgRunning)
            {
                if (this.ProgVersion.CompareTo(new Version("9.0")) < 0) { aPath = this.ProgGeODinINIPath_84(); }
                else { aPath = this.ProgGeODinINIPath_90(); }
            }
            return aPath;
        }

        private string
        ProgGeODinINIPath_90()
        {
            string aPath = "";
            object aProg = null;

            if (this.Prog != null)
            {
                aPath = this.RequestINIFileName(this.Prog);
            }
            else
            {
                // The temporary object is released in the finally block even if the request
                // throws; a null result from CreateComObject yields an empty name.
                aProg = this.CreateComObject();
                try { aPath = this.RequestINIFileName(aProg); }
                finally { this.ReleaseComObject(ref aProg); }
            }
            return aPath;
        }

        private string
        ProgGeODinINIPath_84()
        {
            // Appends "geodin.ini" only when the registry root directory is non-empty, so a
            // missing root yields an empty string rather than a bare file name.
            string aPath = GRegistry.GetRootDir();
            if (!string.IsNullOrEmpty(aPath))
            {
                aPath = Path.Combine(aPath, "geodin.ini");
            }
            return aPath;
        }

        #endregion


        /// <summary>
        /// Builds display lines: the info text, the indented executable path and INI path when each
        /// is non-empty, then a blank separator line.
        /// </summary>
        public List<string>
        InfoRows()
        {
            List<string> aRows = new List<string>();

            aRows.Add(this.ProgInfo);
            if (!string.IsNullOrEmpty(this.ProgPath))
            {
                aRows.Add(string.Format("    {0}", this.ProgPath));
            }

            string aPath = this.ProgGeODinINIPath();
            if (!string.IsNullOrEmpty(aPath))
            {
                aRows.Add(string.Format("    {0}", aPath));
            }

            aRows.Add("");

            return aRows;
        }



        private string 
        ResxText(enumGAppCode code, params object [] args)
        {
            // Resource keys are "gApp_" plus the enum name, so Prog_HasLicence looks up
            // "gApp_Prog_HasLicence".
            return GXtn.ResxText("gApp_" + code, args);
        }


        #region Com handling...

        /// <summary>
        /// Create a instance from the current Add-In programm type.
        /// </summary>
        /// <returns>– com object. Else if failed, <c>null</c>.</returns>
        private object 
        CreateComObject()
        {
            object aComObj = null;

            if (this.ProgType != null)
            {
                aComObj = Activator.CreateInstance (ProgType);
            }
            return aComObj;
        }

        /// <summary>
        /// Release the specific COM object.
        /// </summary>
        /// <param name="comObj"></param>
        private void 
        ReleaseComObject (ref object comObj)
        {
            // Calls Marshal.ReleaseComObject until the returned count reaches zero, so every
            // runtime reference to the object goes at once; the caller's variable is nulled in all
            // cases.
            UInt32 aCount = 0;

            if (comObj != null) 
            { 
                do { aCount = (UInt32)Marshal.ReleaseComObject (comObj); }
                while (aCount > 0);
            }
            comObj = null;
        }

        /// <summary>
        /// Try to find a member with the specified name by type information from the com object.
        /// </summary>
        /// <param name="comObj"></param>
        /// <param name="name"></param>
        /// <returns>– <c>true</c>: <paramref name="name"/> is a member of the com object. Else <c>false</c>.</returns>
         private bool 
        TryComMember (object comObj, string name)
        {
            return GetComMember(comObj, name).Length != 0;
        }


        /// <summary>
        /// Bind the current instance to COM object.
        /// </summary>
        /// <param name="comObj"></param>
        /// <returns>- ‹comObj› is <c>true</c>: Camobj is bound. Else <c>false</c>.</returns>
        private bool
        BindComObject(ref object comObj)
        {
            comObj = null;

            // Prefers the held object; otherwise a new instance is created only when the program
            // is already running.
            if      (this.IsProgConnected)  { comObj = this.Prog;}
            else if (this.IsProgRunning)    { comObj = this.CreateComObject();}

            return comObj != null;
        }


        /// <summary>
        /// Unbind the current instance and release the COM object.
        /// </summary>
        /// <param name="comObj"></param>
        private void 
        UnbindComObject(ref object comObj)
        {
            // The connected check must match the one used when binding, so a shared Prog is only
            // dereferenced here while a temporary object is fully released.
            if (this.IsProgConnected) { comObj = null;}
            else     { this.ReleaseComObject(ref comObj); }
        }


        /// <summary>
        /// Get member info from the type of the specified COM object.
        /// </summary>
        /// <param name="comObj"></param>
        /// <param name="name"></param>
        /// <returns>– Field info of type<paramref name="name"/>. Else length is 0.</returns>
        private MemberInfo[] 
        GetComMember(object comObj, string name)
        {
            // Throws ArgumentException for objects without IDispatch and returns an empty array
            // when no type information is available, so TryComMember reports false in that case.
            if (!DispatchUtility.ImplementsIDispatch(comObj))
                throw new ArgumentException("Object <comObj>  doesno't implement IDispatch.");

            Type aType = DispatchUtility.GetType(comObj, false);

            MemberInfo [] aArray;

            if (aType == null)
            {
                aArray = new MemberInfo[0];
            }
            else
            {
                aArray = aType.GetMember(name);
            }

            return aArray;
        }

        #endregion


        #region Com request methods...

        public string ComExceptionMsg
        {
            get;
            private set;
        }

        public int ComExceptionVal
        {
            get;
            private set;
        }



        private string 
        RequestExceptionMsg(int aComExceptionVal = -1)
        {
            return this.RequestExceptionMsg(this.Prog, aComExceptionVal);
        }

        private string 
        RequestExceptionMsg(object comObj, int aComExceptionVal = -1)
        {
            string anInfo;

            // Maps a code to text and also stores it in ComExceptionMsg; code 0 gives an empty
            // message.
            switch (aComExceptionVal)
            {
                case (int)enumComExceptionValue.ProgAppNotConnected:
                    anInfo = this.ProgID + " is not connected!";
                    break;

                case (int)enumComExceptionValue.QueryNotFound:
                    anInfo = "Query does not exist in the GeODin database!";
                    break;

                case (int)enumComExceptionValue.QueryNotOK:
                    anInfo = "Query definition is not supported for GIS!";
                    break;

                case 0:
                    anInfo = "";
                    break;

                // -254 defers to the program's own message, read from the passed object.
                case -254:
                    anInfo = Convert.ToString(this.ProgType.InvokeMember("ExceptionMsg", System.Reflection.BindingFlags.GetProperty, null, comObj, null));
                    break;

                default:
                    anInfo = "Unkown exception value!";
                    break;
            }
            this.ComExceptionMsg = anInfo;

            return anInfo;
        }

        private int 
        RequestExceptionVal()
        {
            return this.RequestExceptionVal(this.Prog);
        }

        private int 
        RequestExceptionVal(object comObj)
        {
            return (int)this.ProgType.InvokeMember("ExceptionValue", BindingFlags.GetProperty, null, comObj, null);
        }

        private object 
        RequestSysInfo(string param)
        {
            return this.RequestSysInfo(this.Prog, param);
        }

        private object 
        RequestSysInfo(object comObj, string param)
        {
            string aQuery = "SysInfo";
            this.GetComMember(comObj, aQuery);

            object aReturn;
            // When SysInfo is missing, -9 is returned and logged; callers tell this apart from a
            // real answer by its int type.
            if (!this.TryComMember(comObj, aQuery))
            {
                aReturn = -9;
                Log.Error(GXtn.LogMsgWithCaller(3, MethodBase.GetCurrentMethod().Name, this.ResxText(enumGAppCode.COM_Member_NotSupported, this.ProgName, this.ProgVersion, aQuery)));
            }
            else
            {
                object[] args = new object[1];
                args[0] = param;

                // The single string parameter selects which system value SysInfo returns.
                aReturn = this.ProgType.InvokeMember(aQuery, BindingFlags.InvokeMethod, null, comObj, args);
            }
            return aReturn;
        }


        /// <summary>
        /// Request the ini-file name from com object.
        /// </summary>
        /// <param name="comObj">– com object.</param>
        /// <returns>– ini-file name from com object.</returns>
        private string 
        RequestINIFileName(object comObj)
        {
            string method = "GeODinINIFileName";

            string aName;

            if (comObj == null) { aName = ""; }
            else
            {
                object aObj = this.RequestSysInfo(comObj, method);
                // Any int result counts as a failure code, -9 included, and turns into an empty
                // name plus an error log entry.
                if (aObj is int)
                {
                    int aVal = (int)aObj;
                    aName = "";
                    Log.Error(string.Format("Catch {1}{0}{2}", GxEnv.LogMsgNewLine, "COM-Exception", string.Format("COM-Request {0} failed with code {1}", method, aVal)));
                }
                else
                {
                    aName = (string)aObj;
                }
            }

            return aName;
        }

        private bool 
        RequestHasLicence(enumGeODinModul ModulID)
        {
            return this.RequestHasLicence(this.Prog, ModulID);
        }


        private bool
        RequestHasLicence(object comObj, enumGeODinModul ModulID)
        {
            Log.Debug(string.Format("{0}...", MethodBase.GetCurrentMethod().Name));

            string aQuery = "HasLicence";
            object aReturn;

            if (comObj == null)
            {
                // Without an object the answer is false and the not-connected code is recorded, so
                // the following message lookup never touches the COM object.
                aReturn = false;
                this.ComExceptionVal = (int)enumComExceptionValue.ProgAppNotConnected;
            }
            else
            {
                object[] args = new object[1];
                args[0] = ModulID;
                aReturn = this.ProgType.InvokeMember(aQuery, BindingFlags.InvokeMethod, null, comObj, args);

                // The program's exception value is read right after the call so it belongs to this
                // request.
                this.ComExceptionVal = this.RequestExceptionVal(comObj);
            }

            this.ComExceptionMsg = this.RequestExceptionMsg(comObj, this.ComExceptionVal);

            return Convert.ToBoolean(aReturn);
        }


        private string 
        RequestLicenceInfo(object comObj)
        {
            Log.Debug(string.Format("{0}...", MethodBase.GetCurrentMethod().Name));

            string aQuery = "LicenceInfo";
            object aReturn;
            object[] args = null;

            if (comObj == null)
            {
                aReturn = "";
                this.ComExceptionVal = (int)enumComExceptionValue.ProgAppNotConnected;
            }
            else
            {
                // Read as a property with no arguments; the result is converted to a string, and a
                // null return becomes an empty string.
                aReturn = this.ProgType.InvokeMember(aQuery, BindingFlags.GetProperty, null, comObj, args);

                this.ComExceptionVal = this.RequestExceptionVal(comObj);
            }

            this.ComExceptionMsg = this.RequestExceptionMsg(comObj, this.ComExceptionVal);

            return Convert.ToString (aReturn);
        }

        #endregion

    }//class
}//namespace
