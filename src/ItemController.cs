using UnityEngine;

/// <summary>
/// An item on the map. The hole that reaches it claims its exp, and its room's game controller
/// despawns it.
/// </summary>
public class ItemController : MonoBehaviour
{
    public int exp;
    public int temp;
    public string roomId;

    public void Init(Vector3 scale, int exp, Vector3 rotation, int temp, string roomId)
    {
        transform.localScale = scale;
        transform.rotation = Quaternion.Euler(rotation);
        this.exp = exp;
        this.temp = temp;
        this.roomId = roomId;
    }
}
