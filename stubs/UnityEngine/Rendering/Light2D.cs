// Stand-in for UnityEngine.Rendering.Universal.Light2D (URP 2D lights): a component that can be switched on and off; lights nothing.
namespace UnityEngine.Rendering.Universal
{
    public class Light2D : Behaviour { }
}
