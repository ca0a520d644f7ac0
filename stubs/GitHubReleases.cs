/*
 * A stand-in for GitHub's releases API, so that the online release check can run without GitHub.
 * "GitHubReleases.exe PORT TAG PAYLOAD" listens on http://127.0.0.1:PORT/ and, for any owner/name,
 * publishes one release TAG with three assets: a manifest.json that describes PAYLOAD, its
 * signature made with release-key.xml, and PAYLOAD itself. It answers the latest release and each
 * asset's bytes, and 404 to anything else.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace GitHubReleasesStandIn
{
    static class GitHubReleases
    {
        static void Main(String[] args)
        {
            String port = args[0], tag = args[1], fileName = Path.GetFileName(args[2]);
            byte[] payload = File.ReadAllBytes(args[2]);
            String sha256;
            using (SHA256 hash = SHA256.Create()) sha256 = BitConverter.ToString(hash.ComputeHash(payload)).Replace("-", "").ToLowerInvariant();
            String key = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "release-key.xml"));
            JavaScriptSerializer json = new JavaScriptSerializer();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                Match match = Regex.Match(context.Request.Url.AbsolutePath, "^/repos/([^/]+/[^/]+)/releases/(latest|assets/([0-2]))$");
                byte[] body = null;
                if (context.Request.HttpMethod == "GET" && match.Success)
                {
                    String repository = match.Groups[1].Value;
                    String[] names = { "manifest.json", "manifest.json.sig", fileName };
                    if (match.Groups[2].Value == "latest")
                    {
                        body = Encoding.UTF8.GetBytes(json.Serialize(new {
                            tag_name = tag,
                            assets = Enumerable.Range(0, 3).Select(id => new {
                                name = names[id],
                                url = "http://127.0.0.1:" + port + "/repos/" + repository + "/releases/assets/" + id,
                                browser_download_url = "https://github.com/" + repository + "/releases/download/" + tag + "/" + names[id]
                            })
                        }));
                    }
                    else
                    {
                        byte[] manifest = Encoding.UTF8.GetBytes(json.Serialize(new { schema = 1, repository, version = tag.TrimStart('v'), tag, fileName, size = payload.LongLength, sha256 }));
                        byte[] signature;
                        using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
                        {
                            rsa.PersistKeyInCsp = false;
                            // The key's parser takes no comment, so the one at the top is skipped.
                            rsa.FromXmlString(key.Substring(key.IndexOf("<RSAKeyValue>")));
                            signature = rsa.SignData(manifest, CryptoConfig.MapNameToOID("SHA256"));
                        }
                        body = new[] { manifest, signature, payload }[Int32.Parse(match.Groups[3].Value)];
                    }
                }
                context.Response.StatusCode = body == null ? 404 : 200;
                if (body != null) context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }
    }
}
