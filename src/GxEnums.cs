namespace Drametix.GeODinXtn
{
  /// <summary>
  /// Image codes of the tree items; the number also leads the items' sort key.
  /// The seven stored query kinds are 47..53 (GoQuery.ParsePkgDesc).
  /// </summary>
  public enum enumResxImgCode
  {
    GxQry = 0,
    GoDBGrp = 10,
    GoDBGrpPackage = 11,
    GoDBGrpHidden = 12,
    GoDBCnn = 20,
    GoDBCnnADO = 21,
    GoDBCnnDAC = 22,
    GoPrj = 30,
    GoLnkADC = 40,
    GxQryDEF = 46,
    GxTypALL = 47,
    GxTypLOC = 48,
    GxTypINV = 49,
    GxQryLOC = 50,
    GxQryINV = 51,
    GxQryGLQ = 52,
    GxQryXTN = 53,
    GxTbl = 60,
    GxLyr = 61,
  }

  public enum enumGoItemState
  {
    Normal,
    Opened,
  }

  /// <summary>
  /// Where a database configuration comes from.
  /// </summary>
  public enum enumDBSrc
  {
    UserDataBase,
    SystemDataBase,
    GxPkgDataBase,
  }

  /// <summary>
  /// Connection kinds; the names are the keys in geodin.ini and the registry.
  /// </summary>
  public enum enumDBCnn
  {
    ADOConnection,
    XtnADOConnection,
    FireDACConnection,
  }

  public enum enumDbTyp
  {
    NoValue,
    Unknown,
    MsAccess,
    MsSdf,
    Oracle,
    SQLOLEDB,
    ODBC,
  }

  public enum enumExcLevel : byte
  {
    Primary,
    Error,
    Fatal,
  }

  /// <summary>
  /// Program states; GApplication.ProgState accepts Prog_Available..Prog_Supported, and the
  /// live states Connected and Running rank above Supported.
  /// </summary>
  public enum enumGAppCode
  {
    Prog_Unkown,
    Prog_Available,
    Prog_NotAvailable,
    Prog_NotRegistered,
    Prog_NotFound,
    Prog_NotSupported,
    Prog_Supported,
    Prog_Running,
    Prog_Connected,
    Prog_NotRunning,
    Prog_HasLicence,
    Prog_HasNotLicence,
    COM_Member_NotSupported,
  }

  public enum enumGeODinModul
  {
    ArcGISExtension,
  }

  /// <summary>
  /// Exception values the program reports; 0 means no exception.
  /// </summary>
  public enum enumComExceptionValue
  {
    ProgAppNotConnected = -1,
    QueryNotFound = -2,
    QueryNotOK = -3,
  }

  /// <summary>
  /// "Pro" followed by the host's theme name.
  /// </summary>
  public enum enumGXtnTheme
  {
    ProLight,
    ProDefault,
    ProDark,
    ProHighContrast,
  }

  public enum enumResxTextCode
  {
  }
}
