using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace SIMULTAN.AutoUpdate.Client
{
    /// <summary>
    /// Client of the update server, which offers the program and its plugins in several branches (e.g. "stable").
    /// The server is a separate program; its address is a setting of the host program. Nothing is requested until one of
    /// the methods is called.
    /// <para>
    /// Requests (relative to the server address; names and versions are URL-escaped, versions as "major.minor.build"):
    /// branches; {branch}/versions; {branch}/latest; {branch}/download/{version};
    /// {branch}/plugins/{plugin}/versions?app={version}; {branch}/plugins/{plugin}/latest?app={version};
    /// {branch}/plugins/{plugin}/minapp/{version}; {branch}/plugins/{plugin}/download/{version}.
    /// Lists are answered as plain text with one entry per line; single versions as one line, an empty answer meaning
    /// "none"; downloads as zip archive. Errors are answered with an HTTP error status.
    /// </para>
    /// </summary>
    public class UpdateService
    {
        private readonly string serviceUri;

        /// <summary>
        /// Creates a client
        /// </summary>
        /// <param name="serviceUri">Address of the update server</param>
        public UpdateService(string serviceUri)
        {
            if (string.IsNullOrWhiteSpace(serviceUri))
                throw new ArgumentException("The address of the update server is missing", nameof(serviceUri));
            this.serviceUri = serviceUri.TrimEnd('/');
        }

        /// <summary>
        /// Returns the branches the server offers
        /// </summary>
        public async Task<IEnumerable<string>> GetBranches()
        {
            return Lines(await GetText("branches"));
        }

        /// <summary>
        /// Returns all versions of the program in a branch
        /// </summary>
        public async Task<IEnumerable<Version>> GetVersions(string branch)
        {
            return Lines(await GetText(Path(branch, "versions"))).Select(ParseVersion).ToList();
        }

        /// <summary>
        /// Returns the newest version of the program in a branch
        /// </summary>
        /// <returns>The version, or null when the branch holds none</returns>
        public async Task<Version> GetLatest(string branch)
        {
            return SingleVersion(await GetText(Path(branch, "latest")));
        }

        /// <summary>
        /// Returns the newest version of a plugin that works with a version of the program
        /// </summary>
        /// <param name="plugin">The name of the plugin on the server</param>
        /// <param name="applicationVersion">The version of the program</param>
        /// <returns>The version, or null when no version of the plugin works with that program version</returns>
        /// <exception cref="UpdateException">With <see cref="HttpStatusCode.NotFound"/> when the server does not know the plugin</exception>
        public async Task<Version> GetLatestPlugin(string branch, string plugin, Version applicationVersion)
        {
            return SingleVersion(await GetText(Path(branch, "plugins", plugin, "latest") + AppQuery(applicationVersion)));
        }

        /// <summary>
        /// Returns all versions of a plugin that work with a version of the program
        /// </summary>
        /// <param name="plugin">The name of the plugin on the server</param>
        /// <param name="applicationVersion">The version of the program</param>
        public async Task<IEnumerable<Version>> GetPluginsCompatibleVersions(string branch, string plugin, Version applicationVersion)
        {
            return Lines(await GetText(Path(branch, "plugins", plugin, "versions") + AppQuery(applicationVersion))).Select(ParseVersion).ToList();
        }

        /// <summary>
        /// Returns the oldest version of the program a version of a plugin works with
        /// </summary>
        /// <param name="plugin">The name of the plugin on the server</param>
        /// <param name="pluginVersion">The version of the plugin</param>
        /// <returns>The program version, or null when the server does not know it</returns>
        public async Task<Version> GetMinimumApplicationVersion(string branch, string plugin, Version pluginVersion)
        {
            return SingleVersion(await GetText(Path(branch, "plugins", plugin, "minapp", VersionText(pluginVersion))));
        }

        /// <summary>
        /// Downloads a version of the program as zip archive
        /// </summary>
        /// <param name="targetFile">Path of the file to write (it is overwritten)</param>
        /// <param name="progress">Receives the number of bytes downloaded and the total number of bytes</param>
        public Task Download(string branch, Version version, string targetFile, IProgress<(long, long)> progress)
        {
            return DownloadFile(Path(branch, "download", VersionText(version)), targetFile, progress);
        }

        /// <summary>
        /// Downloads a version of a plugin as zip archive
        /// </summary>
        /// <param name="plugin">The name of the plugin on the server</param>
        /// <param name="targetFile">Path of the file to write (it is overwritten)</param>
        /// <param name="progress">Receives the number of bytes downloaded and the total number of bytes</param>
        public Task DownloadPlugin(string branch, string plugin, Version version, string targetFile, IProgress<(long, long)> progress)
        {
            return DownloadFile(Path(branch, "plugins", plugin, "download", VersionText(version)), targetFile, progress);
        }

        #region Requests

        private static string Path(params string[] segments)
        {
            return string.Join("/", segments.Select(x => Uri.EscapeDataString(x ?? string.Empty)));
        }

        private static string AppQuery(Version applicationVersion)
        {
            return applicationVersion == null ? string.Empty : "?app=" + Uri.EscapeDataString(VersionText(applicationVersion));
        }

        private static string VersionText(Version version)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));
            return version.ToString(version.Build < 0 ? 2 : 3);
        }

        private static IEnumerable<string> Lines(string text)
        {
            return text.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).Where(x => x.Length > 0).ToList();
        }

        private static Version SingleVersion(string text)
        {
            var line = Lines(text).FirstOrDefault();
            return line == null ? null : ParseVersion(line);
        }

        private static Version ParseVersion(string text)
        {
            if (!Version.TryParse(text, out var version))
                throw new FormatException(string.Format(CultureInfo.InvariantCulture, "The update server sent an invalid version: {0}", text));
            return version;
        }

        private HttpWebRequest CreateRequest(string relativePath)
        {
            var request = WebRequest.CreateHttp(this.serviceUri + "/" + relativePath);
            request.Method = "GET";
            return request;
        }

        private async Task<HttpWebResponse> GetResponse(string relativePath)
        {
            var request = CreateRequest(relativePath);
            try
            {
                return (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                var status = errorResponse.StatusCode;
                errorResponse.Dispose();
                throw new UpdateException(status, string.Format(CultureInfo.InvariantCulture, "The update server answered {0} ({1}) for {2}",
                    (int)status, status, relativePath), e);
            }
        }

        private async Task<string> GetText(string relativePath)
        {
            using (var response = await GetResponse(relativePath).ConfigureAwait(false))
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        private async Task DownloadFile(string relativePath, string targetFile, IProgress<(long, long)> progress)
        {
            using (var response = await GetResponse(relativePath).ConfigureAwait(false))
            using (var source = response.GetResponseStream())
            using (var target = new FileStream(targetFile, FileMode.Create, FileAccess.Write))
            {
                long total = response.ContentLength;
                long done = 0;
                var buffer = new byte[81920];
                int read;
                progress?.Report((0, Math.Max(total, 0)));
                while ((read = await source.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
                {
                    await target.WriteAsync(buffer, 0, read).ConfigureAwait(false);
                    done += read;
                    // Without a length from the server the bytes read so far are the best known total
                    progress?.Report((done, Math.Max(total, done)));
                }
            }
        }

        #endregion
    }
}
