// Stand-in for Unity's UI package (and the UI Toolkit namespace that the scripts import unused).
namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;

        // There is no renderer to size the image for.
        public void SetNativeSize() { }
    }
}

// The scripts import this namespace and use nothing from it.
namespace UnityEngine.UIElements
{
    class Unused { }
}
