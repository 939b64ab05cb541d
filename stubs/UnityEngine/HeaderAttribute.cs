// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Inspector heading above serialized fields; has no effect here.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
