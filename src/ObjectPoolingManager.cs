/*
 * Keeps a list of copies per prefab name. SpawnPooling reuses the first inactive copy or
 * instantiates a new one, and DespawnPool only deactivates a copy so a later spawn can reuse it.
 * For example, a first "Item_Box" spawn makes a copy; after it is despawned, the next spawn moves
 * and reactivates that same copy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Pools copies of prefabs by name: an inactive copy is reused before a new one is made.
/// </summary>
public class ObjectPoolingManager : MonoBehaviour
{
    public static ObjectPoolingManager Instance;
    [SerializeField] private List<GameObject> prefabs = new List<GameObject>();
    private Dictionary<string, List<GameObject>> pools = new Dictionary<string, List<GameObject>>();

    private void Awake()
    {
        // The most recent Awake wins if there are several managers.
        Instance = this;
    }

    public GameObject GetPoolingPrefabByName(string name)
    {
        return prefabs.FirstOrDefault(prefab => prefab.name == name);
    }

    public GameObject SpawnPooling(string name, Vector3 position)
    {
        return SpawnPooling(name, position, Quaternion.identity);
    }

    public GameObject SpawnPooling(string name, Vector3 position, Quaternion rotation)
    {
        if (!pools.TryGetValue(name, out List<GameObject> pool))
        {
            pool = pools[name] = new List<GameObject>();
        }
        // Destroyed copies compare equal to null in Unity, so they are dropped before a free copy
        // is searched for.
        pool.RemoveAll(copy => copy == null);
        GameObject obj = pool.FirstOrDefault(copy => !copy.activeSelf);
        if (obj == null)
        {
            // A name with no matching prefab gives Instantiate null, which throws.
            obj = Instantiate(GetPoolingPrefabByName(name), position, rotation);
            pool.Add(obj);
        }
        obj.transform.position = position;
        obj.transform.rotation = rotation;
        obj.SetActive(true);
        return obj;
    }

    public void DespawnPool(GameObject obj)
    {
        obj.SetActive(false);
    }
}
