/*
 * The game modes. OFFLINE_10x10 must stay 0: GridMap tests the classic 10x10 mode as
 * (int)lastPlayMode == 0. NONE means no game is running.
 */
public enum ePlayMode
{
    OFFLINE_10x10 = 0,
    OFFLINE_8x8,
    AI_SCORE,
    AI_KILL,
    NONE
}
