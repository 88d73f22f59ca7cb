// Stand-in for PUN classic's PhotonNetwork: connects to the relay stand-in (stubs/Server) at the
// address in the setting PHOTON_SERVER (host:port), one JSON object per line over TCP (protocol in
// stubs/Server/RelayServer.cs). Reading runs on a background thread; every state change and every
// callback is handed to the main thread with Engine.Post, so it happens during the player loop.
using System;
using System.Collections.Generic;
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
    Disconnecting,
    Disconnected
}

public enum DisconnectCause
{
    ExceptionOnConnect,
    Exception
}

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Called for each event another player raised in the room.</summary>
    public static EventCallback OnEventCall;

    class Connection
    {
        public TcpClient Tcp;
        public StreamWriter Writer;
    }

    const int CONNECT_TIMEOUT_MS = 3000;
    static Connection s_connection;
    static string s_playerName = "";

    public static ClientState connectionStateDetailed { get; private set; } = ClientState.PeerCreated;
    public static PhotonPlayer player { get; private set; } = new PhotonPlayer(true, -1, "");
    public static Room room { get; private set; }

    public static string playerName
    {
        get { return s_playerName; }
        set
        {
            s_playerName = value ?? "";
            player.name = s_playerName;
            if (connected) Send(new JObject { ["op"] = "name", ["name"] = s_playerName });
        }
    }

    public static bool connected
    {
        get { return s_connection != null && connectionStateDetailed != ClientState.ConnectingToMasterserver; }
    }

    public static bool connectedAndReady
    {
        get { return connectionStateDetailed == ClientState.ConnectedToMaster || connectionStateDetailed == ClientState.Joined; }
    }

    public static bool inRoom { get { return room != null; } }
    public static bool isMasterClient { get { return room != null && room.masterClientId == player.ID; } }
    public static PhotonPlayer[] playerList { get { return room == null ? new PhotonPlayer[0] : room.players.ToArray(); } }
    public static PhotonPlayer[] otherPlayers { get { return playerList.Where(p => !p.isLocal).ToArray(); } }

    /// <summary>Connects to the server in PHOTON_SERVER. The result comes as OnConnectedToMaster or
    /// OnFailedToConnectToPhoton (no setting, or nothing listening there).</summary>
    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (s_connection != null) return false;

        var connection = new Connection { Tcp = new TcpClient { NoDelay = true } };
        s_connection = connection;
        connectionStateDetailed = ClientState.ConnectingToMasterserver;
        string address = Environment.GetEnvironmentVariable("PHOTON_SERVER");
        new Thread(() => Run(connection, address)) { IsBackground = true }.Start();
        return true;
    }

    public static void Disconnect()
    {
        Connection connection = s_connection;
        if (connection == null) return;
        Closed(null);
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers)
    {
        if (connectionStateDetailed != ClientState.ConnectedToMaster) return false;
        connectionStateDetailed = ClientState.Joining;
        return Send(new JObject { ["op"] = "joinRandom", ["expected"] = ToJson(expectedCustomRoomProperties ?? new Hashtable()) });
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (connectionStateDetailed != ClientState.ConnectedToMaster) return false;
        roomOptions = roomOptions ?? new RoomOptions();
        connectionStateDetailed = ClientState.Joining;
        return Send(new JObject
        {
            ["op"] = "create",
            ["room"] = roomName,
            ["max"] = (int)roomOptions.MaxPlayers,
            ["props"] = ToJson(roomOptions.CustomRoomProperties ?? new Hashtable()),
        });
    }

    public static bool LeaveRoom()
    {
        if (room == null || connectionStateDetailed != ClientState.Joined) return false;
        connectionStateDetailed = ClientState.Leaving;
        return Send(new JObject { ["op"] = "leave" });
    }

    /// <summary>Sends an event to the other players in the room (not back to this one).</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable)
    {
        if (room == null) return false;
        return Send(new JObject { ["op"] = "event", ["code"] = (int)eventCode, ["data"] = ToJson(eventContent) });
    }

    internal static void SetRoomProperties(Hashtable properties)
    {
        if (room != null) Send(new JObject { ["op"] = "setProps", ["props"] = ToJson(properties) });
    }

    static bool Send(JObject message)
    {
        Connection connection = s_connection;
        if (connection == null || connection.Writer == null) return false;
        try
        {
            lock (connection)
            {
                connection.Writer.Write(message.ToString(Formatting.None) + "\n");
                connection.Writer.Flush();
            }
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    // Background thread: connect, then read lines until the connection closes.
    static void Run(Connection connection, string address)
    {
        string host = null;
        int port = 0;
        int colon = address == null ? -1 : address.LastIndexOf(':');
        if (colon > 0) host = address.Substring(0, colon);
        if (host == null || !int.TryParse(address.Substring(colon + 1), out port))
        {
            Engine.Post(() => ConnectFailed(connection, "no PHOTON_SERVER setting (host:port)"));
            return;
        }
        try
        {
            if (!connection.Tcp.ConnectAsync(host, port).Wait(CONNECT_TIMEOUT_MS)) throw new TimeoutException();
            NetworkStream stream = connection.Tcp.GetStream();
            lock (connection) connection.Writer = new StreamWriter(stream, new UTF8Encoding(false));
        }
        catch (Exception e)
        {
            Engine.Post(() => ConnectFailed(connection, (e.InnerException ?? e).Message));
            return;
        }
        Send(connection, new JObject { ["op"] = "connect", ["name"] = s_playerName });

        string error = null;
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

    static void Send(Connection connection, JObject message)
    {
        if (s_connection == connection) Send(message);
    }

    static void ConnectFailed(Connection connection, string reason)
    {
        if (s_connection != connection) return;
        s_connection = null;
        connection.Tcp.Close();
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
            Callback(b => b.OnDisconnectedFromPhoton());
        });
    }

    // Main thread: one message from the server.
    static void Handle(JObject message)
    {
        switch ((string)message["op"])
        {
            case "connected":
                player.ID = (int)message["id"];
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnConnectedToPhoton());
                Callback(b => b.OnConnectedToMaster());
                break;
            case "joined":
                {
                    var joined = new Room((string)message["room"], (int?)message["max"] ?? 2);
                    joined.masterClientId = (int)message["master"];
                    foreach (var pair in (Hashtable)FromJson(message["props"])) joined.customProperties[pair.Key] = pair.Value;
                    foreach (JToken p in (JArray)message["players"])
                    {
                        int id = (int)p["id"];
                        joined.players.Add(id == player.ID ? player : new PhotonPlayer(false, id, (string)p["name"]));
                    }
                    room = joined;
                    connectionStateDetailed = ClientState.Joined;
                    if ((bool)message["created"]) Callback(b => b.OnCreatedRoom());
                    Callback(b => b.OnJoinedRoom());
                    break;
                }
            case "joinRandomFailed":
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, (string)message["msg"] }));
                break;
            case "createFailed":
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnPhotonCreateRoomFailed(new object[] { (short)32766, (string)message["msg"] }));
                break;
            case "playerJoined":
                {
                    if (room == null) break;
                    var other = new PhotonPlayer(false, (int)message["player"]["id"], (string)message["player"]["name"]);
                    room.players.Add(other);
                    Callback(b => b.OnPhotonPlayerConnected(other));
                    break;
                }
            case "playerLeft":
                {
                    if (room == null) break;
                    PhotonPlayer other = room.GetPlayer((int)message["id"]);
                    int master = (int)message["master"];
                    bool switched = master != room.masterClientId;
                    room.players.Remove(other);
                    room.masterClientId = master;
                    if (other != null) Callback(b => b.OnPhotonPlayerDisconnected(other));
                    if (switched) Callback(b => b.OnMasterClientSwitched(room.GetPlayer(master)));
                    break;
                }
            case "props":
                {
                    if (room == null) break;
                    var changed = (Hashtable)FromJson(message["props"]);
                    foreach (var pair in changed)
                    {
                        if (pair.Value == null) room.customProperties.Remove(pair.Key);
                        else room.customProperties[pair.Key] = pair.Value;
                    }
                    Callback(b => b.OnPhotonCustomRoomPropertiesChanged(changed));
                    break;
                }
            case "event":
                if (room != null && OnEventCall != null)
                {
                    OnEventCall((byte)(int)message["code"], FromJson(message["data"]), (int)message["sender"]);
                }
                break;
            case "left":
                room = null;
                connectionStateDetailed = ClientState.ConnectedToMaster;
                Callback(b => b.OnLeftRoom());
                Callback(b => b.OnConnectedToMaster());
                break;
        }
    }

    // Delivers a callback to every PunBehaviour on an active object, as PUN does.
    static void Callback(Action<Photon.PunBehaviour> call)
    {
        foreach (Photon.PunBehaviour behaviour in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>())
        {
            if (!behaviour.enabled) continue;
            try { call(behaviour); }
            catch (Exception e) { Debug.LogException(e); }
        }
    }

    static JToken ToJson(object value)
    {
        return value == null ? JValue.CreateNull() : JToken.FromObject(value);
    }

    static object FromJson(JToken token)
    {
        switch (token == null ? JTokenType.Null : token.Type)
        {
            case JTokenType.Integer:
                long number = (long)token;
                return number >= int.MinValue && number <= int.MaxValue ? (object)(int)number : number;
            case JTokenType.Float: return (float)token;
            case JTokenType.String: return (string)token;
            case JTokenType.Boolean: return (bool)token;
            case JTokenType.Array: return token.Select(FromJson).ToArray();
            case JTokenType.Object:
                var table = new Hashtable();
                foreach (var pair in (JObject)token) table[pair.Key] = FromJson(pair.Value);
                return table;
            default: return null;
        }
    }
}
