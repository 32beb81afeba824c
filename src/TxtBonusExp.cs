using DG.Tweening;
using TMPro;
using UnityEngine;

/// <summary>
/// The floating "+exp" text over a hole; back to its pool when it is done.
/// </summary>
public class TxtBonusExp : MonoBehaviour
{
    [SerializeField] private TextMeshPro txtExp;

    public void Spawn(int exp, float scale)
    {
        txtExp.text = $"+{exp}";
        transform.localScale = Vector3.one * scale;
        transform.DOScale(Vector3.one * scale * 1.5f, 1f).OnComplete(() => ObjectPoolingManager.Instance.DespawnPool(gameObject));
    }
}
