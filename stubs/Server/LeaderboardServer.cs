/*
 * Stand-in for the game's leaderboard web service (game-server.example:30001/leaderboard), kept
 * in memory. Plain HTTP/1.1 on a TcpListener; the request target may be in absolute form (the
 * client reaches it through its http_proxy setting) or origin form.
 *
 * The query after "!&;" is base64 of "request=...&package_game_name=...&user_id=...&...":
 *   request=update        stores user_id, user_name, user_score for the package; score_overwrite=1
 *                         replaces the score, otherwise the higher score is kept. Answers "OK".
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
using System.Threading;

public class LeaderboardServer
{
    class Entry
    {
        public string Id, Name;
        public long Score;
        public long Order;
    }

    const int ENTRIES_AROUND = 5;

    readonly TcpListener m_listener;
    readonly Dictionary<string, Dictionary<string, Entry>> m_boards = new Dictionary<string, Dictionary<string, Entry>>();
    long m_order;

    public LeaderboardServer(IPAddress address, int port)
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
        try
        {
            using (tcp)
            using (var stream = tcp.GetStream())
            {
                stream.ReadTimeout = 10000;
                var reader = new StreamReader(stream, Encoding.ASCII);
                string requestLine = reader.ReadLine();
                if (requestLine == null) return;
                string header;
                while (!string.IsNullOrEmpty(header = reader.ReadLine())) { }

                int status;
                string body = Answer(requestLine, out status);
                Program.Log("leaderboard: " + requestLine + " -> " + status);
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                string head = "HTTP/1.1 " + status + (status == 200 ? " OK" : status == 404 ? " Not Found" : " Bad Request") + "\r\n" +
                    "Content-Type: text/plain; charset=utf-8\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n";
                byte[] headBytes = Encoding.ASCII.GetBytes(head);
                stream.Write(headBytes, 0, headBytes.Length);
                stream.Write(bytes, 0, bytes.Length);
            }
        }
        catch (IOException) { }
    }

    string Answer(string requestLine, out int status)
    {
        status = 400;
        string[] parts = requestLine.Split(' ');
        if (parts.Length < 2 || parts[0] != "GET") return "bad request";

        string target = parts[1];
        if (target.StartsWith("http://", StringComparison.OrdinalIgnoreCase))
        {
            int slash = target.IndexOf('/', "http://".Length);
            target = slash < 0 ? "/" : target.Substring(slash);
        }
        int question = target.IndexOf('?');
        string path = question < 0 ? target : target.Substring(0, question);
        if (path != "/leaderboard")
        {
            status = 404;
            return "not found";
        }

        string query = question < 0 ? "" : target.Substring(question + 1);
        int marker = query.IndexOf("!&;", StringComparison.Ordinal);
        if (marker < 0) return "missing !&; query";
        Dictionary<string, string> args;
        try
        {
            string base64 = Uri.UnescapeDataString(query.Substring(marker + 3));
            args = Encoding.UTF8.GetString(Convert.FromBase64String(base64)).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .GroupBy(p => p[0])
                .ToDictionary(g => g.Key, g => g.Last().Length > 1 ? g.Last()[1] : "");
        }
        catch (FormatException) { return "bad base64"; }

        string request, package, userId;
        args.TryGetValue("request", out request);
        args.TryGetValue("package_game_name", out package);
        args.TryGetValue("user_id", out userId);
        if (string.IsNullOrEmpty(package) || string.IsNullOrEmpty(userId)) return "missing package_game_name or user_id";

        lock (m_boards)
        {
            Dictionary<string, Entry> board;
            if (!m_boards.TryGetValue(package, out board)) m_boards[package] = board = new Dictionary<string, Entry>();

            if (request == "update")
            {
                string name, scoreText, overwrite;
                args.TryGetValue("user_name", out name);
                args.TryGetValue("user_score", out scoreText);
                args.TryGetValue("score_overwrite", out overwrite);
                long score;
                if (!long.TryParse(scoreText, out score)) return "bad user_score";

                Entry entry;
                if (!board.TryGetValue(userId, out entry))
                {
                    board[userId] = entry = new Entry { Id = userId, Score = score, Order = m_order++ };
                }
                else if (overwrite == "1" || score > entry.Score)
                {
                    entry.Score = score;
                }
                entry.Name = name ?? "";
                status = 200;
                return "OK";
            }

            if (request == "getrangerank")
            {
                List<Entry> sorted = board.Values.OrderByDescending(e => e.Score).ThenBy(e => e.Order).ToList();
                Entry me;
                board.TryGetValue(userId, out me);
                long myScore = me != null ? me.Score : 0;
                int rank = me != null ? sorted.IndexOf(me) + 1 : 0;

                int position = me != null ? rank - 1 : sorted.Count(e => e.Score > 0);
                int first = Math.Max(0, Math.Min(position - ENTRIES_AROUND, sorted.Count - 2 * ENTRIES_AROUND - 1));
                List<Entry> around = sorted.Skip(first).Take(2 * ENTRIES_AROUND + 1).ToList();

                status = 200;
                return rank + "~^" + myScore + "~^" + around.Count + "~^" +
                    string.Join("@$", around.Select(e => e.Id + "!&" + e.Name + "!&" + e.Score));
            }
        }
        return "unknown request";
    }
}
