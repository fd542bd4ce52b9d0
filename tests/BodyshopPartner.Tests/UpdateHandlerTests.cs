/*
 * Checks that UpdateHandler.RestoreSettings deletes the last.config backup one folder above the
 * test assembly only after copying it into the per-user settings. The first call is made to fail,
 * and the backup must survive it. After the blocking file is removed, a second call must delete
 * the backup and leave exactly one user.config under the settings folder.
 */
using BodyshopPartner.Utils;
using System;
using System.IO;
using Xunit;

namespace BodyshopPartner.Tests
{
    public class UpdateHandlerTests
    {
        [Fact]
        public void RestoreSettingsKeepsTheBackupUntilItIsCopied()
        {
            var settingsFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            var oldConfig = Path.GetDirectoryName(typeof(UpdateHandler).Assembly.Location) + @"\..\last.config";
            File.WriteAllText(oldConfig, "<configuration />");
            // Mono keeps the per-user settings under XDG_DATA_HOME: a file in its place makes the copy fail.
            File.WriteAllText(settingsFolder, "");
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", settingsFolder);

            UpdateHandler.RestoreSettings();
            Assert.True(File.Exists(oldConfig));

            File.Delete(settingsFolder);
            UpdateHandler.RestoreSettings();
            Assert.False(File.Exists(oldConfig));
            Assert.Single(Directory.GetFiles(settingsFolder, "user.config", SearchOption.AllDirectories));
            Directory.Delete(settingsFolder, true);
        }
    }
}
