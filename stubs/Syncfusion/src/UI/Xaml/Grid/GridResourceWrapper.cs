// Stand-in for Syncfusion's GridResourceWrapper (Syncfusion.UI.Xaml.Grid, WPF data grid), which no
// registry serves: keeps the assembly whose resources hold the grid's localized texts.
using System.Reflection;

namespace Syncfusion.UI.Xaml.Grid
{
    public static class GridResourceWrapper
    {
        public static Assembly ResourceAssembly { get; private set; }

        public static void SetResources(Assembly assembly)
        {
            ResourceAssembly = assembly;
        }
    }
}
