// Stand-in for the game engine's UI modules (UnityEngine.UI, UnityEngine.Events,
// UnityEngine.EventSystems): the host clicks through Engine.Click.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T arg);

    public class UnityEvent
    {
        private List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }

        public void Invoke() { new List<UnityAction>(listeners).ForEach(l => l()); }

        internal UnityEvent Copy() { return new UnityEvent { listeners = new List<UnityAction>(listeners) }; }
    }

    public class UnityEvent<T>
    {
        private List<UnityAction<T>> listeners = new List<UnityAction<T>>();

        public void AddListener(UnityAction<T> call) { listeners.Add(call); }

        public void Invoke(T arg) { new List<UnityAction<T>>(listeners).ForEach(l => l(arg)); }

        internal UnityEvent<T> Copy() { return new UnityEvent<T> { listeners = new List<UnityAction<T>>(listeners) }; }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// An empty class in this stub, while Unity's EventSystem dispatches pointer and keyboard input
    /// to the UI each frame.
    /// </summary>
    public class EventSystem : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Button : Behaviour
    {
        public bool interactable = true;
        public UnityEvent onClick = new UnityEvent();

        internal override Component Copy()
        {
            var copy = (Button)base.Copy();
            copy.onClick = onClick.Copy();
            return copy;
        }
    }

    public class Text : Behaviour
    {
        public string text = "";
    }

    /// <summary>A click flips isOn and calls the listeners; setting isOn in code calls none.</summary>
    public class Toggle : Behaviour
    {
        public bool isOn = true;
        public bool interactable = true;
        public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

        internal override Component Copy()
        {
            var copy = (Toggle)base.Copy();
            copy.onValueChanged = onValueChanged.Copy();
            return copy;
        }
    }
}
