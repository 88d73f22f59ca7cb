/*
 * Stand-in for the hosted game server behind PUN (Photon's master and game servers), reduced to
 * what the game uses: rooms of two players, room custom properties, and relaying events from one
 * player to the other in the room.
 *
 * Protocol: one JSON object per line over TCP, field "op" names the message.
 *   client -> server                                  server -> client
 *   (on connecting)                                   {"op":"connected","id":I}
 *   {"op":"joinRandom","name":N,"expected":{..}}      "joined", or {"op":"joinRandomFailed"}
 *   {"op":"create","name":N,"max":2,"props":{..}}     "joined"
 *   {"op":"setProps","props":{..}}                    {"op":"props","props":{..}} to everyone in the room
 *   {"op":"event","code":C,"data":D}                  {"op":"event","code":C,"data":D,"sender":I} to the others
 *   {"op":"leave"}                                    {"op":"left"}; the others get {"op":"playerLeft","id":I,"master":M}
 * "joined" is {"op":"joined","master":I,"props":{..},"players":[{"id":I,"name":N},..]};
 * the players already there get {"op":"playerJoined","player":{"id":I,"name":N}}.
 * A random join takes the first room that is open (never full so far) and whose properties hold every
 * expected key with an equal value. Closing the connection leaves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class RelayServer
{
    class Client
    {
        public int Id;
        public string Name;
        public Room Room;
        public StreamWriter Writer;

        // Under the server's lock; a player whose connection is gone misses the message.
        public void Send(JObject message)
        {
            try { Writer.WriteLine(message.ToString(Formatting.None)); }
            catch (Exception) { }
        }

        public JObject Info()
        {
            return new JObject { ["id"] = Id, ["name"] = Name };
        }
    }

    class Room
    {
        public string Name;
        public int MaxPlayers;
        public bool Open = true;
        public int MasterId;
        public JObject Props;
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
        Program.Listen(m_listener, Serve);
    }

    void Serve(TcpClient tcp)
    {
        tcp.NoDelay = true;
        var client = new Client { Writer = new StreamWriter(tcp.GetStream(), new UTF8Encoding(false)) { AutoFlush = true } };
        lock (m_lock)
        {
            client.Id = m_nextId++;
            client.Send(new JObject { ["op"] = "connected", ["id"] = client.Id });
        }
        Program.Log("relay: player " + client.Id + " connected");
        try
        {
            using (tcp)
            {
                var reader = new StreamReader(tcp.GetStream(), new UTF8Encoding(false));
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    JObject message = JObject.Parse(line);
                    lock (m_lock) Handle(client, message);
                }
            }
        }
        catch (IOException) { }
        lock (m_lock) Leave(client);
        Program.Log("relay: player " + client.Id + " disconnected");
    }

    void Handle(Client client, JObject message)
    {
        switch ((string)message["op"])
        {
            case "joinRandom":
                {
                    client.Name = (string)message["name"];
                    var expected = (JObject)message["expected"];
                    Room room = m_rooms.FirstOrDefault(r => r.Open && expected.Properties().All(p => JToken.DeepEquals(r.Props[p.Name], p.Value)));
                    if (room == null) client.Send(new JObject { ["op"] = "joinRandomFailed" });
                    else Join(client, room);
                    break;
                }
            case "create":
                {
                    client.Name = (string)message["name"];
                    var room = new Room { Name = "room" + m_nextRoom++, MaxPlayers = (int)message["max"], MasterId = client.Id, Props = (JObject)message["props"] };
                    m_rooms.Add(room);
                    Join(client, room);
                    break;
                }
            // A player who just asked to leave may still send these until "left" reaches it.
            case "setProps":
                {
                    if (client.Room == null) break;
                    var props = (JObject)message["props"];
                    foreach (var pair in props) client.Room.Props[pair.Key] = pair.Value.DeepClone();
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
        }
    }

    void Join(Client client, Room room)
    {
        foreach (Client player in room.Players)
        {
            player.Send(new JObject { ["op"] = "playerJoined", ["player"] = client.Info() });
        }
        room.Players.Add(client);
        client.Room = room;
        if (room.Players.Count >= room.MaxPlayers) room.Open = false;

        client.Send(new JObject
        {
            ["op"] = "joined",
            ["master"] = room.MasterId,
            ["props"] = room.Props,
            ["players"] = new JArray(room.Players.Select(p => p.Info())),
        });
        Program.Log("relay: player " + client.Id + " '" + client.Name + "' joined " + room.Name + " (" + room.Players.Count + "/" + room.MaxPlayers + ")");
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
}
