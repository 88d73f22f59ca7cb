/*
 * Stand-in for the game's leaderboard web service (game-server.example:30001/leaderboard), kept
 * in memory. Plain HTTP/1.1 on a TcpListener; the request target may be in absolute form (the
 * client reaches it through its http_proxy setting) or origin form: either way the query follows "!&;".
 *
 * The query is base64 of "request=...&user_id=...&...":
 *   request=update        stores user_id, user_name, user_score (the game always overwrites). Answers "OK".
 *   request=getrangerank  answers "rank~^score~^count~^entries": the user's rank (1 = best) and score
 *                         (0 and 0 when unknown), then the entries around that score, best first,
 *                         each "id!&name!&score", joined by "@$".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

public class LeaderboardServer
{
    class Entry
    {
        public string Id, Name;
        public long Score;
    }

    const int ENTRIES_AROUND = 5;

    readonly TcpListener m_listener;
    readonly List<Entry> m_entries = new List<Entry>();

    public LeaderboardServer(IPAddress address, int port)
    {
        m_listener = new TcpListener(address, port);
    }

    public void Start()
    {
        Program.Listen(m_listener, Serve);
    }

    void Serve(TcpClient tcp)
    {
        using (tcp)
        {
            NetworkStream stream = tcp.GetStream();
            var reader = new StreamReader(stream, Encoding.ASCII);
            string requestLine = reader.ReadLine();
            while (reader.ReadLine().Length > 0) { }

            string target = requestLine.Split(' ')[1];
            byte[] body = Encoding.UTF8.GetBytes(Answer(target.Substring(target.IndexOf("!&;", StringComparison.Ordinal) + 3)));
            Program.Log("leaderboard: " + requestLine);
            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
            stream.Write(head, 0, head.Length);
            stream.Write(body, 0, body.Length);
        }
    }

    string Answer(string base64)
    {
        var args = new Dictionary<string, string>();
        foreach (string pair in Encoding.UTF8.GetString(Convert.FromBase64String(base64)).Split('&'))
        {
            int equals = pair.IndexOf('=');
            if (equals > 0) args[pair.Substring(0, equals)] = pair.Substring(equals + 1);
        }
        string userId = args["user_id"];

        lock (m_entries)
        {
            Entry me = m_entries.Find(e => e.Id == userId);
            if (args["request"] == "update")
            {
                if (me == null) m_entries.Add(me = new Entry { Id = userId });
                me.Name = args["user_name"];
                me.Score = long.Parse(args["user_score"]);
                return "OK";
            }

            // getrangerank; equal scores keep the order the entries came in.
            List<Entry> sorted = m_entries.OrderByDescending(e => e.Score).ToList();
            int rank = me != null ? sorted.IndexOf(me) + 1 : 0;
            int position = me != null ? rank - 1 : sorted.Count(e => e.Score > 0);
            int first = Math.Max(0, Math.Min(position - ENTRIES_AROUND, sorted.Count - 2 * ENTRIES_AROUND - 1));
            List<Entry> around = sorted.Skip(first).Take(2 * ENTRIES_AROUND + 1).ToList();
            return rank + "~^" + (me != null ? me.Score : 0) + "~^" + around.Count + "~^" +
                string.Join("@$", around.Select(e => e.Id + "!&" + e.Name + "!&" + e.Score));
        }
    }
}
