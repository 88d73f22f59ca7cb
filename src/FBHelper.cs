/*
 * Wraps the Facebook SDK in static methods and static state. Init starts the SDK. When it finds a
 * user already logged in, or when Login succeeds, the login callback fires and getMyFBInfo asks
 * the Graph API for the user's id, name and a 128x128 picture. GetMyFBInfoCallback writes these
 * into the shared MyFBProfileData, downloads the picture on a coroutine, and then fires the
 * profile callback even if the download failed. Pictures fetched by Facebook id are cached by that
 * id. Callers fill the write-only callback slots before the event they wait for.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;
using UnityEngine;
using UnityEngine.UI;

public class FBHelper
{
    /// <summary>
    /// GetMyFBInfoCallback writes into whatever object this field holds when the reply arrives, so
    /// anyone holding that same object sees the new id, name and texture.
    /// </summary>
    private static FBProfileData s_myFBProfileData = new FBProfileData();
    /// <summary>
    /// Assigning through the setter replaces the previous handler rather than adding to it. Both
    /// InitCallback and AuthCallback call it before the profile request starts, and a null slot is
    /// skipped.
    /// </summary>
    private static Action s_loginSuccessCallback = null;
    private static Action s_loadProfileSuccessCallback = null;
    private static Action s_getLeaderboardCallback = null;
    private static Action s_getMyScoreCallback = null;
    public static FBProfileData MyFBProfileData { get { return s_myFBProfileData; } set { s_myFBProfileData = value; } }

    public static Action LoginSuccessCallback { set { s_loginSuccessCallback = value; } }
    public static Action LoadProfileSuccessCallback { set { s_loadProfileSuccessCallback = value; } }
    public static Action GetLeaderboardCallback { set { s_getLeaderboardCallback = value; } }
    public static Action GetMyScoreCallback { set { s_getMyScoreCallback = value; } }
    public static bool IsLogin { get { return FB.IsLoggedIn; } }

    /// <summary>
    /// Downloaded avatar textures keyed by Facebook id. LoadImgEnumerator fills it only when given
    /// a non-empty id, and GetFBProfiePicWithID reads it.
    /// </summary>
    private static Dictionary<string, Texture> s_dicAvatar = new Dictionary<string, Texture>();

    /// <summary>
    /// Once the SDK is initialized, a later call only logs an app activation. InitCallback and its
    /// logged-in check run only on the first call.
    /// </summary>
    public static void Init()
    {
        if (!FB.IsInitialized)
        {
            // Initialize the Facebook SDK
            FB.Init(InitCallback, OnHideUnity);
        }
        else
        {
            // Already initialized, signal an app activation App Event
            FB.ActivateApp();
        }
    }

    private static void InitCallback()
    {
        if (FB.IsInitialized)
        {
            // Signal an app activation App Event
            FB.ActivateApp();
            // A session restored at startup follows the same path as a fresh login, except that
            // the profile request is skipped when the stored profile already has an id.
            if (FB.IsLoggedIn)
            {
                Debug.Log("FB Logged in when init");
                if (s_loginSuccessCallback != null)
                    s_loginSuccessCallback();

                // The public setter can leave the profile null, so it is recreated here before
                // IsLoaded is read.
                if (MyFBProfileData == null)
                    MyFBProfileData = new FBProfileData();
                if(!MyFBProfileData.IsLoaded)
                    getMyFBInfo();
            }

            FB.LogAppEvent("Start Game");
        }
        else
        {
            Debug.Log("Failed to Initialize the Facebook SDK");
        }
    }


    /// <summary>
    /// Time.timeScale is set to 0 while the SDK hides the game and to 1 when the game is shown
    /// again. Any other time scale set earlier is not restored.
    /// </summary>
    private static void OnHideUnity(bool isGameShown)
    {
        if (!isGameShown)
        {
            Time.timeScale = 0;
        }
        else
        {
            Time.timeScale = 1;
        }
    }

    public static void Login()
    {
        var perms = new List<string>() { "public_profile", "email" };
        FB.LogInWithReadPermissions(perms, AuthCallback);
    }

    private static void AuthCallback(ILoginResult result)
    {
        // Success is judged by FB.IsLoggedIn rather than by the result object. Any outcome that
        // leaves the user logged out, an error included, is logged as a cancellation.
        if(FB.IsLoggedIn)
        {
            AccessToken aToken = AccessToken.CurrentAccessToken;
            Debug.Log(aToken.UserId);
            foreach(string perm in aToken.Permissions)
            {
                Debug.Log(perm);
            }
            if (s_loginSuccessCallback != null)
            {
                s_loginSuccessCallback();
            }
            getMyFBInfo();
        }
        else
        {
            Debug.Log("User cancelled login");
        }
    }

	// Graph API

	public static void getMyFBInfo()
	{
		// DeserializePictureURL expects the nested picture.data.url shape that the picture field
		// returns.
		string query = "/me?fields=id,name,picture.width(128).height(128)";
		FB.API(query, HttpMethod.GET, GetMyFBInfoCallback);
    }

	private static void GetMyFBInfoCallback(IGraphResult result)
	{
        Debug.Log("GetMyFBInfoCallback");
		// On a Graph error the profile keeps its old values and the profile callback is not
		// invoked.
		if (result.Error != null)
		{
            Debug.LogError(result.Error);
			return;
		}
        Debug.Log(result.RawResult);
        object fbid;
        if(result.ResultDictionary.TryGetValue("id", out fbid))
        {
            MyFBProfileData.ID = fbid.ToString();
        }
        object name;
        if(result.ResultDictionary.TryGetValue("name", out name))
        {
            MyFBProfileData.Name = name.ToString();
        }
        string urlPicture = DeserializePictureURL(result.ResultDictionary);
        MyFBProfileData.ImgUrl = urlPicture;
        // The profile callback runs once the download ends, whether or not a texture arrived. On
        // failure the previous ProfileTexture is kept.
        LoadImgFromURL(urlPicture, (Texture pictureTexture) =>
        {
            if (pictureTexture != null)
            {
                MyFBProfileData.ProfileTexture = pictureTexture;
            }
            if (s_loadProfileSuccessCallback != null)
                s_loadProfileSuccessCallback();
        });

	}

    /// <summary>
    /// Walks picture, then data, then url. It returns null only when the top-level picture key is
    /// absent.
    /// </summary>
    private static string DeserializePictureURL(object userObject)
    {
        var user = userObject as Dictionary<string, object>;
        object picture;
        if (user.TryGetValue("picture", out picture))
        {
            var pictureData = (Dictionary<string, object>)((Dictionary<string, object>)picture)["data"];
            string url = (string)pictureData["url"];
            return url;
        }
        return null;
    }

    /// <summary>
    /// The class is static and not a MonoBehaviour, so Coroutiner runs the download. No id is
    /// passed, so the result is not cached.
    /// </summary>
    public static void LoadImgFromURL(string imgURL, Action<Texture> callback)
    {
        Coroutiner.StartCoroutine(LoadImgEnumerator(imgURL, callback));
    }

    /// <summary>
    /// Makes one callback per download when a callback is given: null on error, otherwise the
    /// texture. A non-empty id also stores the texture in the avatar cache before the callback
    /// runs.
    /// </summary>
    private static IEnumerator LoadImgEnumerator(string imgURL, Action<Texture> callback, string id = "")
    {
        WWW www = new WWW(imgURL);
        yield return www;
        if(www.error != null)
        {
            Debug.LogError(www.error);
            www.Dispose();
            if(callback != null)
            {
                callback(null);
            }
            yield break;
        }
        if(id != string.Empty)
        {
            s_dicAvatar[id] = www.texture;
        }

        if(callback != null)
        {
            callback(www.texture);
        }
        www.Dispose();
    }


	public static bool HavePublishActions
	{
		get
		{
			// The login check comes first, so the access token is read only while logged in.
			return FB.IsLoggedIn && AccessToken.CurrentAccessToken.Permissions.Contains("publish_actions");
		}
	}



	public static void GetMyScore()
	{
	}

    /// <summary>
    /// A cache hit calls back at once, inside this call. A miss downloads the public picture for
    /// the id, caches it under that id and calls back later from the coroutine. Two misses for the
    /// same id before the first finishes start two downloads.
    /// </summary>
    public static void GetFBProfiePicWithID(string facebookId, Action<Texture> callback)
    {
        Texture thisTexture;
        if(s_dicAvatar.TryGetValue(facebookId, out thisTexture))
        {
            if(callback != null)
            {
                callback(thisTexture);
            }
        }
        else
        {
            string url = "https://graph.facebook.com/v3.1/" + facebookId + "/picture?width=128&height=128";
            Coroutiner.StartCoroutine(LoadImgEnumerator(url, callback, facebookId));
        }
    }

	public static void LoadFriendImgFromID(string userID, Action<Texture> callback)
	{
        Debug.Log("KAI - LoadFriendImgFromID " +  getPictureQuery(userID));
		// This goes through the SDK Graph call and does not cache. On an error or a missing
		// texture the callback is never invoked, so callers cannot rely on getting a reply.
		FB.API(getPictureQuery(userID), HttpMethod.GET, delegate(IGraphResult result) 
		{
			if(result.Error!=null)
			{
				Debug.LogError(result.Error + ": for friend " + userID);
				return;
			}
			if(result.Texture==null)
			{
				Debug.Log("LoadFriendImg: No Texture returned");
				return;
			}

			callback(result.Texture);
		});
	}

	private static string getPictureQuery(string pID)
	{
		// Builds the relative Graph path for a 120x120 picture of the given id.
		return pID + "/picture?g&width=120&height=120&redirect=false";
	}

	public static void getFriendList()
	{	
		FB.API("me/friends", HttpMethod.GET, GetFriendsCallback);
	}

	private static void GetFriendsCallback(IGraphResult result)
	{
        Debug.Log("GetFriendsCallback");
		if (result.Error != null)
		{
            Debug.LogError(result.Error);
			return;
		}

        Debug.Log(result.RawResult);
	}

	public static void ShareTexture(Texture2D texture)
	{
	}
}
