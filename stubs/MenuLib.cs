// Stand-in for MenuLib (MenuLib, MenuLib.MonoBehaviors), the mod library that adds elements to the
// game's menus. Not MenuLib: only the members NexusRoles calls. The host builds the settings or
// lobby menu (BuildSettingsMenu, BuildLobbyMenu), which runs the builders; a page runs its
// builders each time it opens; clicks, slider and toggle changes call the element's callback.
using System;
using System.Collections.Generic;
using MenuLib.MonoBehaviors;
using UnityEngine;

namespace MenuLib
{
    public static class MenuAPI
    {
        private static readonly List<Action<Transform>> settingsBuilders = new(), lobbyBuilders = new();

        static MenuAPI() => EngineHost.Resetting += () =>
        {
            settingsBuilders.Clear();
            lobbyBuilders.Clear();
        };

        public static void AddElementToSettingsMenu(Action<Transform> builder) => settingsBuilders.Add(builder);
        public static void AddElementToLobbyMenu(Action<Transform> builder) => lobbyBuilders.Add(builder);

        public static Transform BuildSettingsMenu() => Build("Settings Menu", settingsBuilders);
        public static Transform BuildLobbyMenu() => Build("Lobby Menu", lobbyBuilders);

        /// <summary>
        /// localPosition is ignored, so every element sits at its parent's origin; MenuLib places
        /// the element at that position.
        /// </summary>
        public static REPOButton CreateREPOButton(string text, Action onClick, Transform parent, Vector2 localPosition = default)
        {
            REPOButton button = Create<REPOButton>(text, parent);
            button.onClick = onClick;
            return button;
        }

        /// <summary>
        /// Only the header is used, and the page has no parent here; MenuLib also applies the side,
        /// caching, dimmer and spacing arguments.
        /// </summary>
        public static REPOPopupPage CreateREPOPopupPage(string headerText, REPOPopupPage.PresetSide presetSide, bool shouldCachePage = true, bool pageDimmerVisibility = false, float spacing = 5f) =>
            Create<REPOPopupPage>(headerText, null);

        public static REPOSlider CreateREPOSlider(string text, string description, Action<string> onValueChanged, Transform parent, string[] stringOptions, string defaultOption, Vector2 localPosition = default)
        {
            REPOSlider slider = Create<REPOSlider>(text, parent);
            slider.onValueChanged = onValueChanged;
            slider.stringOptions = stringOptions;
            slider.SetValue(Math.Max(0, Array.IndexOf(stringOptions, defaultOption)), false);
            return slider;
        }

        public static REPOToggle CreateREPOToggle(string text, Action<bool> onToggle, Transform parent, Vector2 localPosition = default, string leftButtonText = "ON", string rightButtonText = "OFF", bool defaultValue = false)
        {
            REPOToggle toggle = Create<REPOToggle>(text, parent);
            toggle.onToggle = onToggle;
            toggle.state = defaultValue;
            return toggle;
        }

        private static Transform Build(string menuName, List<Action<Transform>> builders)
        {
            Transform menu = new GameObject(menuName, typeof(RectTransform)).transform;
            builders.ForEach(build => build(menu));
            return menu;
        }

        private static T Create<T>(string text, Transform parent) where T : REPOElement
        {
            GameObject element = new GameObject(text, typeof(RectTransform));
            element.transform.SetParent(parent, false);
            T component = element.AddComponent<T>();
            component.labelText = text;
            return component;
        }
    }
}

namespace MenuLib.MonoBehaviors
{
    public abstract class REPOElement : MonoBehaviour
    {
        public string labelText;
        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class REPOButton : REPOElement
    {
        public Action onClick;
    }

    public class REPOSlider : REPOElement
    {
        public string[] stringOptions;
        public int value;
        public Action<string> onValueChanged;

        public void SetValue(int index, bool invokeCallback)
        {
            value = Math.Clamp(index, 0, stringOptions.Length - 1);
            if (invokeCallback)
            {
                onValueChanged?.Invoke(stringOptions[value]);
            }
        }
    }

    public class REPOToggle : REPOElement
    {
        public bool state;
        public Action<bool> onToggle;

        public void SetState(bool newState, bool invokeCallback)
        {
            state = newState;
            if (invokeCallback)
            {
                onToggle?.Invoke(state);
            }
        }
    }

    public class REPOPopupPage : REPOElement
    {
        public enum PresetSide { Left, Right }

        public bool isOpen;
        private readonly List<Action<Transform>> builders = new();

        public void AddElementToScrollView(Func<Transform, RectTransform> builder, float topPadding = 0f, float bottomPadding = 0f) =>
            builders.Add(parent => builder(parent));

        public void AddElement(Action<Transform> builder) => builders.Add(builder);

        public void OpenPage(bool openOnTop)
        {
            builders.ForEach(build => build(transform));
            isOpen = true;
        }

        public void ClosePage(bool closePagesAddedOnTop) => isOpen = false;
    }
}
