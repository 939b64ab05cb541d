// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
namespace UnityEngine
{
    public class RectTransform
    {
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);
    }
}
