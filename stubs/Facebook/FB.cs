// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, the sign-in and graph calls the game makes.
// Logging in signs in as the first account of the accounts file (see Accounts.cs; env FB_ACCOUNTS gives
// its path); with no file, or an empty list, the login is cancelled. Graph calls answer from that file:
//   /me?fields=id,name,picture...   the logged-in account, picture.data.url a file:// URL of its PNG
//   <id>?fields=...                 a listed account
//   <id>/picture?... (or me/picture) that account's picture: Texture loaded from the PNG, data.url
// Every callback is delivered on the main thread in the player loop (UnityEngine.Engine.Post), and
// logins and graph calls are logged as "[Facebook] ...".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
    public static class FB
    {
        private static bool s_initialized;

        public static bool IsInitialized { get { return s_initialized; } }

        public static bool IsLoggedIn { get { return AccessToken.CurrentAccessToken != null; } }

        private static void Log(string message) { Debug.Log("[Facebook] " + message); }

        /// <summary>
        /// Initialises the SDK; onInitComplete runs next frame with IsInitialized true. onHideUnity is never
        /// called: no sign-in dialog covers the game here.
        /// </summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity = null)
        {
            Engine.Post(() =>
            {
                if (!s_initialized)
                    Log("initialised");
                s_initialized = true;
                if (onInitComplete != null)
                    onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            if (!s_initialized)
            {
                Log("app activation ignored: FB.Init has not completed");
                return;
            }
            Log("app activated");
        }

        public static void LogAppEvent(string logEvent)
        {
            if (!s_initialized)
            {
                Log("app event \"" + logEvent + "\" dropped: FB.Init has not completed");
                return;
            }
            Log("app event \"" + logEvent + "\"");
        }

        /// <summary>
        /// Signs in as the first listed account with the asked permissions. No accounts file (or an empty
        /// list) cancels the login; a broken file or a missing FB.Init gives an error. The callback runs
        /// next frame, when IsLoggedIn and AccessToken.CurrentAccessToken already tell the outcome.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions = null,
                                                    FacebookDelegate<ILoginResult> callback = null)
        {
            List<string> perms = permissions == null ? new List<string>() : permissions.Distinct().ToList();
            Engine.Post(() =>
            {
                LoginResult result = Login(perms);
                if (callback != null)
                    callback(result);
            });
        }

        private static LoginResult Login(List<string> perms)
        {
            if (!s_initialized)
            {
                Log("login failed: FB.Init has not completed");
                return ErrorLogin("FB.Init has not completed");
            }
            string path;
            List<FakeAccount> accounts;
            try
            {
                accounts = FakeAccounts.Read(out path);
            }
            catch (FormatException e)
            {
                Log("login failed: " + e.Message);
                return ErrorLogin(e.Message);
            }
            if (accounts == null || accounts.Count == 0)
            {
                // A cancelled sign-in leaves an earlier login (if any) as it was.
                Log("login cancelled: " + (accounts == null ? "no accounts file at " : "no account in ") + path);
                var cancelled = new Dictionary<string, object> { { "cancelled", true } };
                return new LoginResult
                {
                    Cancelled = true,
                    ResultDictionary = cancelled,
                    RawResult = JsonConvert.SerializeObject(cancelled)
                };
            }
            FakeAccount account = accounts[0];
            var token = new AccessToken("standin-token-" + account.Id, account.Id,
                                        DateTime.UtcNow.AddDays(60), perms);
            AccessToken.CurrentAccessToken = token;
            Log("logged in as " + account.Name + " (" + account.Id + "), permissions: " + string.Join(", ", perms));
            var answer = new Dictionary<string, object>
            {
                { "user_id", token.UserId },
                { "access_token", token.TokenString },
                { "granted_permissions", string.Join(",", perms) },
                { "expiration_timestamp", new DateTimeOffset(token.ExpirationTime).ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture) }
            };
            return new LoginResult
            {
                AccessToken = token,
                ResultDictionary = answer,
                RawResult = JsonConvert.SerializeObject(answer)
            };
        }

        private static LoginResult ErrorLogin(string error)
        {
            var answer = new Dictionary<string, object> { { "error", error } };
            return new LoginResult { Error = error, ResultDictionary = answer, RawResult = JsonConvert.SerializeObject(answer) };
        }

        /// <summary>A graph request answered from the accounts file; the callback runs next frame.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback = null)
        {
            Engine.Post(() =>
            {
                GraphResult result = Graph(query, method);
                if (result.Error != null)
                    Log("graph " + method + " " + query + " -> error: " + result.Error);
                else
                    Log("graph " + method + " " + query + " -> " + result.RawResult);
                if (callback != null)
                    callback(result);
            });
        }

        private static GraphResult Graph(string query, HttpMethod method)
        {
            if (!s_initialized)
                return GraphError("FB.Init has not completed");
            if (method != HttpMethod.GET)
                return GraphError("the stand-in answers GET requests only");
            if (string.IsNullOrWhiteSpace(query))
                return GraphError("empty query");

            string text = query.Trim();
            int question = text.IndexOf('?');
            string pathPart = question < 0 ? text : text.Substring(0, question);
            Dictionary<string, string> parameters = ParseParameters(question < 0 ? "" : text.Substring(question + 1));

            List<string> segments = pathPart.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (segments.Count > 0 && Regex.IsMatch(segments[0], @"^v\d+(\.\d+)?$"))
                segments.RemoveAt(0);   // a version prefix such as v3.1
            if (segments.Count == 0 || segments.Count > 2 || (segments.Count == 2 && segments[1] != "picture"))
                return GraphError("unknown path " + pathPart);

            FakeAccount account;
            try
            {
                if (segments[0] == "me")
                {
                    if (!IsLoggedIn)
                        return GraphError("An active access token must be used to query information about the current user.");
                    account = FakeAccounts.Find(AccessToken.CurrentAccessToken.UserId);
                }
                else
                {
                    account = FakeAccounts.Find(segments[0]);
                }
            }
            catch (FormatException e)
            {
                return GraphError(e.Message);
            }
            if (account == null)
                return GraphError("Object with ID '" + segments[0] + "' does not exist");

            return segments.Count == 2 ? PictureAnswer(account, parameters) : ObjectAnswer(account, parameters);
        }

        private static GraphResult ObjectAnswer(FakeAccount account, Dictionary<string, string> parameters)
        {
            string fields;
            if (!parameters.TryGetValue("fields", out fields) || string.IsNullOrWhiteSpace(fields))
                fields = "id,name";
            var answer = new Dictionary<string, object>();
            foreach (string field in SplitFields(fields))
            {
                Match m = Regex.Match(field, @"^\s*([A-Za-z_]+)");
                string fieldName = m.Success ? m.Groups[1].Value : field.Trim();
                switch (fieldName)
                {
                    case "id":
                        answer["id"] = account.Id;
                        break;
                    case "name":
                        answer["name"] = account.Name ?? "";
                        break;
                    case "picture":
                        answer["picture"] = PictureData(account, SizeModifier(field, "width"), SizeModifier(field, "height"));
                        break;
                    default:
                        return GraphError("(#100) Tried accessing nonexisting field (" + fieldName + ")");
                }
            }
            return new GraphResult { ResultDictionary = answer, RawResult = JsonConvert.SerializeObject(answer) };
        }

        private static GraphResult PictureAnswer(FakeAccount account, Dictionary<string, string> parameters)
        {
            if (account.PicturePath == null || !File.Exists(account.PicturePath))
                return GraphError("no picture file for account " + account.Id
                                  + (account.PicturePath == null ? "" : " at " + account.PicturePath));
            var texture = new Texture2D(1, 1);
            if (!texture.LoadImage(File.ReadAllBytes(account.PicturePath)))
                return GraphError("picture file of account " + account.Id + " is not an image: " + account.PicturePath);
            texture.name = account.Id;
            var answer = PictureData(account, ParseInt(parameters, "width"), ParseInt(parameters, "height"));
            return new GraphResult { ResultDictionary = answer, RawResult = JsonConvert.SerializeObject(answer), Texture = texture };
        }

        /// <summary>{ "data": { "url", "width", "height", "is_silhouette" } } as the picture field and edge answer.</summary>
        private static Dictionary<string, object> PictureData(FakeAccount account, int? width, int? height)
        {
            var data = new Dictionary<string, object>();
            if (width.HasValue) data["width"] = width.Value;
            if (height.HasValue) data["height"] = height.Value;
            data["is_silhouette"] = account.PicturePath == null;
            data["url"] = account.PictureUrl ?? "";
            return new Dictionary<string, object> { { "data", data } };
        }

        private static GraphResult GraphError(string error)
        {
            var answer = new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "message", error } } } };
            return new GraphResult { Error = error, ResultDictionary = answer, RawResult = JsonConvert.SerializeObject(answer) };
        }

        private static Dictionary<string, string> ParseParameters(string queryString)
        {
            var result = new Dictionary<string, string>();
            foreach (string pair in queryString.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq <= 0)
                    continue;   // a bare flag such as "g"
                result[Uri.UnescapeDataString(pair.Substring(0, eq))] = Uri.UnescapeDataString(pair.Substring(eq + 1));
            }
            return result;
        }

        /// <summary>Splits "id,name,picture.width(1).height(2){url}" at the commas outside brackets.</summary>
        private static IEnumerable<string> SplitFields(string fields)
        {
            int depth = 0, start = 0;
            for (int i = 0; i < fields.Length; i++)
            {
                char c = fields[i];
                if (c == '(' || c == '{') depth++;
                else if (c == ')' || c == '}') depth--;
                else if (c == ',' && depth == 0)
                {
                    if (i > start) yield return fields.Substring(start, i - start);
                    start = i + 1;
                }
            }
            if (fields.Length > start) yield return fields.Substring(start);
        }

        private static int? SizeModifier(string field, string name)
        {
            Match m = Regex.Match(field, @"\." + name + @"\((\d+)\)");
            return m.Success ? int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) : (int?)null;
        }

        private static int? ParseInt(Dictionary<string, string> parameters, string name)
        {
            string value;
            int n;
            if (parameters.TryGetValue(name, out value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
                return n;
            return null;
        }
    }
}
