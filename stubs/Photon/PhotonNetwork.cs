// Stand-in for PUN classic's PhotonNetwork: connects to the relay stand-in (stubs/Server) at the
// address in the setting PHOTON_SERVER (host:port), one JSON object per line over TCP (protocol in
// stubs/Server/RelayServer.cs). Reading runs on a background thread; every state change and every
// callback is handed to the main thread with Engine.Post, so it happens during the player loop.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public enum ClientState
{
    PeerCreated,
    ConnectingToMasterserver,
    ConnectedToMaster,
    Joining,
    Joined,
    Leaving,
    Disconnected
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    Exception
}

public static class PhotonNetwork
{
    class Connection
    {
        public TcpClient Tcp = new TcpClient { NoDelay = true };
        public StreamWriter Writer;
    }

    static Connection s_connection;

    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
    public static PhotonPlayer player { get; } = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }

    public static string playerName
    {
        get { return player.name; }
        set { player.name = value; }
    }

    /// <summary>
    /// Here this is true from ConnectUsingSettings on, even while still connecting; PUN's connected
    /// stays false until the connection is made.
    /// </summary>
    public static bool connected { get { return s_connection != null; } }
    public static bool isMasterClient { get { return room != null && room.masterClientId == player.ID; } }
    /// <summary>
    /// Outside a room this throws on the null room, where PUN gives an empty array.
    /// </summary>
    public static PhotonPlayer[] otherPlayers { get { return room.players.Where(p => !p.isLocal).ToArray(); } }

    /// <summary>Connects to the server in PHOTON_SERVER: the state becomes ConnectedToMaster, or
    /// OnFailedToConnectToPhoton comes (no setting, or nothing listening there).</summary>
    public static void ConnectUsingSettings(string gameVersion)
    {
        // gameVersion is ignored here, so clients of any version meet, while PUN keeps players
        // with different game versions apart.
        var connection = new Connection();
        s_connection = connection;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        if (address == null)
        {
            Engine.Post(() => ConnectFailed(connection, "no PHOTON_SERVER setting (host:port)"));
            return;
        }
        new Thread(() => Run(connection, address)) { IsBackground = true }.Start();
    }

    public static void Disconnect()
    {
        if (s_connection != null) Closed(null);
    }

    public static void JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        connectionStateDetailed = ClientState.Joining;
        // expectedMaxPlayers is not sent, so any open room can match; PUN only matches rooms of
        // that size unless it is 0.
        Send(new JObject { ["op"] = "joinRandom", ["name"] = player.name, ["expected"] = JToken.FromObject(expectedCustomRoomProperties) });
    }

    /// <summary>The server names the room (the game passes no name).</summary>
    public static void CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        connectionStateDetailed = ClientState.Joining;
        Send(new JObject
        {
            ["op"] = "create",
            ["name"] = player.name,
            ["max"] = roomOptions.MaxPlayers,
            ["props"] = JToken.FromObject(roomOptions.CustomRoomProperties),
        });
    }

    public static void LeaveRoom()
    {
        if (connectionStateDetailed != ClientState.Joined) return;
        connectionStateDetailed = ClientState.Leaving;
        Send(new JObject { ["op"] = "leave" });
    }

    /// <summary>Sends an event to the other players in the room (not back to this one).</summary>
    internal static void RaiseEvent(byte eventCode, object eventContent)
    {
        Send(new JObject { ["op"] = "event", ["code"] = eventCode, ["data"] = JToken.FromObject(eventContent) });
    }

    // Main thread. A write fails only once the connection is lost, which the reading thread reports.
    internal static void Send(JObject message)
    {
        if (s_connection == null) return;
        try { s_connection.Writer.WriteLine(message.ToString(Formatting.None)); }
        catch (IOException) { }
    }

    // Background thread: connect, then read lines until the connection closes.
    static void Run(Connection connection, string address)
    {
        try
        {
            int colon = address.LastIndexOf(':');
            connection.Tcp.Connect(address.Substring(0, colon), int.Parse(address.Substring(colon + 1)));
            connection.Writer = new StreamWriter(connection.Tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true };
        }
        catch (Exception e)
        {
            Engine.Post(() => ConnectFailed(connection, e.Message));
            return;
        }

        string error;
        try
        {
            var reader = new StreamReader(connection.Tcp.GetStream(), new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                JObject message = JObject.Parse(line);
                Engine.Post(() => { if (s_connection == connection) Handle(message); });
            }
            error = "closed by the server";
        }
        catch (Exception e)
        {
            error = e.Message;
        }
        Engine.Post(() => { if (s_connection == connection) Closed(error); });
    }

    static void ConnectFailed(Connection connection, string reason)
    {
        if (s_connection != connection) return;
        s_connection = null;
        connectionStateDetailed = ClientState.Disconnected;
        Debug.Log("Photon: connecting failed: " + reason);
        Callback(b => b.OnFailedToConnectToPhoton(DisconnectCause.ExceptionOnConnect));
    }

    // After Disconnect (error == null) or a lost connection; the callbacks come in the next frame.
    static void Closed(string error)
    {
        s_connection.Tcp.Close();
        s_connection = null;
        bool wasInRoom = room != null;
        room = null;
        connectionStateDetailed = ClientState.Disconnected;
        if (error != null) Debug.Log("Photon: connection lost: " + error);
        Engine.Post(() =>
        {
            if (wasInRoom) Callback(b => b.OnLeftRoom());
            if (error != null) Callback(b => b.OnConnectionFail(DisconnectCause.Exception));
        });
    }

    // Main thread: one message from the server.
    static void Handle(JObject message)
    {
        switch ((string)message["op"])
        {
            case "connected":
                // Here the ID comes with the connection and is unique on the server; in PUN it
                // stays -1 until a room is joined, then becomes the actor number there.
                player.ID = (int)message["id"];
                connectionStateDetailed = ClientState.ConnectedToMaster;
                break;
            case "joined":
                room = new Room { masterClientId = (int)message["master"], customProperties = (Hashtable)FromJson(message["props"]) };
                foreach (JToken p in message["players"])
                {
                    int id = (int)p["id"];
                    room.players.Add(id == player.ID ? player : new PhotonPlayer(false, id, (string)p["name"]));
                }
                connectionStateDetailed = ClientState.Joined;
                Callback(b => b.OnJoinedRoom());
                break;
            case "joinRandomFailed":
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" }));
                break;
            case "playerJoined":
                {
                    var other = new PhotonPlayer(false, (int)message["player"]["id"], (string)message["player"]["name"]);
                    room.players.Add(other);
                    Callback(b => b.OnPhotonPlayerConnected(other));
                    break;
                }
            case "playerLeft":
                {
                    PhotonPlayer other = room.GetPlayer((int)message["id"]);
                    room.players.Remove(other);
                    room.masterClientId = (int)message["master"];
                    Callback(b => b.OnPhotonPlayerDisconnected(other));
                    break;
                }
            case "props":
                {
                    var changed = (Hashtable)FromJson(message["props"]);
                    foreach (var pair in changed) room.customProperties[pair.Key] = pair.Value;
                    Callback(b => b.OnPhotonCustomRoomPropertiesChanged(changed));
                    break;
                }
            case "event":
                // Events go straight to PunTurnManager objects here; PUN hands them to whatever is
                // registered on PhotonNetwork.OnEventCall.
                foreach (PunTurnManager manager in UnityEngine.Object.FindObjectsOfType<PunTurnManager>())
                {
                    manager.OnEvent((byte)message["code"], FromJson(message["data"]), (int)message["sender"]);
                }
                break;
            case "left":
                room = null;
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnLeftRoom());
                break;
        }
    }

    // Delivers a callback to every PunBehaviour on an active object, as PUN does.
    static void Callback(Action<Photon.PunBehaviour> call)
    {
        // Only PunBehaviour subclasses get callbacks here, while PUN sends them to any
        // MonoBehaviour with a method of that name.
        foreach (Photon.PunBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>())
        {
            call(behaviour);
        }
    }

    // Room properties and moves hold ints, strings and tables of them.
    static object FromJson(JToken token)
    {
        // Only ints, strings and nested tables keep their type here, unlike Photon's
        // serialization, which also carries bools, floats and arrays.
        if (token.Type == JTokenType.Integer) return (int)token;
        if (token.Type != JTokenType.Object) return (string)token;
        var table = new Hashtable();
        foreach (var pair in (JObject)token) table[pair.Key] = FromJson(pair.Value);
        return table;
    }
}
