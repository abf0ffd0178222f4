// Stand-in for SteamManager (Steamworks.NET's Unity glue, global namespace): the stand-in Steam is always up.
using UnityEngine;

[DisallowMultipleComponent]
public class SteamManager : MonoBehaviour
{
    /// <summary>True when Steam is up; the stand-in Steam always is.</summary>
    public static bool Initialized => true;
}
