/*
 * Stores the project identifier and version code passed on the command line so the update window
 * can read them when it loads.
 */
using System.Windows;

namespace Uploader
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>

    public partial class App : Application
    {
        #region Properties

        public static string App_Identifier { get; set; } = string.Empty;
        public static string App_VersionCode { get; set; } = string.Empty;

        #endregion

        #region Override Methods

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // With any other argument count both stay empty, and the main window then closes
            // without checking for updates.
            if (e.Args.Length == 2)
            {
                App_Identifier = e.Args[0];
                App_VersionCode = e.Args[1];
            }
        }

        #endregion
    }
}
