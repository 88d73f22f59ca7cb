/*
 * Stand-in for the hosted game server behind PUN (Photon's master and game servers), reduced to
 * what the game uses: rooms of two players, room custom properties, and relaying events from one
 * player to the others in the room.
 *
 * Protocol: one JSON object per line over TCP, field "op" names the message.
 *   client -> server                                  server -> client
 *   {"op":"connect","name":N}                         {"op":"connected","id":I}
 *   {"op":"name","name":N}                            (none; later joins show the new name)
 *   {"op":"joinRandom","expected":{..}}               "joined", or {"op":"joinRandomFailed","msg":M}
 *   {"op":"create","room":R|null,"props":{..},"max":2} "joined", or {"op":"createFailed","msg":M}
 *   {"op":"setProps","props":{..}}                    {"op":"props","props":{..}} to everyone in the room
 *   {"op":"event","code":C,"data":D}                  {"op":"event","code":C,"data":D,"sender":I} to the others
 *   {"op":"leave"}                                    {"op":"left"}; the others get {"op":"playerLeft","id":I,"master":M}
 * "joined" is {"op":"joined","room":R,"created":B,"max":N,"master":I,"props":{..},"players":[{"id":I,"name":N},..]};
 * the players already there get {"op":"playerJoined","player":{"id":I,"name":N}}.
 * A random join takes the first room that is open (never full so far) and whose properties hold every
 * expected key with an equal value. A property set to null is removed. Closing the connection leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RelayServer
{
    class Client
    {
        public int Id;
        public string Name = "";
        public Room Room;
        public StreamWriter Writer;

        public void Send(JObject message)
        {
            lock (this)
            {
                try { Writer.Write(message.ToString(Formatting.None) + "\n"); Writer.Flush(); }
                catch (Exception) { }
            }
        }

        public JObject Info()
        {
            return new JObject { ["id"] = Id, ["name"] = Name };
        }
    }

    class Room
    {
        public string Name;
        public int MaxPlayers = 2;
        public bool Open = true;
        public int MasterId;
        public JObject Props = new JObject();
        public List<Client> Players = new List<Client>();
    }

    readonly TcpListener m_listener;
    readonly object m_lock = new object();
    readonly List<Room> m_rooms = new List<Room>();
    int m_nextId = 1, m_nextRoom = 1;

    public RelayServer(IPAddress address, int port)
    {
        m_listener = new TcpListener(address, port);
    }

    public void Start()
    {
        m_listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient tcp = m_listener.AcceptTcpClient();
                new Thread(() => Serve(tcp)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    void Serve(TcpClient tcp)
    {
        tcp.NoDelay = true;
        var client = new Client();
        lock (m_lock) client.Id = m_nextId++;
        try
        {
            using (tcp)
            using (var stream = tcp.GetStream())
            using (var reader = new StreamReader(stream, new UTF8Encoding(false)))
            {
                client.Writer = new StreamWriter(stream, new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Trim().Length == 0) continue;
                    JObject message;
                    try { message = JObject.Parse(line); }
                    catch (JsonException) { client.Send(new JObject { ["op"] = "error", ["msg"] = "bad json" }); continue; }
                    lock (m_lock) Handle(client, message);
                }
            }
        }
        catch (IOException) { }
        catch (ObjectDisposedException) { }
        lock (m_lock) Leave(client);
        Program.Log("relay: player " + client.Id + " disconnected");
    }

    void Handle(Client client, JObject message)
    {
        switch ((string)message["op"])
        {
            case "connect":
                client.Name = (string)message["name"] ?? "";
                client.Send(new JObject { ["op"] = "connected", ["id"] = client.Id });
                Program.Log("relay: player " + client.Id + " connected as '" + client.Name + "'");
                break;
            case "name":
                client.Name = (string)message["name"] ?? "";
                break;
            case "joinRandom":
                {
                    if (client.Room != null) { client.Send(Fail("joinRandomFailed", "already in a room")); break; }
                    JObject expected = message["expected"] as JObject ?? new JObject();
                    Room room = m_rooms.FirstOrDefault(r => r.Open && r.Players.Count < r.MaxPlayers && Matches(r.Props, expected));
                    if (room == null) { client.Send(Fail("joinRandomFailed", "no match found")); break; }
                    Join(client, room, false);
                    break;
                }
            case "create":
                {
                    string name = (string)message["room"];
                    if (client.Room != null || (name != null && m_rooms.Any(r => r.Name == name)))
                    {
                        client.Send(Fail("createFailed", "room exists or already in a room"));
                        break;
                    }
                    var room = new Room { Name = name ?? "room" + m_nextRoom++ };
                    int max = (int?)message["max"] ?? 2;
                    room.MaxPlayers = max > 0 ? max : 2;
                    Merge(room.Props, message["props"] as JObject);
                    m_rooms.Add(room);
                    Join(client, room, true);
                    break;
                }
            case "setProps":
                {
                    JObject props = message["props"] as JObject;
                    if (client.Room == null || props == null) break;
                    Merge(client.Room.Props, props);
                    foreach (Client player in client.Room.Players)
                    {
                        player.Send(new JObject { ["op"] = "props", ["props"] = props });
                    }
                    break;
                }
            case "event":
                if (client.Room == null) break;
                foreach (Client player in client.Room.Players.Where(p => p != client))
                {
                    player.Send(new JObject { ["op"] = "event", ["code"] = message["code"], ["data"] = message["data"], ["sender"] = client.Id });
                }
                break;
            case "leave":
                Leave(client);
                client.Send(new JObject { ["op"] = "left" });
                break;
            default:
                client.Send(new JObject { ["op"] = "error", ["msg"] = "unknown op" });
                break;
        }
    }

    void Join(Client client, Room room, bool created)
    {
        foreach (Client player in room.Players)
        {
            player.Send(new JObject { ["op"] = "playerJoined", ["player"] = client.Info() });
        }
        room.Players.Add(client);
        client.Room = room;
        if (created) room.MasterId = client.Id;
        if (room.Players.Count >= room.MaxPlayers) room.Open = false;

        client.Send(new JObject
        {
            ["op"] = "joined",
            ["room"] = room.Name,
            ["created"] = created,
            ["max"] = room.MaxPlayers,
            ["master"] = room.MasterId,
            ["props"] = room.Props,
            ["players"] = new JArray(room.Players.Select(p => p.Info())),
        });
        Program.Log("relay: player " + client.Id + " joined " + room.Name + " (" + room.Players.Count + "/" + room.MaxPlayers + ")");
    }

    void Leave(Client client)
    {
        Room room = client.Room;
        if (room == null) return;
        room.Players.Remove(client);
        client.Room = null;
        Program.Log("relay: player " + client.Id + " left " + room.Name);
        if (room.Players.Count == 0)
        {
            m_rooms.Remove(room);
            return;
        }
        if (room.MasterId == client.Id) room.MasterId = room.Players[0].Id;
        foreach (Client player in room.Players)
        {
            player.Send(new JObject { ["op"] = "playerLeft", ["id"] = client.Id, ["master"] = room.MasterId });
        }
    }

    static bool Matches(JObject props, JObject expected)
    {
        foreach (var pair in expected)
        {
            if (!JToken.DeepEquals(props[pair.Key], pair.Value)) return false;
        }
        return true;
    }

    static void Merge(JObject target, JObject changes)
    {
        if (changes == null) return;
        foreach (var pair in changes)
        {
            if (pair.Value == null || pair.Value.Type == JTokenType.Null) target.Remove(pair.Key);
            else target[pair.Key] = pair.Value.DeepClone();
        }
    }

    static JObject Fail(string op, string msg)
    {
        return new JObject { ["op"] = op, ["msg"] = msg };
    }
}
