/*
 * Sets one map tile's scale and its rotation from Euler angles.
 */
using UnityEngine;

/// <summary>
/// One map tile.
/// </summary>
public class ItemGridController : MonoBehaviour
{
    public void Init(Vector3 scale, Vector3 rotation)
    {
        transform.localScale = scale;
        transform.rotation = Quaternion.Euler(rotation);
    }
}
