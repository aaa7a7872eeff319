/*
 * Declares a class with no state or behavior beyond its parameterless constructor.
 */
using Branelor.DeviceTools;

namespace JaldeVia
{
	public class DataSourceDigOutHelper
	{
		public DataSourceDigOutHelper()
		{
		}
	}
}
