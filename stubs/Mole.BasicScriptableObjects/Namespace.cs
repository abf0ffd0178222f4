// Stand-in for the Mole.BasicScriptableObjects package: the game names this namespace in a using directive but calls nothing from it.
namespace Mole.BasicScriptableObjects
{
    internal static class Namespace { }
}
