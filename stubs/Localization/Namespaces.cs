// Stand-in for the Unity Localization package: the game names UnityEngine.Localization and UnityEngine.Localization.Components in using directives but calls nothing from them.
namespace UnityEngine.Localization
{
    internal static class Namespace { }
}

namespace UnityEngine.Localization.Components
{
    internal static class Namespace { }
}
