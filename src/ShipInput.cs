// GENERATED AUTOMATICALLY FROM 'Assets/ShipInput.inputactions'

using System;
using UnityEngine;
using UnityEngine.Experimental.Input;


/// <summary>
/// Wraps an input actions asset and exposes its Player map and four actions. Each is looked up by
/// name the first time Player is read.
/// </summary>
[Serializable]
public class ShipInput : InputActionAssetReference
{
    public ShipInput()
    {
    }
    public ShipInput(InputActionAsset asset)
        : base(asset)
    {
    }
    private bool m_Initialized;
    /// <summary>
    /// Maps and actions are found by their string names, which must match the asset.
    /// </summary>
    private void Initialize()
    {
        // Player
        m_Player = asset.GetActionMap("Player");
        m_Player_Shoot = m_Player.GetAction("Shoot");
        m_Player_Harpoon = m_Player.GetAction("Harpoon");
        m_Player_Movement = m_Player.GetAction("Movement");
        m_Player_Rotation = m_Player.GetAction("Rotation");
        m_Initialized = true;
    }
    private void Uninitialize()
    {
        m_Player = null;
        m_Player_Shoot = null;
        m_Player_Harpoon = null;
        m_Player_Movement = null;
        m_Player_Rotation = null;
        m_Initialized = false;
    }
    public void SetAsset(InputActionAsset newAsset)
    {
        // Assigning the same asset does nothing. Otherwise the cached lookups are cleared so the
        // next Player access resolves against the new asset.
        if (newAsset == asset) return;
        if (m_Initialized) Uninitialize();
        asset = newAsset;
    }

    public override void MakePrivateCopyOfActions()
    {
        // ScriptableObject.Instantiate clones the asset, so this wrapper's actions are separate
        // objects from other users of the original.
        SetAsset(ScriptableObject.Instantiate(asset));
    }

    // Player
    private InputActionMap m_Player;
    private InputAction m_Player_Shoot;
    private InputAction m_Player_Harpoon;
    private InputAction m_Player_Movement;
    private InputAction m_Player_Rotation;
    public struct PlayerActions
    {
        private ShipInput m_Wrapper;
        /// <summary>
        /// The struct holds only the wrapper, and each property reads the wrapper's field when
        /// called.
        /// </summary>
        public PlayerActions(ShipInput wrapper) { m_Wrapper = wrapper; }
        public InputAction @Shoot { get { return m_Wrapper.m_Player_Shoot; } }
        public InputAction @Harpoon { get { return m_Wrapper.m_Player_Harpoon; } }
        public InputAction @Movement { get { return m_Wrapper.m_Player_Movement; } }
        public InputAction @Rotation { get { return m_Wrapper.m_Player_Rotation; } }
        public InputActionMap Get() { return m_Wrapper.m_Player; }
        public void Enable() { Get().Enable(); }
        public void Disable() { Get().Disable(); }
        public bool enabled { get { return Get().enabled; } }
        public InputActionMap Clone() { return Get().Clone(); }
        /// <summary>
        /// Lets a PlayerActions value be passed wherever an InputActionMap is expected.
        /// </summary>
        public static implicit operator InputActionMap(PlayerActions set) { return set.Get(); }
    }
    public PlayerActions @Player
    {
        get
        {
            // The lookups are made lazily on the first read, and again after SetAsset has cleared
            // them.
            if (!m_Initialized) Initialize();
            return new PlayerActions(this);
        }
    }
    private int m_KbmSchemeIndex = -1;
    public InputControlScheme KbmScheme
    {
        get
        {
            // -1 marks an index not yet looked up. After the first read it is cached and reused.
            if (m_KbmSchemeIndex == -1) m_KbmSchemeIndex = asset.GetControlSchemeIndex("Kbm");
            return asset.controlSchemes[m_KbmSchemeIndex];
        }
    }
    private int m_GamepadSchemeIndex = -1;
    public InputControlScheme GamepadScheme
    {
        get
        {
            if (m_GamepadSchemeIndex == -1) m_GamepadSchemeIndex = asset.GetControlSchemeIndex("Gamepad");
            return asset.controlSchemes[m_GamepadSchemeIndex];
        }
    }
}
