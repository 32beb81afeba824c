/*
 * Holds the gameplay popup, which World assigns directly.
 */
using UnityEngine;

public class MainCanvas : MonoBehaviour
{
    public PopupGameplay popupGameplay;
}
