/*
 * Entry point: writes browser emulation registry values for this executable, then runs Form1 with
 * the first command-line argument as the taps URI, or a default when no argument is given. The
 * registry step runs before any form exists, so the values are in place when Form1 creates its
 * browser control.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TapsRunTime
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            SetBrowserEmulationMode();

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string tapsUri = "taps://ballot.example/vote";

            // Only args[0] is used. An empty argument is passed on as it is, and Form1 replaces it
            // with its default.
            if (args != null && args.Length > 0)
            {
                tapsUri = args[0];
            }

            Application.Run(new Form1(tapsUri));
        }

        /// <summary>
        /// CreateSubKey opens or creates the key under the current user. The same DWORD is written
        /// under the fixed exe name, the vshost name and the name the process actually runs as. Any
        /// failure only shows a warning, and startup continues.
        /// </summary>
        private static void SetBrowserEmulationMode()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(
                    @"Software\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION"))
                {
                    if (key == null)
                    {
                        return;
                    }

                    key.SetValue(
                        "TapsRunTime.exe",
                        11001,
                        RegistryValueKind.DWord);

                    key.SetValue(
                        "TapsRunTime.vshost.exe",
                        11001,
                        RegistryValueKind.DWord);

                    string executableName = Path.GetFileName(
                        Application.ExecutablePath);

                    if (!string.IsNullOrWhiteSpace(executableName))
                    {
                        key.SetValue(
                            executableName,
                            11001,
                            RegistryValueKind.DWord);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Unable to configure browser compatibility mode.\r\n\r\n" + ex.Message,
                    "TAPS Runtime",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }
    }
}
