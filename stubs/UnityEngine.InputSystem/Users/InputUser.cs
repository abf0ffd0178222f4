// Stand-in for UnityEngine.InputSystem.Users.InputUser (Input System package): the pairing of devices to one PlayerInput.
namespace UnityEngine.InputSystem.Users
{
    public struct InputUser
    {
        readonly PlayerInput m_Player;

        internal InputUser(PlayerInput player) { m_Player = player; }

        /// <summary>Releases the player's devices, so they can join again.</summary>
        public void UnpairDevicesAndRemoveUser()
        {
            if (m_Player is object) m_Player.UnpairDevices();
        }
    }
}
