// Stand-in for the Universal Render Pipeline's 2D lights: a point light that keeps its radii.
namespace UnityEngine.Experimental.Rendering.Universal
{
    public class Light2D : Component
    {
        public float pointLightInnerRadius, pointLightOuterRadius;
    }
}

// The scripts import this namespace and use nothing from it.
namespace UnityEngine.Rendering.Universal
{
    class Unused { }
}
