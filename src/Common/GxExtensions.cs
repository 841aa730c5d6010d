using System.Linq;

namespace Drametix.GeODinXtn.Common
{
  public static class GxExtensions
  {
    public static bool In(this enumResxImgCode code, params enumResxImgCode[] codes)
    {
      return codes.Contains(code);
    }

    /// <summary>
    /// True for the seven query kinds a package stores (GxTypALL..GxQryXTN).
    /// </summary>
    public static bool IsGxQuery(this enumResxImgCode code)
    {
      return enumResxImgCode.GxTypALL <= code && code <= enumResxImgCode.GxQryXTN;
    }
  }
}
