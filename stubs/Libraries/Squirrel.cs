// Stand-in for the Squirrel.Windows installer and updater (not served here): reads the RELEASES file at the
// update location, and hands the install, update, uninstall and first-run arguments to the app's handlers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Squirrel
{
    public class ReleaseEntry
    {
        public Version Version { get; set; }
    }

    public class UpdateInfo
    {
        public List<ReleaseEntry> ReleasesToApply { get; set; }
    }

    public class UpdateManager : IDisposable
    {
        private readonly string urlOrPath;

        public UpdateManager(string urlOrPath)
        {
            this.urlOrPath = urlOrPath;
        }

        private static string Shortcut => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location) + ".url");

        public async Task<UpdateInfo> CheckForUpdate()
        {
            string releases;
            using (var client = new WebClient())
            {
                releases = await client.DownloadStringTaskAsync(new Uri(new Uri(urlOrPath), "RELEASES"));
            }
            var current = Assembly.GetEntryAssembly().GetName().Version;
            return new UpdateInfo
            {
                ReleasesToApply = releases.Split('\n')
                    .Select(line => Regex.Match(line, @"^\S+\s+\S+-(?<version>\d+(\.\d+)+)-full\.nupkg"))
                    .Where(m => m.Success)
                    .Select(m => new ReleaseEntry { Version = new Version(m.Groups["version"].Value) })
                    .Where(r => r.Version > current)
                    .ToList()
            };
        }

        public Task DownloadReleases(IEnumerable<ReleaseEntry> releases, Action<int> progress)
        {
            // Nothing is downloaded here and progress jumps straight to 100, unlike Squirrel,
            // which fetches the release packages.
            progress(100);
            return Task.CompletedTask;
        }

        public Task ApplyReleases(UpdateInfo updateInfo, Action<int> progress)
        {
            // Nothing is installed here, unlike Squirrel, which applies the downloaded releases as
            // a new app version.
            progress(100);
            return Task.CompletedTask;
        }

        public void CreateShortcutForThisExe()
        {
            // Writes a single .url shortcut on the desktop, whereas Squirrel creates .lnk
            // shortcuts on the desktop and in the Start menu.
            File.WriteAllText(Shortcut, "[InternetShortcut]\r\nURL=" + new Uri(Assembly.GetEntryAssembly().Location).AbsoluteUri + "\r\n");
        }

        public void RemoveShortcutForThisExe()
        {
            File.Delete(Shortcut);
        }

        public void Dispose()
        {
        }
    }

    public static class SquirrelAwareApp
    {
        public static void HandleEvents(Action<Version> onInitialInstall = null, Action<Version> onAppUpdate = null,
            Action<Version> onAppUninstall = null, Action onFirstRun = null)
        {
            var args = Environment.GetCommandLineArgs();
            var version = args.Length > 2 ? new Version(args[2]) : null;
            var handlers = new Dictionary<string, Action<Version>>
            {
                { "--squirrel-install", onInitialInstall },
                { "--squirrel-updated", onAppUpdate },
                { "--squirrel-uninstall", onAppUninstall }
            };

            if (args.Length > 1 && handlers.TryGetValue(args[1], out var handler))
            {
                handler?.Invoke(version);
                Environment.Exit(0);
            }
            if (args.Length > 1 && args[1] == "--squirrel-firstrun")
            {
                onFirstRun?.Invoke();
            }
        }
    }
}
