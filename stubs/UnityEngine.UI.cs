// Stand-in for Unity's UI (UnityEngine.UI): only the text and toggle state that the scripts set and
// read; nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : Behaviour
    {
        public string text = "";
    }

    public class Toggle : Behaviour
    {
        public readonly ToggleEvent onValueChanged = new ToggleEvent();
        private bool value;

        /// <summary>
        /// Setting a new value calls the listeners.
        /// </summary>
        public bool isOn
        {
            get => value;
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    onValueChanged.listeners.ForEach(listener => listener(value));
                }
            }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            this.value = value;
        }

        public class ToggleEvent
        {
            internal readonly List<Action<bool>> listeners = new List<Action<bool>>();

            public void AddListener(Action<bool> listener)
            {
                listeners.Add(listener);
            }
        }
    }
}
