// Stand-in for PUN classic's PhotonPlayer and Room: what the relay stand-in (stubs/Server) says
// about the players and the room the client is in.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public class PhotonPlayer
{
    public int ID { get; internal set; }
    public string name { get; internal set; }
    public bool isLocal { get; private set; }
    public bool isMasterClient { get { return PhotonNetwork.room != null && PhotonNetwork.room.masterClientId == ID; } }

    public PhotonPlayer(bool isLocal, int id, string name)
    {
        this.isLocal = isLocal;
        ID = id;
        this.name = name;
    }

    public override string ToString()
    {
        return "#" + ID + " '" + name + "'";
    }
}

public class Room
{
    public string name { get; internal set; }
    public int maxPlayers { get; internal set; }
    public int masterClientId { get; internal set; }
    public Hashtable customProperties { get; private set; }
    internal readonly List<PhotonPlayer> players = new List<PhotonPlayer>();

    internal Room(string name, int maxPlayers)
    {
        this.name = name;
        this.maxPlayers = maxPlayers;
        customProperties = new Hashtable();
    }

    public int playerCount { get { return players.Count; } }

    /// <summary>Sends the properties to the server, which merges them (null removes a key) and
    /// tells every player in the room, this one too (OnPhotonCustomRoomPropertiesChanged).</summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        PhotonNetwork.SetRoomProperties(propertiesToSet);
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
    public string[] CustomRoomPropertiesForLobby;
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}
