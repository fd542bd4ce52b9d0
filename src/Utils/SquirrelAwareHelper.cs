/*
 * Hooks the app into Squirrel's install lifecycle. On first install it reserves an HTTP URL for a
 * local web server and adds a shortcut; on update it adds the shortcut again, and on uninstall it
 * removes it. The UpdateManager built from the update path lives for the whole HandleEvents call,
 * because the callbacks use it for the shortcut work.
 */
using BodyshopPartner.Properties;
using BodyshopPartner.Utils;
using Newtonsoft.Json.Linq;
using Squirrel;
using System;
using System.Diagnostics;
using System.Security.Policy;

namespace BodyshopPartner.Utils
{
    public static class SquirrelAwareHelper
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        public static void InitializeSquirrelAware()
        {

            using (var mgr = new UpdateManager(UpdateHandler.UpdatePath))
            {
                SquirrelAwareApp.HandleEvents(
                  onInitialInstall: v =>
                  {
                      logger.Debug("Installing via Squirrel Aware Helper. ", v);

                      try
                      {
                          logger.Debug("Attempting to add HTTP Exclusion for web-server");
                          var proc = new Process();
                          ProcessStartInfo processInfo = new ProcessStartInfo();
                          processInfo.WindowStyle = ProcessWindowStyle.Hidden;
                          processInfo.FileName = "cmd.exe";
                          // netsh http add urlacl reserves the port 1337 prefix, on any host name,
                          // for every user, so a process without elevation can listen there.
                          processInfo.Arguments = "/c netsh http add urlacl url=http://+:1337/ user=\"Everyone\"";
                          // The runas verb asks Windows for elevation, which netsh needs in order
                          // to change URL reservations.
                          processInfo.Verb = "runas";

                          proc.StartInfo = processInfo;

                          // A true result only means cmd was launched; the outcome of netsh is not
                          // read.
                          if (proc.Start())
                          {
                              logger.Debug("Successfully added exception.");
                          }
                          else
                          {
                              logger.Fatal("Unable to set exception for http port");
                          }
                      }
                      catch (Exception e)
                      {
                          logger.Fatal("Unable to set exception for http port", e.ToString());
                      }
                      
                      mgr.CreateShortcutForThisExe();
                  },
                  onAppUpdate: v =>
                  {
                      mgr.CreateShortcutForThisExe();
                  },
                  onAppUninstall: v =>
                  {
                      mgr.RemoveShortcutForThisExe();
                  },
                  onFirstRun: () =>
                  {
                     logger.Info("We've run for the first time.");
                  });
            }
        }
    }
}
