/*
 * Holds the updater's data and its core rules: the signed release manifest, the update preferences,
 * version parsing, the daily startup gate, manifest signature, payload hash and download address
 * checks, and the online check of the latest release through GitHub's releases API.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web.Script.Serialization;

namespace MMORPGTycoon2LiveTrainer
{
    /// <summary>
    /// The JSON document that a release publishes beside its payload and signs.
    /// </summary>
    class UpdateManifest
    {
        public Int32 schema;
        public String repository, version, tag, fileName;
        public Int64 size;
        public String sha256, notesDe, notesEn;
    }

    class UpdaterPreferences
    {
        public Boolean checkOnStart = true;
        /// <summary>
        /// Round-trip "o" text of the last check, or null when none was made.
        /// </summary>
        public String lastCheckUtc;
    }

    class AvailableUpdate
    {
        internal UpdateManifest Manifest;
    }

    static class UpdateCore
    {
        internal static readonly JavaScriptSerializer Json = new JavaScriptSerializer();

        /// <summary>
        /// The parts of GitHub's release JSON that Check reads; properties, since only the
        /// serializer sets them.
        /// </summary>
        private sealed class ReleaseAsset
        {
            public String name { get; set; }
            public String url { get; set; }
            public String browser_download_url { get; set; }
        }

        private sealed class Release
        {
            public String tag_name { get; set; }
            public ReleaseAsset[] assets { get; set; }
        }

        internal static Boolean Configured
        {
            get { return Regex.IsMatch(UpdaterConfig.Repository, "^[^/\\s]+/[^/\\s]+$") && !String.IsNullOrEmpty(UpdaterConfig.PublicKey); }
        }

        /// <summary>
        /// Drops a leading "v" and fills missing parts with 0, so "v3.25" equals 3.25.0.0.
        /// </summary>
        internal static Version NormalizeVersion(String text)
        {
            String[] parts = (text.StartsWith("v") ? text.Substring(1) : text).Split('.');
            Int32[] numbers = new Int32[4];
            for (Int32 index = 0; index < parts.Length; index++) numbers[index] = Int32.Parse(parts[index], NumberStyles.None, CultureInfo.InvariantCulture);
            return new Version(numbers[0], numbers[1], numbers[2], numbers[3]);
        }

        /// <summary>
        /// Due once a day; a missing or unreadable stamp counts as due, and a disabled checkOnStart
        /// is never due.
        /// </summary>
        internal static Boolean StartupCheckDue(UpdaterPreferences preferences)
        {
            if (!preferences.checkOnStart) return false;
            DateTime last;
            if (!DateTime.TryParse(preferences.lastCheckUtc, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out last)) return true;
            return DateTime.UtcNow - last.ToUniversalTime() >= TimeSpan.FromDays(1);
        }

        internal static String Hash(byte[] data)
        {
            using (SHA256 sha256 = SHA256.Create())
                return BitConverter.ToString(sha256.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        /// <summary>
        /// Checks the RSA SHA-256 signature over the exact bytes before reading them, then that the
        /// manifest belongs to this repository and tag and names a bare file. Any failure throws.
        /// </summary>
        internal static UpdateManifest VerifyManifest(byte[] manifestBytes, byte[] signature, String publicKeyXml, String repository, String tag)
        {
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
            {
                rsa.PersistKeyInCsp = false;
                rsa.FromXmlString(publicKeyXml);
                if (!rsa.VerifyData(manifestBytes, CryptoConfig.MapNameToOID("SHA256"), signature)) throw new CryptographicException("The manifest signature is not valid.");
            }
            UpdateManifest manifest = Json.Deserialize<UpdateManifest>(Encoding.UTF8.GetString(manifestBytes));
            if (manifest.schema != 1 || manifest.repository != repository || manifest.tag != tag) throw new InvalidDataException("The manifest belongs to another release.");
            // Both separators are tested, since Mono does not treat '\' as one.
            if (manifest.fileName.IndexOfAny(new[] { '/', '\\' }) >= 0 || manifest.fileName == "" || manifest.fileName == "." || manifest.fileName == "..") throw new InvalidDataException("The manifest names no bare file.");
            return manifest;
        }

        internal static void VerifyPayload(byte[] payload, UpdateManifest manifest)
        {
            if (payload.LongLength != manifest.size || Hash(payload) != manifest.sha256) throw new InvalidDataException("The download does not match the signed manifest.");
        }

        /// <summary>
        /// Accepts only the release's own download address on GitHub; AbsoluteUri keeps the
        /// scheme, user info, host, a port other than the default, query and fragment.
        /// </summary>
        internal static void ValidateAssetUrl(String url, String repository, String tag, String fileName)
        {
            Uri expected = new Uri("https://github.com/" + repository + "/releases/download/" + tag + "/" + fileName);
            if (new Uri(url).AbsoluteUri != expected.AbsoluteUri) throw new InvalidDataException("The download address is not the release's own: " + url);
        }

        /// <summary>
        /// Returns the verified newer release, or null when the latest one is not newer than this
        /// program. TRAINER_GITHUB_API, when set, replaces GitHub's API address.
        /// </summary>
        internal static AvailableUpdate Check(CancellationToken cancellationToken)
        {
            String api = Environment.GetEnvironmentVariable("TRAINER_GITHUB_API") ?? "https://api.github.com";
            Release release = Json.Deserialize<Release>(Encoding.UTF8.GetString(Download(api + "/repos/" + UpdaterConfig.Repository + "/releases/latest", "application/vnd.github+json", cancellationToken)));
            if (NormalizeVersion(release.tag_name) <= Assembly.GetExecutingAssembly().GetName().Version) return null;
            // First throws when the release has no asset of that name.
            Func<String, ReleaseAsset> asset = name => release.assets.First(item => item.name == name);
            byte[] manifestBytes = Download(asset("manifest.json").url, "application/octet-stream", cancellationToken);
            byte[] signature = Download(asset("manifest.json.sig").url, "application/octet-stream", cancellationToken);
            UpdateManifest manifest = VerifyManifest(manifestBytes, signature, UpdaterConfig.PublicKey, UpdaterConfig.Repository, release.tag_name);
            ValidateAssetUrl(asset(manifest.fileName).browser_download_url, UpdaterConfig.Repository, release.tag_name, manifest.fileName);
            return new AvailableUpdate { Manifest = manifest };
        }

        private static byte[] Download(String url, String accept, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using (WebClient client = new WebClient())
            {
                client.Headers[HttpRequestHeader.UserAgent] = "trainer-updater";
                client.Headers[HttpRequestHeader.Accept] = accept;
                return client.DownloadData(url);
            }
        }
    }
}
