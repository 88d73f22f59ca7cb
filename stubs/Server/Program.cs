/*
 * Stand-in servers for the game's online parts, both on 127.0.0.1: the game-server relay that the
 * Photon stand-in talks to (RelayServer.cs) and the leaderboard web service (LeaderboardServer.cs).
 * Ports: --relay-port N / RELAY_PORT (default 5055), --leaderboard-port N / LEADERBOARD_PORT
 * (default 30001). Runs until stopped.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

public static class Program
{
    public static void Main(string[] args)
    {
        int relayPort = Port(args, "--relay-port", "RELAY_PORT", 5055);
        int leaderboardPort = Port(args, "--leaderboard-port", "LEADERBOARD_PORT", 30001);

        new RelayServer(IPAddress.Loopback, relayPort).Start();
        new LeaderboardServer(IPAddress.Loopback, leaderboardPort).Start();
        Console.WriteLine("relay on 127.0.0.1:" + relayPort + ", leaderboard on 127.0.0.1:" + leaderboardPort);
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Accepts connections on a background thread and serves each on a thread of its own.</summary>
    public static void Listen(TcpListener listener, Action<TcpClient> serve)
    {
        listener.Start();
        new Thread(() =>
        {
            while (true)
            {
                TcpClient tcp = listener.AcceptTcpClient();
                new Thread(() => serve(tcp)) { IsBackground = true }.Start();
            }
        }) { IsBackground = true }.Start();
    }

    static int Port(string[] args, string option, string env, int fallback)
    {
        string value = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == option) value = args[i + 1];
        }
        if (value == null) value = Environment.GetEnvironmentVariable(env);
        int port;
        return int.TryParse(value, out port) ? port : fallback;
    }

    public static void Log(string text)
    {
        Console.WriteLine(DateTime.Now.ToString("HH:mm:ss") + " " + text);
    }
}
