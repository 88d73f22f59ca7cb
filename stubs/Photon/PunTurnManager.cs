// Stand-in for PUN classic's PunTurnManager: the turn number lives in the room property "Turn";
// BeginTurn raises it, and its change starts the turn on every client (OnTurnBegins). Moves are
// room events (1 = move, 2 = final move) that reach the other player through the server and this
// client through the next frame. After its final move a player sends no more until the next turn.
using ExitGames.Client.Photon;

public interface IPunTurnManagerCallbacks
{
    void OnTurnBegins(int turn);
    void OnPlayerMove(PhotonPlayer player, int turn, object move);
    void OnPlayerFinished(PhotonPlayer player, int turn, object move);
    // Not raised here: no turn has a duration (NetworkPhoton times the turns), and only the mover finishes one.
    void OnTurnCompleted(int turn);
    void OnTurnTimeEnds(int turn);
}

public class PunTurnManager : Photon.PunBehaviour
{
    const byte EvMove = 1;
    const byte EvFinalMove = 2;
    const string TurnPropKey = "Turn";

    public IPunTurnManagerCallbacks TurnManagerListener;

    bool m_finishedByMe;

    public int Turn
    {
        get
        {
            object turn = PhotonNetwork.room == null ? null : PhotonNetwork.room.customProperties[TurnPropKey];
            return turn is int ? (int)turn : 0;
        }
    }

    public void BeginTurn()
    {
        PhotonNetwork.room.SetCustomProperties(new Hashtable { { TurnPropKey, Turn + 1 } });
    }

    public void SendMove(object move, bool finished)
    {
        if (m_finishedByMe)
        {
            UnityEngine.Debug.Log("Can't SendMove. Turn is finished by this player.");
            return;
        }
        var content = new Hashtable { { "turn", Turn }, { "move", move } };
        byte code = finished ? EvFinalMove : EvMove;
        int me = PhotonNetwork.player.ID;
        m_finishedByMe = finished;
        PhotonNetwork.RaiseEvent(code, content);
        UnityEngine.Engine.Post(() => OnEvent(code, content, me));
    }

    internal void OnEvent(byte eventCode, object content, int senderId)
    {
        if (PhotonNetwork.room == null) return;
        var table = (Hashtable)content;
        PhotonPlayer sender = PhotonNetwork.room.GetPlayer(senderId);
        if (eventCode == EvMove)
        {
            TurnManagerListener.OnPlayerMove(sender, (int)table["turn"], table["move"]);
        }
        else
        {
            TurnManagerListener.OnPlayerFinished(sender, (int)table["turn"], table["move"]);
        }
    }

    public override void OnLeftRoom()
    {
        m_finishedByMe = false;
    }

    public override void OnPhotonCustomRoomPropertiesChanged(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey(TurnPropKey))
        {
            m_finishedByMe = false;
            TurnManagerListener.OnTurnBegins(Turn);
        }
    }
}
