// Stand-in for the Facebook SDK for Unity (Facebook.Unity): the accounts the sign-in stand-in knows,
// read from a JSON file: a list of { "id", "name", "picture" } where picture is a PNG file name
// relative to the file. The first account is the one that logs in; the others (the computer opponents)
// only answer picture requests. Path: env FB_ACCOUNTS, else Facebook/accounts.json beside the build.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Facebook.Unity
{
    internal sealed class FakeAccount
    {
        public string Id;
        public string Name;
        /// <summary>The picture PNG; a full path once read.</summary>
        public string Picture;
    }

    internal static class FakeAccounts
    {
        /// <summary>Reads the file anew, so a changed setting or file counts at once; null when there is no file.</summary>
        public static List<FakeAccount> Read()
        {
            string path = Environment.GetEnvironmentVariable("FB_ACCOUNTS");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "Facebook", "accounts.json");
            if (!File.Exists(path))
                return null;
            var accounts = JsonConvert.DeserializeObject<List<FakeAccount>>(File.ReadAllText(path));
            string dir = Path.GetDirectoryName(Path.GetFullPath(path));
            foreach (FakeAccount account in accounts)
                account.Picture = Path.GetFullPath(Path.Combine(dir, account.Picture));
            return accounts;
        }

        /// <summary>The listed account with this id, or null (also when there is no file).</summary>
        public static FakeAccount Find(string id)
        {
            List<FakeAccount> accounts = Read();
            return accounts == null ? null : accounts.Find(a => a.Id == id);
        }
    }
}
