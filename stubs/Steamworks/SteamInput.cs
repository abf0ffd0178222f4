// Stand-in for Steamworks.SteamInput (Steamworks.NET): Steam Input is up but sees no controllers (the game's devices come from the input stand-in).
namespace Steamworks
{
    public static class SteamInput
    {
        public static bool Init(bool bExplicitlyCallRunFrame) => true;
        public static bool Shutdown() => true;
        public static void RunFrame(bool bReservedValue = true) { }
        public static int GetConnectedControllers(InputHandle_t[] handlesOut) => 0;
    }
}
