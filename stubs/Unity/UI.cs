// Stand-in for Unity's UI and TextMeshPro components; each visible change prints one line.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        private bool _interactable = true;

        /// <summary>
        /// Nothing here raises onClick from pointer or submit input as Unity's Button does; it
        /// fires only when Invoke is called.
        /// </summary>
        public ButtonClickedEvent onClick { get; } = new ButtonClickedEvent();

        public bool interactable
        {
            get => _interactable;
            set
            {
                if (value != _interactable)
                {
                    UnityStandIn.Engine.Show(this, value ? "on" : "off");
                }
                _interactable = value;
            }
        }

        public class ButtonClickedEvent
        {
            private readonly List<Action> listeners = new List<Action>();

            public void AddListener(Action call) => listeners.Add(call);
            public void RemoveListener(Action call) => listeners.Remove(call);

            public void Invoke()
            {
                foreach (Action call in listeners.ToArray())
                {
                    call();
                }
            }
        }
    }

    public class Image : MonoBehaviour
    {
        private Sprite _sprite;

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public Sprite sprite
        {
            get => _sprite;
            set
            {
                _sprite = value;
                UnityStandIn.Engine.Show(this, "image " + value?.name);
            }
        }
    }

    public class RawImage : MonoBehaviour
    {
        private Texture _texture;

        public Texture texture
        {
            get => _texture;
            set
            {
                _texture = value;
                UnityStandIn.Engine.Show(this, $"image {value?.name} {value?.width}x{value?.height}");
            }
        }
    }
}

namespace TMPro
{
    /// <summary>
    /// TMP_Text is abstract in TextMeshPro; here it is concrete and can be added as a component
    /// itself.
    /// </summary>
    public class TMP_Text : MonoBehaviour
    {
        private string _text;

        public string text
        {
            get => _text;
            set
            {
                if (value != _text)
                {
                    UnityStandIn.Engine.Show(this, "text: " + value);
                }
                _text = value;
            }
        }
    }
}
