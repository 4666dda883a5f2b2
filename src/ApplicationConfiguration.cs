using System.Windows.Forms;

namespace SmartMixDirector
{
    /// <summary>
    /// On .NET 6 and later a source generator writes this class; on net48 it is written here and
    /// applies the same start-up settings.
    /// </summary>
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
