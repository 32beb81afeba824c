using UnityEngine;

/// <summary>
/// The match clock: the level's time counts down while isCountingTime.
/// </summary>
public class GameController : MonoBehaviour
{
    public bool isCountingTime = true;
    public float m_time;

    private void Start()
    {
        m_time = Singleton<GameData>.Instance.cSVLevelData[Singleton<GameData>.Instance.m_currentLevel].Time;
    }

    private void Update()
    {
        if (isCountingTime && m_time > 0)
        {
            m_time -= Time.deltaTime;
        }
    }

    public void OnResume()
    {
        isCountingTime = true;
    }
}
