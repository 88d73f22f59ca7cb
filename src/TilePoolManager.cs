/*
 * Fixed-size pool of tile objects. Awake creates maxObject copies of prefabPool, parents them here
 * and deactivates them. SpawnTile hands them out in round-robin order, SpawnObject hands out a
 * given index, and DeSpawn deactivates only objects that belong to the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilePoolManager : MonoBehaviour
{
    public static TilePoolManager Instance;

    public Transform prefabPool;
    List<GameObject> lsPool = new List<GameObject>();
    public int maxObject = 100;

    /// <summary>
    /// Starts at -1, so the first SpawnTile call returns index 0.
    /// </summary>
    private int currentIndex = -1;

    void Awake()
    {
        Instance = this;

        for (int i = 0; i < maxObject; i++)
        {
            Transform objectPool = Instantiate(prefabPool, Vector3.zero, Quaternion.identity);
            lsPool.Add(objectPool.gameObject);
            objectPool.SetParent(transform);
            objectPool.gameObject.SetActive(false);
        }
    }

    public GameObject SpawnObject(int index)
    {
        // The index must lie in 0 to maxObject-1.
        GameObject g = lsPool[index];
        g.SetActive(true);
        return g;
    }

    public GameObject SpawnTile()
    {
        currentIndex++;
        // Wraps around: with 100 objects the 101st call returns index 0 again, whether or not that
        // tile is still in use.
        if(currentIndex >= lsPool.Count)
        {
            currentIndex = 0;
        }
        GameObject g = lsPool[currentIndex];
        g.SetActive(true);
        return g;
    }
    
    public void DeSpawn(GameObject go)
    {
        // Objects that did not come from the pool are ignored.
        if (lsPool.Contains(go))
        {
            go.SetActive(false);

        }
    }
}
