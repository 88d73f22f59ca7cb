/*
 * Name table whose lookup returns a record by an id threshold.
 */
using UnityEngine;

[System.Serializable]
public class ConfigNameData
{
    public int id;
    public string name;
    public string idfb;
}

public class ConfigName : BYDataTable<ConfigNameData>
{
    public ConfigName() { }

    public ConfigNameData GetConfigID(int id)
    {
        ConfigNameData res = null;

        foreach(ConfigNameData dat in records)
        {
            // Compares with at-or-below rather than equality, so the last record with an id up to
            // the argument wins.
            if(dat.id <= id)
            {
                res = dat;
            }
        }

        return res;
    }
}
