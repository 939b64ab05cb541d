// Plain stand-in for the Unity engine (not the engine): only the members the launcher scripts use.
namespace UnityEngine
{
    /// <summary>
    /// Only holds the active flag; the host reads activeSelf to see what is shown.
    /// </summary>
    public class GameObject
    {
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value)
        {
            activeSelf = value;
        }
    }
}
