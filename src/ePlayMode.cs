/*
 * The game modes. NONE means no game is running.
 */
public enum ePlayMode
{
    OFFLINE_10x10 = 0,
    OFFLINE_8x8,
    AI_SCORE,
    AI_KILL,
    NONE
}
