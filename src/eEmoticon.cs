/*
 * The emoticons an opponent can show. EmoticonManager groups HAPPY and LOVE as happy faces and
 * ANGRY, SAD and THINKING as sad ones.
 */
public enum eEmoticon
{
    HAPPY,
    LOVE,
    ANGRY,
    SAD,
    THINKING
}
