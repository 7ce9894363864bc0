// A plain stand-in for the Unity UI, TextMeshPro and Input System packages, so that the game's
// scripts run outside the engine. The host reads what the scripts set and presses for the player.
using System;
using UnityEngine;

namespace UnityEngine.UI
{
    public class Image : Component
    {
        float fill = 1f;
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public float fillAmount { get => fill; set => fill = Mathf.Clamp01(value); }
    }

    public class Slider : Component
    {
        float current;
        public float value { get => current; set => current = Mathf.Clamp01(value); }
    }

    public class Text : Component
    {
    }

    public class Toggle : Component
    {
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : Component
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
    }

    public class TMP_Dropdown : Component
    {
        public int value { get; set; }
    }
}

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        bool enabled;
        public event Action<CallbackContext> started;

        public struct CallbackContext
        {
        }

        public void Enable()
        {
            enabled = true;
        }

        public void Disable()
        {
            enabled = false;
        }

        // The host's press of the bound control; heard only while the action is enabled.
        public void Press()
        {
            if (enabled)
            {
                started?.Invoke(new CallbackContext());
            }
        }
    }
}
