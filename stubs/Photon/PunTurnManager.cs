// Stand-in for PUN classic's PunTurnManager: the turn number lives in the room property "Turn";
// BeginTurn raises it, and its change starts the turn on every client (OnTurnBegins). Moves are
// room events (1 = move, 2 = final move) that reach the other players through the server and this
// client through the next frame. A turn is completed once every player in the room finished it.
using System.Collections.Generic;
using ExitGames.Client.Photon;

public interface IPunTurnManagerCallbacks
{
    void OnTurnBegins(int turn);
    void OnTurnCompleted(int turn);
    void OnPlayerMove(PhotonPlayer player, int turn, object move);
    void OnPlayerFinished(PhotonPlayer player, int turn, object move);
    void OnTurnTimeEnds(int turn);
}

public class PunTurnManager : Photon.PunBehaviour
{
    public const byte EvMove = 1;
    public const byte EvFinalMove = 2;
    const string TurnPropKey = "Turn";

    public IPunTurnManagerCallbacks TurnManagerListener;

    readonly HashSet<int> m_finishedPlayers = new HashSet<int>();

    public int Turn
    {
        get
        {
            object turn = PhotonNetwork.room == null ? null : PhotonNetwork.room.customProperties[TurnPropKey];
            return turn is int ? (int)turn : 0;
        }
    }

    public bool IsFinishedByMe
    {
        get { return m_finishedPlayers.Contains(PhotonNetwork.player.ID); }
    }

    public void BeginTurn()
    {
        if (PhotonNetwork.room == null) return;
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { TurnPropKey, Turn + 1 } });
    }

    public void SendMove(object move, bool finished)
    {
        if (IsFinishedByMe)
        {
            UnityEngine.Debug.Log("Can't SendMove. Turn is finished by this player.");
            return;
        }
        var content = new Hashtable { { "turn", Turn }, { "move", move } };
        byte code = finished ? EvFinalMove : EvMove;
        int me = PhotonNetwork.player.ID;
        if (finished) m_finishedPlayers.Add(me);
        PhotonNetwork.RaiseEvent(code, content, true);
        UnityEngine.Engine.Post(() => OnEvent(code, content, me));
    }

    void OnEnable()
    {
        PhotonNetwork.OnEventCall += OnEvent;
    }

    void OnDisable()
    {
        PhotonNetwork.OnEventCall -= OnEvent;
    }

    void OnEvent(byte eventCode, object content, int senderId)
    {
        var table = content as Hashtable;
        if (PhotonNetwork.room == null || table == null || TurnManagerListener == null) return;
        PhotonPlayer sender = PhotonNetwork.room.GetPlayer(senderId);
        int turn = table["turn"] is int ? (int)table["turn"] : 0;
        if (eventCode == EvMove)
        {
            TurnManagerListener.OnPlayerMove(sender, turn, table["move"]);
        }
        else if (eventCode == EvFinalMove)
        {
            m_finishedPlayers.Add(senderId);
            TurnManagerListener.OnPlayerFinished(sender, turn, table["move"]);
            if (turn == Turn && m_finishedPlayers.Count >= PhotonNetwork.room.playerCount)
            {
                TurnManagerListener.OnTurnCompleted(turn);
            }
        }
    }

    public override void OnLeftRoom()
    {
        m_finishedPlayers.Clear();
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey(TurnPropKey) && TurnManagerListener != null)
        {
            m_finishedPlayers.Clear();
            TurnManagerListener.OnTurnBegins(Turn);
        }
    }
}
