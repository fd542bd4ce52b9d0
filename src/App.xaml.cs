/*
 * Before WPF's base startup runs, calls the Squirrel-aware setup first and then
 * UpdateHandler.RestoreSettings.
 */
using BodyshopPartner.Utils;
using System.Windows;

namespace BodyshopPartner
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SquirrelAwareHelper.InitializeSquirrelAware();
            UpdateHandler.RestoreSettings();
            base.OnStartup(e);
        }
    }
}
