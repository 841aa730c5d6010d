/*
 * Declares an internal class with just an empty constructor.
 */
using System.Data.OleDb;

using log4net;

namespace Drametix.GeODinXtn
{
  internal class GxDbProviderOracle
  {
    public GxDbProviderOracle()
	{
    }
  }
}
