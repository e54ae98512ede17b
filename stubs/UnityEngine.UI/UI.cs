// Stand-in for Unity's UI components: Graphic, Text, Image, Button, Slider, InputField and
// Toggle, holding their state and raising their events when the host acts on them.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Slider clamps, then rounds when wholeNumbers is set, and like Toggle raises its event only
    /// on a change; Press and EndEdit act out a tap and a finished edit.
    /// </summary>
    public class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
    }

    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        [SerializeField]
        protected string m_Text = "";
        public int fontSize = 14;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        /// <summary>The height the text wants: a line of fontSize for each line of the text.</summary>
        public float preferredHeight
        {
            // Ignores font and wrapping, unlike Unity's text layout: two lines at size 14 give 2 ×
            // 14 × 1.2 = 33.6.
            get { return (m_Text.Split('\n').Length) * fontSize * 1.2f; }
        }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public Graphic targetGraphic;
        public Image image
        {
            get { return targetGraphic as Image ?? GetComponent<Image>(); }
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        /// <summary>What a tap on the button does: its listeners run when it is active and interactable.</summary>
        public void Press()
        {
            if (interactable && isActiveAndEnabled)
            {
                onClick.Invoke();
            }
        }

        public void OnPointerClick(PointerEventData _eventData)
        {
            Press();
        }
    }

    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;
        public SliderEvent onValueChanged = new SliderEvent();
        [SerializeField]
        float m_Value;

        public float value
        {
            get { return m_Value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (wholeNumbers)
                {
                    v = Mathf.Round(v);
                }
                if (v != m_Value)
                {
                    m_Value = v;
                    onValueChanged.Invoke(v);
                }
            }
        }
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        public ToggleEvent onValueChanged = new ToggleEvent();
        [SerializeField]
        bool m_IsOn;

        public bool isOn
        {
            get { return m_IsOn; }
            set
            {
                if (m_IsOn != value)
                {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string> { }

        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [SerializeField]
        string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set
            {
                m_Text = value ?? "";
                // Fires on every assignment, even of the same text, where Unity's InputField
                // returns early when the text is unchanged.
                onValueChanged.Invoke(m_Text);
            }
        }

        /// <summary>What typing into the field and leaving it does.</summary>
        public void EndEdit(string _text)
        {
            text = _text;
            onEndEdit.Invoke(m_Text);
        }
    }

    public static class LayoutUtility
    {
        public static float GetPreferredHeight(RectTransform _rect)
        {
            Text text = _rect.GetComponent<Text>();
            return text != null ? text.preferredHeight : _rect.sizeDelta.y;
        }
    }
}
