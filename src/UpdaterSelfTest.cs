/*
 * Runs an offline self-test of the updater and a separate online release check. Run pushes
 * fixtures through UpdateCore and UpdateInstaller in a fixed order: version parsing, the startup
 * schedule, manifest signatures, payload hashes and download addresses, then file replacement
 * inside a fresh temp folder. Every expectation goes through Check, which numbers it with a shared
 * static counter so that a failure names the expectation that broke. Reject counts an expected
 * exception the same way. Both entry points return 0 on success, or print the exception and return
 * 1.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace MMORPGTycoon2LiveTrainer
{
    static class UpdaterSelfTest
    {
        /// <summary>
        /// Holds the running total of expectations met, which the failure message uses to identify
        /// the one that broke; nothing resets it, so repeated Run calls keep counting upward.
        /// </summary>
        private static int assertions;

        private static void Check(Boolean condition)
        {
            assertions++;
            if (!condition) throw new Exception("Updater assertion " + assertions + " failed.");
        }

        /// <summary>
        /// Any exception type counts as a rejection; if the action returns normally, Check fails
        /// with the next number.
        /// </summary>
        private static void Reject(Action action)
        {
            Boolean rejected = false;
            try { action(); }
            catch { rejected = true; }
            Check(rejected);
        }

        /// <summary>
        /// Uses the network without cancellation; a null result means no newer release, otherwise
        /// the verified manifest's tag is printed.
        /// </summary>
        internal static Int32 CheckRemote()
        {
            try
            {
                AvailableUpdate update = UpdateCore.Check(System.Threading.CancellationToken.None);
                Console.WriteLine(update == null ? "GITHUB_CHECK_OK: no newer published release" : "GITHUB_CHECK_OK: signed " + update.Manifest.tag);
                return 0;
            }
            catch (Exception exception) { Console.Error.WriteLine(exception); return 1; }
        }

        internal static Int32 Run()
        {
            // The "N" format gives 32 hex digits without hyphens, so each run gets its own folder.
            String temp = Path.Combine(Path.GetTempPath(), "JalvirexUpdaterTest-" + Guid.NewGuid().ToString("N"));
            try
            {
                Check(UpdateCore.Configured);
                // This comparison must be numeric, 9 < 10, whereas string order would put "3.10"
                // first.
                Check(UpdateCore.NormalizeVersion("3.9") < UpdateCore.NormalizeVersion("3.10"));
                // Missing parts must become 0, so "3.25" equals 3.25.0.0.
                Check(UpdateCore.NormalizeVersion("3.25") == new Version(3, 25, 0, 0));
                // Default preferences are due, and a disabled checkOnStart wins regardless of
                // date; a check stamped now is not due, while one two days old is.
                Check(UpdateCore.StartupCheckDue(new UpdaterPreferences()));
                Check(!UpdateCore.StartupCheckDue(new UpdaterPreferences { checkOnStart = false }));
                UpdaterPreferences recent = new UpdaterPreferences();
                // The round-trip "o" format keeps the UTC marker, so the stored text parses back
                // to the same instant.
                recent.lastCheckUtc = DateTime.UtcNow.ToString("o");
                Check(!UpdateCore.StartupCheckDue(recent));
                UpdaterPreferences stale = new UpdaterPreferences();
                stale.lastCheckUtc = DateTime.UtcNow.AddDays(-2).ToString("o");
                Check(UpdateCore.StartupCheckDue(stale));

                byte[] payload = Encoding.UTF8.GetBytes("test fixture only");
                UpdateManifest manifest = new UpdateManifest {
                    schema = 1,
                    repository = "Jalvirex-Network/trainer",
                    version = "3.26.0.0",
                    tag = "v3.26",
                    fileName = "LorraTor.26.exe",
                    size = payload.Length,
                    sha256 = UpdateCore.Hash(payload),
                    notesDe = "Änderungen",
                    notesEn = "Changes"
                };
                // Uses a fresh 2048-bit key on every run, and PersistKeyInCsp false keeps it out
                // of the key container once disposed.
                using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048))
                {
                    rsa.PersistKeyInCsp = false;
                    byte[] manifestBytes = Encoding.UTF8.GetBytes(UpdateCore.Json.Serialize(manifest));
                    byte[] signature = rsa.SignData(manifestBytes, CryptoConfig.MapNameToOID("SHA256"));
                    String publicKey = rsa.ToXmlString(false);
                    // A valid signature with matching repository and tag yields the parsed
                    // manifest.
                    Check(UpdateCore.VerifyManifest(manifestBytes, signature, publicKey, "Jalvirex-Network/trainer", "v3.26").notesDe == "Änderungen");
                    // The same correctly signed bytes must still fail when the expected repository
                    // or tag differs, so those fields are compared beyond the signature.
                    Reject(delegate { UpdateCore.VerifyManifest(manifestBytes, signature, publicKey, "attacker/trainer", "v3.26"); });
                    Reject(delegate { UpdateCore.VerifyManifest(manifestBytes, signature, publicKey, "Jalvirex-Network/trainer", "v3.27"); });
                    byte[] changed = (byte[])manifestBytes.Clone();
                    // Flips the low bit of a byte near the end of the JSON text, so the signed
                    // bytes no longer match.
                    changed[changed.Length - 2] ^= 1;
                    Reject(delegate { UpdateCore.VerifyManifest(changed, signature, publicKey, "Jalvirex-Network/trainer", "v3.26"); });
                    // Alters the signature in place; it is reassigned below before any later use.
                    signature[0] ^= 1;
                    Reject(delegate { UpdateCore.VerifyManifest(manifestBytes, signature, publicKey, "Jalvirex-Network/trainer", "v3.26"); });
                    // Even a validly signed manifest must fail when fileName climbs to a parent
                    // directory.
                    manifest.fileName = "../trainer.exe";
                    manifestBytes = Encoding.UTF8.GetBytes(UpdateCore.Json.Serialize(manifest));
                    signature = rsa.SignData(manifestBytes, CryptoConfig.MapNameToOID("SHA256"));
                    Reject(delegate { UpdateCore.VerifyManifest(manifestBytes, signature, publicKey, "Jalvirex-Network/trainer", "v3.26"); });
                    // Restores the name because the payload and URL checks below reuse this
                    // manifest.
                    manifest.fileName = "LorraTor.26.exe";
                }

                UpdateCore.VerifyPayload(payload, manifest);
                // VerifyPayload returns nothing, so its success is counted here by hand.
                assertions++;
                // Has the wrong length: 2 bytes against the 17 of "test fixture only".
                Reject(delegate { UpdateCore.VerifyPayload(new Byte[2], manifest); });
                byte[] corrupt = (byte[])payload.Clone();
                corrupt[0] ^= 1;
                // Same length with one bit changed, so only the hash comparison can catch it.
                Reject(delegate { UpdateCore.VerifyPayload(corrupt, manifest); });

                String url = "https://github.com/Jalvirex-Network/trainer/releases/download/v3.26/" + manifest.fileName;
                UpdateCore.ValidateAssetUrl(url, "Jalvirex-Network/trainer", manifest.tag, manifest.fileName);
                assertions++;
                // Each variant differs from the valid address in exactly one respect: scheme,
                // host, query, fragment, tag, port or user info.
                String[] unsafeUrls = new String[] {
                    url.Replace("https:", "http:"),
                    url.Replace("github.com", "example.com"),
                    url + "?x=1",
                    url + "#x",
                    url.Replace("v3.26/", "v3.27/"),
                    url.Replace("github.com/", "github.com:444/"),
                    url.Replace("github.com/", "user@github.com/")
                };
                foreach (String unsafeUrl in unsafeUrls) Reject(delegate { UpdateCore.ValidateAssetUrl(unsafeUrl, "Jalvirex-Network/trainer", manifest.tag, manifest.fileName); });
                // The shared temp directory must be refused as an install location.
                Reject(delegate { UpdateInstaller.ValidateDirectory(Path.GetTempPath()); });
                // An argument containing a double quote must be refused rather than quoted.
                Reject(delegate { UpdateInstaller.Quote("bad\"argument"); });

                Directory.CreateDirectory(temp);
                String target = Path.Combine(temp, "target.exe");
                String staged = Path.Combine(temp, "staged.exe");
                String backup = Path.Combine(temp, "backup.exe");
                File.WriteAllText(target, "old");
                File.WriteAllText(staged, "new");
                // Expected result: target holds the staged content and the previous content moves
                // to backup.
                UpdateInstaller.ReplaceWithBackup(staged, target, backup);
                Check(File.ReadAllText(target) == "new" && File.ReadAllText(backup) == "old");
                File.WriteAllText(staged, "third");
                // A backup file already exists here, so the call must throw, and the next check
                // confirms that neither file changed.
                Reject(delegate { UpdateInstaller.ReplaceWithBackup(staged, target, backup); });
                Check(File.ReadAllText(target) == "new" && File.ReadAllText(backup) == "old");
                // File.Replace moves the backup's content over target and consumes the backup
                // file, which shows that a rollback works.
                File.Replace(backup, target, null);
                Check(File.ReadAllText(target) == "old");
                Console.WriteLine("UPDATER_SELF_TEST_OK: " + assertions + " assertions; signatures, corruption, URL restrictions, version ordering, daily gate, atomic backup and restore; no game or network access.");
                return 0;
            }
            catch (Exception exception) { Console.Error.WriteLine(exception); return 1; }
            finally
            {
                // Best-effort cleanup: files may already be gone, and the non-recursive delete
                // only succeeds once the folder is empty.
                foreach (String name in new[] { "target.exe", "staged.exe", "backup.exe" })
                    try { File.Delete(Path.Combine(temp, name)); } catch { }
                try { Directory.Delete(temp, false); } catch { }
            }
        }
    }
}
