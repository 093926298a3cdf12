/*
 * Reads and toggles the TouchGate registry value under HKLM Software\Microsoft\Wisp\Touch, where 1
 * is shown as enabled and 0 as disabled. The constructor opens the key and shows a button matching
 * the current value. ENABLE or DISABLE writes the opposite value, reads it back and marks a change
 * pending. RESTART starts a forced reboot and marks the change applied. UNDO inverts the value,
 * clears the pending flag and rechecks it. Closing the window, or finalizing it, inverts a pending
 * change that was never applied, using the shared key and the two flags.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Security;
using System.Windows;
using Microsoft.Win32;

namespace ToggleTouch
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        /// <summary>
        /// Opened writable at start and again on UNDO, and used by every handler, the revert on close
        /// and the finalizer; null when the key is missing or cannot be opened.
        /// </summary>
        private RegistryKey m_touchRegKey;
        /// <summary>
        /// Set by RESTART and after a revert; once true, RevertChangesBack returns at once, so a
        /// value is not reverted while a reboot is coming, nor inverted twice by OnClosing and then
        /// the finalizer.
        /// </summary>
        private bool m_isChangesApplied;
        /// <summary>
        /// True from a confirmed ENABLE or DISABLE write until UNDO; only while it is true does a
        /// revert write anything.
        /// </summary>
        private bool m_hasPendingChange;

        public MainWindow()
        {
            InitializeComponent();

            // Fills the status text and shows at most one of the two toggle buttons, matching the
            // stored value.
            TouchIsEnabledCheck();
        }

        /// <summary>
        /// Check if touch is enabled
        /// </summary>
        private void TouchIsEnabledCheck()
        {
            // UNDO calls this again, so the handle opened before is closed first.
            m_touchRegKey?.Close();
            try
            {
                m_touchRegKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Wisp\Touch\", true);
            }
            catch (SecurityException)
            {
                // Without administrator rights the writable open is refused: no key, so the
                // default message below is shown.
                m_touchRegKey = null;
            }

            int? touchIsEnabled = null;
            // With no key this is null as well, so the default case below is chosen.
            var touchGate = m_touchRegKey?.GetValue("TouchGate");

            if (touchGate != null)
                touchIsEnabled = (int)touchGate;

            // Only 1 and 0 are known; a missing value or another number, such as 2, shows the
            // error text and neither toggle button.
            switch (touchIsEnabled)
            {
                case 1:
                    TouchStateBlock.Text = "TOUCH IS ENABLED";
                    DisbableButton.Visibility = Visibility.Visible;
                    break;

                case 0:
                    TouchStateBlock.Text = "TOUCH IS DISABLED";
                    EnableButton.Visibility = Visibility.Visible;
                    break;

                default:
                    TouchStateBlock.Text =
                        "RETRIEVING INFORMATION IS HAVING SOME PROBLEMS AND ERRORS";
                    break;
            }
        }

        private void EnableButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The value is read back to confirm the write; only a confirmed 1 marks the change
            // pending and offers UNDO and RESTART.
            m_touchRegKey.SetValue("TouchGate", 1);
            if ((int)m_touchRegKey.GetValue("TouchGate") == 1)
            {
                m_hasPendingChange = true;
                TouchStateBlock.Text = "SUCCESS. RESTART TO APPLY CHANGE";
                UndoButton.Visibility = Visibility.Visible;
                RestartButton.Visibility = Visibility.Visible;
                EnableButton.Visibility = Visibility.Hidden;
            }
            else
                TouchStateBlock.Text = "SOMETHING WENT WRONG, NOT SURE WHAT EXA";
        }

        private void DisbableButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Same as enabling, with 0 written and confirmed.
            m_touchRegKey.SetValue("TouchGate", 0);
            if ((int)m_touchRegKey.GetValue("TouchGate") == 0)
            {
                m_hasPendingChange = true;
                TouchStateBlock.Text = "SUCCESS. RESTART TO APPLY CHANGE";
                UndoButton.Visibility = Visibility.Visible;
                RestartButton.Visibility = Visibility.Visible;
                DisbableButton.Visibility = Visibility.Hidden;
            }
            else
                TouchStateBlock.Text = "SOMETHING WENT WRONG, NOT SURE WHAT EXA";
        }

        private void RestartButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Set before the reboot starts, so closing the window during the countdown keeps the
            // new value.
            m_isChangesApplied = true;

            // Runs shutdown in a hidden cmd window, forcing programs closed (-f) and restarting
            // (-r) after 5 seconds (-t 5).
            var startInfo = new ProcessStartInfo
            {
                WindowStyle = ProcessWindowStyle.Hidden,
                FileName = "cmd",
                Arguments = "/C shutdown -f -r -t 5"
            };

            Process.Start(startInfo);
        }

        private void UndoButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Inverts whatever is stored now: after ENABLE stored 1, this writes 0 back.
            if ((int)m_touchRegKey.GetValue("TouchGate") == 0)
            {
                m_touchRegKey.SetValue("TouchGate", 1);
                if ((int)m_touchRegKey.GetValue("TouchGate") == 1)
                    TouchStateBlock.Text = "SUCCESSFULLY UNDID";
            }
            else if ((int)m_touchRegKey.GetValue("TouchGate") == 1)
            {
                m_touchRegKey.SetValue("TouchGate", 0);
                if ((int)m_touchRegKey.GetValue("TouchGate") == 0)
                    TouchStateBlock.Text = "SUCCESSFULLY UNDID";
            }
            else
            {
                TouchStateBlock.Text = "SOMETHING WENT WRONG, PROBABLY SOMETHING IS NOT RESPONDING";
            }

            // Cleared whatever the branch above did, so a later close does not invert the value
            // again.
            m_hasPendingChange = false;

            UndoButton.Visibility = Visibility.Hidden;
            RestartButton.Visibility = Visibility.Hidden;

            // Reopens the key and redraws the text and toggle button for the value now stored.
            TouchIsEnabledCheck();
        }

        private void RevertChangesBack()
        {
            if (m_isChangesApplied)
                return;

            // Nothing was changed, or no key was opened, so there is nothing to undo.
            if (!m_hasPendingChange || m_touchRegKey == null)
                return;

            // The value is read back and inverted rather than restored from a saved copy; this
            // gives back the value from before the change only because one change at most is
            // pending.
            if ((int)m_touchRegKey.GetValue("TouchGate") == 0)
                m_touchRegKey.SetValue("TouchGate", 1);
            else if ((int)m_touchRegKey.GetValue("TouchGate") == 1)
                m_touchRegKey.SetValue("TouchGate", 0);

            m_isChangesApplied = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            RevertChangesBack();

            base.OnClosing(e);
        }

        ~MainWindow()
        {
            // Without a key nothing was changed and there is no handle to close.
            if (m_touchRegKey == null)
                return;

            RevertChangesBack();
            // Closed after the revert, which still needs the open key.
            m_touchRegKey.Close();
        }
    }
}
