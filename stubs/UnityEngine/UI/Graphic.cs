// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
namespace UnityEngine.UI
{
    public class Graphic
    {
        public Color color { get; set; } = Color.white;
    }
}
