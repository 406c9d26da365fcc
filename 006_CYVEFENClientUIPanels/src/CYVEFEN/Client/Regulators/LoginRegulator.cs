using System;

namespace CYVEFEN.Client.Regulators
{
    // SKELETON
    public class LoginRegulator
    {
        public string PellenorFetchText(string path, int maxBytes) { return null; }
        public byte[] PellenorFetchBytes(string path, int maxBytes) { return null; }
        public void PellenorCheckVersionOnly(Action<string, string> onNewVersion, Action other) { }
    }
}
