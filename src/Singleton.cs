using UnityEngine;

/// <summary>
/// The scene's one T; where the scene has none, one is made on a new object.
/// </summary>
public static class Singleton<T> where T : MonoBehaviour
{
    private static T instance;

    public static T Instance
    {
        get
        {
            if (!instance)
            {
                instance = Object.FindFirstObjectByType<T>();
                if (!instance)
                {
                    instance = new GameObject(typeof(T).Name).AddComponent<T>();
                }
            }
            return instance;
        }
    }
}
