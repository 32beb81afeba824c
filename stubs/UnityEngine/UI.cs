// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events) and TextMesh Pro (TMPro): the
// widgets keep their values; a text reports each change to Engine.Changed. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public class UnityEvent
    {
        readonly List<Action> listeners = new List<Action>();
        public void AddListener(Action call) => listeners.Add(call);
        public void Invoke() => listeners.ForEach(l => l());
    }
}

namespace UnityEngine.UI
{
    /// <summary>A click is onClick.Invoke().</summary>
    public class Button : MonoBehaviour
    {
        public Events.UnityEvent onClick = new Events.UnityEvent();
    }

    public class Slider : MonoBehaviour
    {
        /// <summary>
        /// A plain field: nothing clamps it to maxValue, unlike Unity's Slider, whose value setter
        /// clamps it between minValue and maxValue.
        /// </summary>
        public float value;
        public float maxValue = 1;
    }

    public class Image : MonoBehaviour
    {
        public float fillAmount = 1;
        public float alpha = 1;
    }

    public class Text : MonoBehaviour
    {
        [SerializeField] private string m_Text = "";
        public string text { get => m_Text; set { if (m_Text != value) Engine.Report(gameObject, m_Text = value); } }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        [UnityEngine.SerializeField] private string m_text = "";
        public string text { get => m_text; set { if (m_text != value) UnityEngine.Engine.Report(gameObject, m_text = value); } }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : UnityEngine.MonoBehaviour
    {
        public string text = "";
    }
}
