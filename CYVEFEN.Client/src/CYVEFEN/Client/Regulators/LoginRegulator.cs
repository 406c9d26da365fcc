using System;
using System.IO;
using CYVEFEN.Server;

namespace CYVEFEN.Client.Regulators
{
    /// <summary>
    /// The client's side of the game server: the files it serves (layout, live settings, icons) and the check for a
    /// newer client.
    /// </summary>
    public class LoginRegulator
    {
        /// <summary>This client's version, compared with the newest one the game server names.</summary>
        public const string ClientVersion = "1.0";

        private GameServerStub Server;

        public LoginRegulator(GameServerStub server)
        {
            Server = server;
        }

        /// <summary>A served file as text (UTF-8); null when it is missing or longer than maxBytes.</summary>
        public string PellenorFetchText(string path, int maxBytes)
        {
            var data = PellenorFetchBytes(path, maxBytes);
            if (data == null) return null;
            using (var reader = new StreamReader(new MemoryStream(data))) return reader.ReadToEnd();
        }

        /// <summary>A served file; null when it is missing or longer than maxBytes.</summary>
        public byte[] PellenorFetchBytes(string path, int maxBytes)
        {
            var data = Server.Fetch(path);
            return data == null || data.Length > maxBytes ? null : data;
        }

        /// <summary>
        /// Asks the game server for the newest client: onNewVersion gets its version and update address when it is newer
        /// than this one, otherwise onCurrent is called (when given).
        /// </summary>
        public void PellenorCheckVersionOnly(Action<string, string> onNewVersion, Action onCurrent)
        {
            var latest = Server.LatestVersion();
            Version v;
            if (latest != null && Version.TryParse(latest[0], out v) && v > Version.Parse(ClientVersion)) onNewVersion(latest[0], latest[1]);
            else if (onCurrent != null) onCurrent();
        }
    }
}
