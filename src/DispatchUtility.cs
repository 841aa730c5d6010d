using System;
using System.Runtime.InteropServices;

namespace Drametix.GeODinXtn
{
  /// <summary>
  /// Type information of late bound COM objects, read through IDispatch.GetTypeInfo.
  /// </summary>
  internal static class DispatchUtility
  {
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("00020400-0000-0000-C000-000000000046")]
    private interface IDispatch
    {
      [PreserveSig]
      int GetTypeInfoCount(out int count);

      [PreserveSig]
      int GetTypeInfo(int index, int lcid, out IntPtr typeInfo);
    }

    public static bool ImplementsIDispatch(object obj)
    {
      return obj is IDispatch;
    }

    /// <summary>
    /// The managed type of the object's first type info, or null when it has none; with
    /// throwIfNotFound an object without type info throws instead.
    /// </summary>
    public static Type GetType(object obj, bool throwIfNotFound)
    {
      Type result = null;
      IDispatch dispatch = obj as IDispatch;
      int count = 0;
      IntPtr typeInfo = IntPtr.Zero;

      if (dispatch != null && dispatch.GetTypeInfoCount(out count) == 0 && count > 0
          && dispatch.GetTypeInfo(0, 0, out typeInfo) == 0 && typeInfo != IntPtr.Zero)
      {
        try { result = Marshal.GetTypeForITypeInfo(typeInfo); }
        finally { Marshal.Release(typeInfo); }
      }

      if (result == null && throwIfNotFound)
      {
        throw new ArgumentException("Object has no IDispatch type information.", "obj");
      }
      return result;
    }
  }
}
