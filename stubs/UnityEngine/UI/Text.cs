// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;

namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        private string value = string.Empty;

        /// <summary>
        /// Host side: raised with the new text whenever it changes.
        /// </summary>
        public event Action<string> TextChanged;

        public string text
        {
            get { return value; }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                    TextChanged?.Invoke(value);
                }
            }
        }
    }
}
