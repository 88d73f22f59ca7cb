/*
 * Keeps fixed sets of pre-built, inactive copies of a prefab and hands them out in turn instead of
 * creating new objects; PoolManager is a scene-wide holder of such pools. Each pool builds its
 * copies in Start, so spawning before Start has run finds no list.
 */
using System.Collections.Generic;
using UnityEngine;

public class PoolObject : MonoBehaviour
{
    public GameObject pooledObject;
    public int pooledAmount = 20;

    private int poolIndex;
    private int poolIndexMax;

    private List<GameObject> pooledObjects;

    private void Awake()
    {
        poolIndexMax = pooledAmount;
    }

    // Use this for initialization
    void Start()
    {
        poolIndex = -1;
        pooledObjects = new List<GameObject>();
        for (int i = 0; i < pooledAmount; ++i)
        {
            GameObject obj = Instantiate(pooledObject);
            obj.SetActive(false);
            obj.transform.SetParent(transform);
            obj.transform.localPosition = Vector3.zero;
            obj.name = transform.name;
            pooledObjects.Add(obj);
        }
    }

    public GameObject SpawnPoolObject()
    {
        // Round robin starting from -1: with 3 copies, calls return 0, 1, 2, 0, reusing the oldest
        // copy even if it is still active.
        ++poolIndex;

        if(poolIndex >= pooledObjects.Count)
        {
            poolIndex = 0;
        }

        pooledObjects[poolIndex].transform.localPosition = Vector3.zero;
        pooledObjects[poolIndex].SetActive(true);
        return pooledObjects[poolIndex];
    }

    public GameObject SpawnPoolObject(int index)
    {
        pooledObjects[index].SetActive(true);
        return pooledObjects[index];
    }

    public void DespawnPoolObject(GameObject go)
    {
        // Objects from other pools are left untouched.
        if(pooledObjects.Contains(go))
        {
            go.SetActive(false);
        }
    }

    public void DespawnAllPoolObject()
    {
        for(int i = 0; i < pooledAmount; ++i)
        {
            pooledObjects[i].SetActive(false);
        }
    }
}

public class PoolManager : MonoBehaviour
{

    public List<PoolObject> lstPool = new List<PoolObject>();

    public static PoolManager Instance { get; private set; }

    // Use this for initialization
    void Start()
    {
        // The first instance to start becomes Instance; later ones do not replace it.
        if(Instance == null)
        {
            Instance = this;
        }
    }

}
