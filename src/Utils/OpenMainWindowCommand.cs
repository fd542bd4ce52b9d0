/*
 * Command that shows the first open window of type Main and gives it focus. It can always run and
 * does nothing when no such window exists.
 */
using BodyshopPartner.Views;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;

/// <summary>
/// Brings the main window into focus
/// </summary>

namespace BodyshopPartner.Utils
{
    public class OpenMainWindowCommand : ICommand
    {
        public void Execute(Object parameter)
        {
            // Only windows that already exist are searched; no new Main window is created here.
            var mainWindow = Application.Current.Windows.OfType<Main>().FirstOrDefault();
            mainWindow?.Show();

            if (mainWindow == null)
                return;

            mainWindow.Focus();
        }

        public bool CanExecute(Object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged;
    }
}
