// Stand-in for the BusinessFitness.AutoUpdate package (not served by NuGet). The feed at versionPath
// (a file: or http: URI) holds one file per track: its first line is the newest version, its second
// the installer, relative to the feed. When that version is newer than the assembly's, the installer
// is downloaded into the temp install path and started; the installers in stubs/update-feed are shell
// scripts, so it is started with /bin/sh.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Serilog;

namespace BusinessFitness.AutoUpdate
{
    public class UpdaterClient : IDisposable
    {
        private readonly ILogger _logger = Log.ForContext<UpdaterClient>();
        private readonly WebClient _webClient = new WebClient();
        private readonly Version _installedVersion;
        private readonly Uri _trackUri;
        private readonly string _installerArguments;
        private readonly string _tempInstallPath;

        /// <summary>
        /// The last two arguments are not used by this stand-in.
        /// </summary>
        public UpdaterClient(Assembly assembly, string versionPath, string track, string installerArguments,
            string tempInstallPath, string logPath, int instances)
        {
            _installedVersion = assembly.GetName().Version;
            _trackUri = new Uri(new Uri(versionPath), track);
            _installerArguments = installerArguments;
            _tempInstallPath = string.IsNullOrEmpty(tempInstallPath) ? Path.GetTempPath() : tempInstallPath;
        }

        /// <summary>
        /// Failures are logged, never thrown, because the caller is an async void event handler.
        /// </summary>
        public async Task PerformUpdateAsync()
        {
            try
            {
                await UpdateAsync();
            }
            catch (Exception ex)
            {
                _logger.Warning(ex, "Update check against {Feed} failed", _trackUri);
            }
        }

        private async Task UpdateAsync()
        {
            var feed = (await _webClient.DownloadStringTaskAsync(_trackUri))
                .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(l => l.Trim()).ToArray();
            var newestVersion = new Version(feed[0]);
            _logger.Information("Update feed {Feed} offers {NewestVersion}; installed is {InstalledVersion}", _trackUri, newestVersion, _installedVersion);
            if (newestVersion <= _installedVersion)
            {
                _logger.Information("No update needed");
                return;
            }

            var installerUri = new Uri(_trackUri, feed[1]);
            Directory.CreateDirectory(_tempInstallPath);
            var installerPath = Path.Combine(_tempInstallPath, Path.GetFileName(installerUri.LocalPath));
            await _webClient.DownloadFileTaskAsync(installerUri, installerPath);
            Process.Start(new ProcessStartInfo("/bin/sh", $"\"{installerPath}\" {_installerArguments}") { UseShellExecute = false });
            _logger.Information("Downloaded the installer {Installer} to {InstallerPath} and started it", installerUri, installerPath);
        }

        public void Dispose() => _webClient.Dispose();
    }
}
