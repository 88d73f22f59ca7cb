// Stand-in for PUN classic's PhotonPlayer and Room: what the relay stand-in (stubs/Server) says
// about the players and the room the client is in.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Newtonsoft.Json.Linq;

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string name { get; internal set; }
    public bool isLocal { get; private set; }

    public PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
    }
}

public class Room
{
    internal int masterClientId;
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    public Hashtable customProperties { get; internal set; }

    public int playerCount { get { return players.Count; } }

    /// <summary>Sends the properties to the server, which merges them and tells every player in the
    /// room, this one too (OnPhotonCustomRoomPropertiesChanged).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonNetwork.Send(new JObject { ["op"] = "setProps", ["props"] = JToken.FromObject(propertiesToSet) });
    }

    internal PhotonPlayer GetPlayer(int id)
    {
        return players.Find(p => p.ID == id);
    }
}

public class RoomOptions
{
    public byte MaxPlayers;
    public Hashtable CustomRoomProperties;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}
