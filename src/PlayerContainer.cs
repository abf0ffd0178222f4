/*
 * Root object for one joined player: it first shows a customization menu, then spawns the chosen
 * player shape as its child. InitializeOnJoin must run first. It grabs PlayerInput, places the
 * menu in a horizontal slot chosen by player index, and subscribes to the menu's completion. On
 * completion, the menu is unsubscribed and destroyed, the shape prefab is spawned at the stored
 * main menu spawn point, and a static event announces the new PlayerMovement.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

public class PlayerContainer : MonoBehaviour
{
    #region Variables

    public MultiplayerEventSystem EventSystemAccess => _eventSystem;
    public PlayerInput PlayerInputAccess => _playerInput;
    public int PlayerNumber { get; private set; }

    /// <summary>
    /// Menu x offset per player index, so only indexes 0 to 3 have a slot. Example: index 2 gives x
    /// 80.
    /// </summary>
    private static int[] _uIPositions = new int[] { -230, -80, 80, 230 };

    #region Prefabs

    [Header("Player Prefabs")]
    [SerializeField] private PlayerCustomizationUIMenuManager _playerCustomizationUIPrefab;
    [SerializeField] private PlayerShapePrefabsSO _playerShapePrefabsContainer;

    private MultiplayerEventSystem _eventSystem;
    private PlayerInput _playerInput;
    private PlayerCustomizationUIMenuManager _PlayerCustomizationUIMenuManagerInstance;
    private PlayerMovement _playerMovementInstance;

    #endregion

    #region Other Private Variables

    private Vector3 _mainMenuPlayerSpawnPoint;

    #endregion Private Variables

    #endregion Variables

    #region Events

    public static event Action<PlayerMovement> NewPlayerMovementCreatedForExistingPlayerInput;

    #endregion Events

    #region Core

    private void OnDestroy()
    {
        if (_PlayerCustomizationUIMenuManagerInstance != null)
        {
            _PlayerCustomizationUIMenuManagerInstance.OnCustomizationComplete -= HandleCustomizationComplete;
        }
    }

    #endregion Core

    #region Init

    public void InitializeOnJoin(int playerIndex, Vector3 mainMenuPlayerSpawnPoint)
    {
        PlayerNumber = playerIndex;
        _playerInput = GetComponent<PlayerInput>();

        _PlayerCustomizationUIMenuManagerInstance = Instantiate(_playerCustomizationUIPrefab, transform);
        _PlayerCustomizationUIMenuManagerInstance.GetComponent<Canvas>().worldCamera = GameCamera.Instance.Camera;
        // Positions the menu's first child, and the event system is taken from this container's
        // own first child.
        _PlayerCustomizationUIMenuManagerInstance.transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = new Vector3(_uIPositions[playerIndex], 0, 0);
        _eventSystem = transform.GetChild(0).GetComponent<MultiplayerEventSystem>();
        _PlayerCustomizationUIMenuManagerInstance.Initialize(_eventSystem, playerIndex, _playerInput);

        _mainMenuPlayerSpawnPoint = mainMenuPlayerSpawnPoint;

        _PlayerCustomizationUIMenuManagerInstance.OnCustomizationComplete += HandleCustomizationComplete;
    }

    #endregion

    #region Customization / Spawning

    private void HandleCustomizationComplete(PlayerCustomizationData selectedOptions)
    {
        if (_PlayerCustomizationUIMenuManagerInstance != null)
        {
            // Unsubscribed before Destroy, so neither OnDestroy nor a later completion reaches a
            // destroyed menu.
            _PlayerCustomizationUIMenuManagerInstance.OnCustomizationComplete -= HandleCustomizationComplete;
            Destroy(_PlayerCustomizationUIMenuManagerInstance.gameObject);
            _PlayerCustomizationUIMenuManagerInstance = null;
        }

        SpawnPlayerCharacter(selectedOptions);
    }

    private void SpawnPlayerCharacter(PlayerCustomizationData selectedOptions)
    {
        // Any earlier character is destroyed first, so the container tracks only one
        // PlayerMovement.
        if (_playerMovementInstance != null)
        {
            Destroy(_playerMovementInstance.gameObject);
        }

        _playerMovementInstance = Instantiate(_playerShapePrefabsContainer.GetPlayerShapePrefab(selectedOptions.Shape), transform);
        // Every new character starts at the main menu spawn point with a fixed 90° z rotation.
        _playerMovementInstance.transform.SetPositionAndRotation(_mainMenuPlayerSpawnPoint, Quaternion.Euler(0, 0, 90));

        _playerMovementInstance.Initialize(PlayerNumber, this, selectedOptions, false);
        // The event is static, so subscribers hear about new characters from every container.
        NewPlayerMovementCreatedForExistingPlayerInput?.Invoke(_playerMovementInstance);
    }

    #endregion
}
