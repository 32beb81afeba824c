using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The match's booster bars (UpSize, Indicator, Magnet, Freeze), the ice over the screen and the
/// indicator.
/// </summary>
public class PopupGameplay : MonoBehaviour
{
    public List<Slider> ListProgressBooster = new List<Slider>();
    public List<Image> listImgIce = new List<Image>();
    [SerializeField] private GameObject indicator;

    public void UpdateSlider(int index, TimeSpan timeLeft)
    {
        ListProgressBooster[index].gameObject.SetActive(true);
        ListProgressBooster[index].value = (float)timeLeft.TotalSeconds;
    }

    public void OffInidicator()
    {
        indicator.SetActive(false);
    }
}
