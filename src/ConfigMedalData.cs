/*
 * One medal tier. id runs 1..5 and indexes the medal sprite lists (id - 1); the other fields are
 * the thresholds per mode: best score for the classic modes, win points (3 per win) for the
 * modes against the computer.
 */
using System;

[Serializable]
public class ConfigMedalData
{
    public int id;
    public int score10x10;
    public int score8x8;
    public int winGetScore;
    public int winKiller;
}
