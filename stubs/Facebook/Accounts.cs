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
        [JsonProperty("id")] public string Id;
        [JsonProperty("name")] public string Name;
        [JsonProperty("picture")] public string Picture;

        /// <summary>Full path of the picture PNG, set when the file is read.</summary>
        [JsonIgnore] public string PicturePath;

        /// <summary>The picture as a file:// URL (what the engine's WWW loads).</summary>
        [JsonIgnore] public string PictureUrl { get { return PicturePath == null ? null : "file://" + PicturePath; } }
    }

    internal static class FakeAccounts
    {
        public const string PathSetting = "FB_ACCOUNTS";

        public static string FilePath
        {
            get
            {
                string fromSetting = Environment.GetEnvironmentVariable(PathSetting);
                if (!string.IsNullOrEmpty(fromSetting))
                    return Path.GetFullPath(fromSetting);
                return Path.Combine(AppContext.BaseDirectory, "Facebook", "accounts.json");
            }
        }

        /// <summary>
        /// Reads the file anew (so a changed setting or file counts at once). Null with no file; throws
        /// <see cref="FormatException"/> when the file is not a list of accounts.
        /// </summary>
        public static List<FakeAccount> Read(out string path)
        {
            path = FilePath;
            if (!File.Exists(path))
                return null;
            List<FakeAccount> accounts;
            try
            {
                accounts = JsonConvert.DeserializeObject<List<FakeAccount>>(File.ReadAllText(path));
            }
            catch (JsonException e)
            {
                throw new FormatException("accounts file " + path + " is not a list of accounts: " + e.Message, e);
            }
            accounts = accounts ?? new List<FakeAccount>();
            string dir = Path.GetDirectoryName(path);
            foreach (FakeAccount account in accounts)
            {
                if (account == null || string.IsNullOrEmpty(account.Id))
                    throw new FormatException("accounts file " + path + " has an account without an id");
                if (!string.IsNullOrEmpty(account.Picture))
                    account.PicturePath = Path.GetFullPath(Path.Combine(dir, account.Picture));
            }
            accounts.RemoveAll(a => a == null);
            return accounts;
        }

        /// <summary>The listed account with this id, or null (also when there is no file).</summary>
        public static FakeAccount Find(string id)
        {
            string path;
            List<FakeAccount> accounts = Read(out path);
            if (accounts == null)
                return null;
            return accounts.Find(a => a.Id == id);
        }
    }
}
