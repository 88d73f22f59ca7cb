// Stand-in for the Facebook SDK for Unity (Facebook.Unity): FB, the sign-in and graph calls the game makes.
// Logging in signs in as the first account of the accounts file (see Accounts.cs; env FB_ACCOUNTS gives
// its path); with no file the login is cancelled. Graph calls answer from that file:
//   /me?fields=id,name,picture...   the logged-in account, picture.data.url a file:// URL of its PNG
//   <id>?fields=...                 a listed account
//   <id>/picture?...                that account's picture: Texture loaded from the PNG, data.url
// An unknown id answers an error. Every callback is delivered on the main thread in the player loop
// (UnityEngine.Engine.Post), and logins and graph calls are logged as "[Facebook] ...".
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            Engine.Post(() =>
            {
                s_initialized = true;
                Log("initialised");
                onInitComplete();
            });
        }

        public static void ActivateApp()
        {
            Log("app activated");
        }

        public static void LogAppEvent(string logEvent)
        {
            Log("app event \"" + logEvent + "\"");
        }

        /// <summary>
        /// Signs in as the first listed account with the asked permissions; with no accounts file the login
        /// is cancelled and an earlier login stays. The callback runs next frame, when IsLoggedIn and
        /// AccessToken.CurrentAccessToken tell the outcome.
        /// </summary>
        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Engine.Post(() =>
            {
                List<FakeAccount> accounts = FakeAccounts.Read();
                if (accounts == null)
                {
                    Log("login cancelled: no accounts file");
                }
                else
                {
                    FakeAccount account = accounts[0];
                    AccessToken.CurrentAccessToken = new AccessToken(account.Id, permissions.ToList());
                    Log("logged in as " + account.Name + " (" + account.Id + "), permissions: " + string.Join(", ", permissions));
                }
                callback(new Result());
            });
        }

        /// <summary>A graph request answered from the accounts file; the callback runs next frame.</summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Engine.Post(() =>
            {
                Result result = Graph(query);
                Log("graph " + query + " -> " + (result.Error != null ? "error: " + result.Error : result.RawResult));
                callback(result);
            });
        }

        private static Result Graph(string query)
        {
            string[] parts = query.Split('?');
            string[] path = parts[0].Trim('/').Split('/');
            FakeAccount account = FakeAccounts.Find(path[0] == "me" ? AccessToken.CurrentAccessToken.UserId : path[0]);
            if (account == null)
                return new Result { Error = "Object with ID '" + path[0] + "' does not exist" };

            if (path.Length > 1)
            {
                // <id>/picture, the one edge the game asks for
                var texture = new Texture2D(1, 1);
                texture.LoadImage(File.ReadAllBytes(account.Picture));
                texture.name = account.Id;
                Result picture = Answer(PictureData(account));
                picture.Texture = texture;
                return picture;
            }

            string fields = parts.Length > 1 ? parts[1].Split('&').First(p => p.StartsWith("fields=")).Substring(7) : "";
            var answer = new Dictionary<string, object>();
            foreach (string field in fields.Split(','))
            {
                // "picture.width(128).height(128)" asks for picture
                switch (field.Split('.', '(', '{')[0])
                {
                    case "id":
                        answer["id"] = account.Id;
                        break;
                    case "name":
                        answer["name"] = account.Name;
                        break;
                    case "picture":
                        answer["picture"] = PictureData(account);
                        break;
                }
            }
            return Answer(answer);
        }

        private static Result Answer(Dictionary<string, object> answer)
        {
            return new Result { ResultDictionary = answer, RawResult = JsonConvert.SerializeObject(answer) };
        }

        /// <summary>{ "data": { "url" } }, the picture field and the picture edge's answer.</summary>
        private static Dictionary<string, object> PictureData(FakeAccount account)
        {
            var data = new Dictionary<string, object> { { "url", "file://" + account.Picture } };
            return new Dictionary<string, object> { { "data", data } };
        }
    }
}
