/*
 * Declares an internal class that has no members.
 */
using System.Windows;

using Drametix.GeODinXtn;

using log4net;

namespace Drametix.GeODinXtn
{
  internal class GxDbProviderSQLite
  {
  }
}
