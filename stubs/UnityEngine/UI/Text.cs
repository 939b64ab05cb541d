// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = string.Empty;
    }
}
