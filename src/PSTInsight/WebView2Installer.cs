using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Web.WebView2.Core;

namespace PSTInsight
{
    
    /// <summary>
    /// Provides functionality for installing and checking the availability of the WebView2 Runtime.
    /// </summary>
    public static class WebView2Installer
    {
        private const string WebView2BootstrapperUrl = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";
        private const string InstallerFileName = "MicrosoftEdgeWebview2Setup.exe";

        /// <summary>
        /// Checks if the WebView2 Runtime is available and prompts the user for installation if it's not.
        /// </summary>
        /// <returns>True if WebView2 Runtime is available or successfully installed, false otherwise.</returns>
        public static async Task<bool> EnsureWebView2Runtime()
        {
            try
            {
                // A version string is returned when a runtime is installed, and
                // WebView2RuntimeNotFoundException is thrown when none is. A null or empty version
                // counts as missing but does not start an installation.
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()); // WebView2 Runtime is available
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return await DownloadAndInstallWebView2Runtime();
            }
        }

        /// <summary>
        /// Downloads the WebView2 Runtime installer and automatically installs it silently.
        /// </summary>
        /// <returns>True if the installation was successful, false otherwise.</returns>
        private static async Task<bool> DownloadAndInstallWebView2Runtime()
        {
            // Any answer other than Yes returns false without downloading anything.
            var result = MessageBox.Show(
                "WebView2 Runtime is required for this application to function properly. Do you want to download and install it now?",
                "WebView2 Runtime Required",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }

            // A fixed name in the system temp folder; FileMode.Create below overwrites any earlier
            // copy.
            string installerPath = Path.Combine(Path.GetTempPath(), InstallerFileName);

            try
            {
                // Download the installer
                using (var client = new HttpClient())
                using (var response = await client.GetAsync(WebView2BootstrapperUrl))
                {
                    // A status other than success throws before any file is written, and the error
                    // ends up in the catch below.
                    response.EnsureSuccessStatusCode();
                    using (var fileStream = new FileStream(installerPath, FileMode.Create, FileAccess.Write, FileShare.None))
                    {
                        await response.Content.CopyToAsync(fileStream);
                    }
                }

                // Start the installer silently
                using (var process = Process.Start(installerPath, "/silent /install"))
                {
                    // WaitForExit blocks, so it runs on a pool thread and the UI stays responsive
                    // while the installer runs.
                    await Task.Run(() => process.WaitForExit());

                    if (process.ExitCode == 0)
                    {
                        return true;
                    }
                    else
                    {
                        // A nonzero exit code is turned into an exception so it gets the same
                        // error box as a failed download.
                        throw new Exception($"WebView2 installer exited with code {process.ExitCode}");
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Failed to install WebView2 Runtime: {ex.Message}", "Installation Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            finally
            {
                // Clean up the installer file
                if (File.Exists(installerPath))
                {
                    // Runs only after the installer has exited or failed to start, so the file is
                    // no longer in use. It is deleted whatever the outcome once the download has
                    // started.
                    File.Delete(installerPath);
                }
            }
        }
    }
}
