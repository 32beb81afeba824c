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

    /// <summary>
    /// The hole's owner claims the exp (its ServerRpcs require ownership), then checks its size.
    /// </summary>
    private void OnTriggerEnter(Collider other)
    {
        HoleControllerOn hole = other.GetComponent<HoleControllerOn>();
        if (hole == null || !hole.IsOwner)
            return;
        hole.ServerClaimExp(hole.NetworkObject, exp, hole.m_scale);
        hole.ServerClaimExp();
        RoomManager.Instance.GetRoomById(roomId).GameController.DespawnItem(this);
    }
}
