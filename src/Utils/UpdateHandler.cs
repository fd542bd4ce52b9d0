/*
 * Checks for and installs app updates through Squirrel from the fixed UpdatePath. It carries
 * per-user settings across an update by copying the user config file to last.config, one directory
 * above the executable's folder, and back again. ApplyUpdates backs up the settings before
 * downloading and applying releases.
 */
using BodyshopPartner.Properties;
using Newtonsoft.Json;
using NLog;
using Squirrel;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace BodyshopPartner.Utils
{
    public static class UpdateHandler
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        public const string UpdatePath = @"https://updates.example/";

        public static async Task<bool> AreUpdatesAvailable()
        {
            try
            {
                logger.Debug("Checking if updates are available.");

                using (var updateManager = new UpdateManager(UpdatePath))
                {
                    var updateInfo = await updateManager.CheckForUpdate();

                    // A null result and an empty release list both mean no update; any exception
                    // also yields false, so false does not prove the server was reached.
                    if (updateInfo == null || !updateInfo.ReleasesToApply.Any())
                    {
                        logger.Debug("No releases to apply.");
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                logger.Error(exception, "Unable to retrieve updates. ");
                return false;
            }
        }

        public static async Task ApplyUpdates(int DownloadProgress, int InstallProgress)
        {
            try
            {
                // The backup runs first, and its failure only logs a warning, so the update still
                // goes ahead.
                BackupSettings();
            }
            catch (Exception e)
            {
                logger.Warn(e, "Unable to backup settings.");
            }

            using (var updateManager = new UpdateManager(UpdatePath))
            {
                // Update info is fetched again here instead of reusing AreUpdatesAvailable's
                // result; errors from this point propagate to the caller.
                var updateInfo = await updateManager.CheckForUpdate();
                var releases = updateInfo.ReleasesToApply;

                logger.Debug("Applying releases", releases.ToString());

                // Releases are downloaded before they are applied, and each step's progress
                // callback writes into the matching parameter.
                await updateManager.DownloadReleases(releases, progress => DownloadProgress = progress);
                await updateManager.ApplyReleases(updateInfo, progress => InstallProgress = progress);
            }
        }

        public static void BackupSettings()
        {
            // The per-user config path of .NET settings includes the app version, so a new version
            // reads a different file; this fixed copy bridges the two.
            string currConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string oldConfig = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\..\last.config";
            logger.Trace("Backup settings from: {0} to: {1}", currConfig, oldConfig);
            File.Copy(currConfig, oldConfig, true);
        }

        public static void RestoreSettings()
        {
            string currConfig = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            string oldConfig = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\..\last.config";
            // No need to restore if old config is not exists
            if (!File.Exists(oldConfig))
                return;

            // Create folder config if not exists
            try
            {
                // Errors here are ignored; if the folder is still missing, the copy below fails
                // and returns early, leaving the backup for a later try.
                Directory.CreateDirectory(Path.GetDirectoryName(currConfig));
            }
            catch (Exception)
            {
            }

            // Restore last config
            try
            {
                logger.Trace("Restore settings from: {0} to: {1}", oldConfig, currConfig);
                File.Copy(oldConfig, currConfig, true);
            }
            catch (Exception)
            {
                return;
            }

            // Delete last config
            try
            {
                // Deleting the backup makes the restore happen once; if the delete fails, the next
                // call restores it again over the current config.
                File.Delete(oldConfig);
            }
            catch (Exception)
            {
            }
        }
    }
}
