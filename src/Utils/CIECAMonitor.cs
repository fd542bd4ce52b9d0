/*
 * Watches one directory, without its subdirectories, for .env files and puts the full path of each
 * one that is created or written to on JobProcessingQueue as a DTO_QueueItem. Every constructor
 * passes its arguments to the base watcher and then calls Init, which sets the filter and notify
 * flags, turns on event raising and attaches the handlers. When the watcher reports an error, it
 * logs it and turns event raising back on so watching continues.
 */
using BodyshopPartner.Models;
using System;
using System.IO;
using NLog;

namespace BodyshopPartner.Utils
{
    public class CIECAMonitor : FileSystemWatcher
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public CIECAMonitor() => Init();

        public CIECAMonitor(String inDirectoryPath) : base(inDirectoryPath)
        {
            Init();
        }

        public CIECAMonitor(String inDirectoryPath, String inFilter) : base(inDirectoryPath, inFilter)
        {
            Init();
        }

        private void Init()
        {
            IncludeSubdirectories = false;
            // Init runs after the base constructor, so this filter replaces any filter passed to
            // the two-argument constructor.
            Filter = "*.env";
            // With LastWrite included, a new file can raise both Created and Changed, so one path
            // may be queued more than once.
            NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            EnableRaisingEvents = true;
            Created += new FileSystemEventHandler(this.Watcher_Created);
            Changed += new FileSystemEventHandler(this.Watcher_Changed);
            Error += new ErrorEventHandler(this.Watcher_Error);
            logger.Debug("CIECA Folder watcher initialized for path: {0}", Path);
        }

        private void Watcher_Error(object sender, ErrorEventArgs e)
        {
            // Turning event raising back on after an error such as an internal buffer overflow
            // resumes watching, but changes missed in the meantime are not reported again.
            logger.Error("CIECA monitor encountered an error. Trying to restart. {0}", e.ToString());
            (sender as FileSystemWatcher).EnableRaisingEvents = true;
        }

        public void Watcher_Created(Object source, FileSystemEventArgs inArgs)
        {
            logger.Trace("New CIECA fileset detected | {0}", inArgs.FullPath, inArgs.ChangeType);
            // Only the path is queued; reading the .env file is left to whatever takes items off
            // JobProcessingQueue.
            JobProcessingQueue.Enqueue(new DTO_QueueItem() { FilePath = inArgs.FullPath });
        }

        public void Watcher_Changed(Object sender, FileSystemEventArgs inArgs)
        {
            logger.Trace("Updated CIECA fileset detected | {0}", inArgs.FullPath);
            JobProcessingQueue.Enqueue(new DTO_QueueItem() { FilePath = inArgs.FullPath });
        }

        public void Watcher_Deleted(Object sender, FileSystemEventArgs inArgs)
        {
        }

        public void Watcher_Renamed(Object sender, RenamedEventArgs inArgs)
        {
        }


        private void InitializeComponent()
        {
            ((System.ComponentModel.ISupportInitialize)(this)).BeginInit();

            this.IncludeSubdirectories = false;
            ((System.ComponentModel.ISupportInitialize)(this)).EndInit();
        }

    }
}
