/*
 * Code-behind for the main window. On load it starts the local HTTP server on a worker thread,
 * feeding its log lines into HttpLog on the UI thread, then signs in with saved credentials if a
 * username is stored, and finally checks for updates. Its buttons sign in and save credentials on
 * success, start or stop the CIECA folder monitor, and save settings before applying updates.
 * Bound properties are refreshed by calling Changed by hand. Minimizing hides the window, and
 * closing saves settings.
 */
using BodyshopPartner.Properties;
using BodyshopPartner.Utils;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace BodyshopPartner.Views
{
    public partial class Main : Window, INotifyPropertyChanged
    {
        static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        private CIECAMonitor monitor;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> HttpLog { get; } = new ObservableCollection<string>();

        public string SignedInEmail { get; private set; }

        public bool MonitorRunning => monitor != null;

        public bool UpdatesAvailable { get; private set; }

        public Main()
        {
            InitializeComponent();
            Loaded += Main_Loaded;
        }

        private async void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // The task is discarded rather than awaited, so loading continues; Dispatcher.Invoke
            // is needed because the bound ObservableCollection must be changed on the UI thread.
            _ = Task.Run(() => HTTPServer.InitHttpServer(s => Dispatcher.Invoke(() => HttpLog.Add(s))));

            if (!string.IsNullOrEmpty(Settings.Default.Username))
            {
                // The saved password is decrypted here, before SignIn's try block, so an exception
                // from that step is not caught by SignIn.
                await SignIn(Settings.Default.Username, LoginHelpers.DecodePassword(Settings.Default.Password));
            }

            // Runs only after the stored sign-in attempt has finished.
            UpdatesAvailable = await UpdateHandler.AreUpdatesAvailable();
            Changed(nameof(UpdatesAvailable));
        }

        private async Task<bool> SignIn(string email, string password)
        {
            try
            {
                await Auth.Login(email, password);
                // Shows the email that the auth link reports rather than the typed text.
                SignedInEmail = Auth.authlink.User.Email;
                Changed(nameof(SignedInEmail));
                return true;
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Sign-in failed.");
                // Errors become a message box and a false result, which SignIn_Click uses to
                // decide whether to save credentials.
                MessageBox.Show(this, ex.Message, Title);
                return false;
            }
        }

        private async void SignIn_Click(object sender, RoutedEventArgs e)
        {
            if (await SignIn(Email.Text, Password.Password))
            {
                // Credentials are saved only after a successful sign-in.
                LoginHelpers.SaveLoginSettings(Email.Text, Password.SecurePassword);
            }
        }

        private void Monitor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The same button toggles the monitor: when monitor is null, one is created over
                // the configured CIECA folder; otherwise the existing one is disposed and cleared.
                if (monitor == null)
                {
                    monitor = new CIECAMonitor(Settings.Default.CiecaFolder);
                }
                else
                {
                    monitor.Dispose();
                    monitor = null;
                }
                // If the constructor throws, monitor stays null and this line is skipped, so the
                // bound state still reads stopped.
                Changed(nameof(MonitorRunning));
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Unable to start the CIECA monitor.");
                MessageBox.Show(this, ex.Message, Title);
            }
        }

        private async void Update_Click(object sender, RoutedEventArgs e)
        {
            // Settings are saved before the update is applied; App.OnStartup calls
            // UpdateHandler.RestoreSettings on the next start.
            Settings.Default.Save();
            await UpdateHandler.ApplyUpdates(0, 0);
        }

        protected override void OnStateChanged(EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                // Hiding takes the window off the taskbar, and resetting the state to Normal makes
                // it reappear unminimized when shown again.
                Hide();
                WindowState = WindowState.Normal;
            }
            base.OnStateChanged(e);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Setting changes persist only through Save, so edits made this session would be lost
            // without this call.
            Settings.Default.Save();
            base.OnClosed(e);
        }

        private void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}
