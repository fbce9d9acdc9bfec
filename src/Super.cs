using System;
using UnityEngine;
using BELTENIX;
using BELTENIX.Items;

/// <summary>
/// The hero's super meter, measured in tanks: one tank per SuperTankItemID owned. Damage the hero
/// deals fills it; full tanks start super mode, which drains over time and through super moves
/// and ends when the meter is empty.
/// </summary>
public class Super : MonoBehaviour, IPausable
{
    [ItemID(typeof(Item))]
    public UnityGuid SuperTankItemID;

    /// <summary>
    /// Tanks gained per point of damage dealt outside super mode.
    /// </summary>
    public float FillPerDamage = 0.01f;
    /// <summary>
    /// Tanks lost per second while super mode is on.
    /// </summary>
    public float DrainPerSecond = 0.1f;

    public event Action OnFillChanged;
    public event Action OnReady;
    public event Action OnStarted;
    public event Action OnEnded;

    public float FillAmount { get; private set; }
    public bool IsSuperModeActive { get; private set; }

    private Hero hero;

    public int TankCount
    {
        get { return Gameplay.Instance.MergedInventory[SuperTankItemID]; }
    }

    public PauseFlags PauseFlags
    {
        get { return PauseFlags.Entities; }
    }

    private void Awake()
    {
        PauseStack.Instance.AddPausable(this);
    }

    /// <summary>
    /// Subscribes in Start because the hero is added after this component.
    /// </summary>
    private void Start()
    {
        hero = GetComponent<Hero>();
        hero.OnDamageDealt += Hero_OnDamageDealt;
        Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
    }

    private void OnDestroy()
    {
        PauseStack.Instance.RemovePausable(this);

        if (hero != null)
            hero.OnDamageDealt -= Hero_OnDamageDealt;
        if (Gameplay.Instance != null)
            Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;
    }

    private void Update()
    {
        if (IsSuperModeActive)
            DrainTanks(DrainPerSecond * Time.deltaTime);
    }

    /// <summary>
    /// False with no tanks, so an empty meter never counts as full.
    /// </summary>
    public bool IsFull()
    {
        return TankCount > 0 && FillAmount >= TankCount;
    }

    public bool TryStart()
    {
        if (IsSuperModeActive || !IsFull())
            return false;

        IsSuperModeActive = true;

        if (OnStarted != null)
            OnStarted();
        NotifyFillChanged();
        return true;
    }

    public void FillTanks(float amount)
    {
        bool wasFull = IsFull();

        FillAmount = Mathf.Clamp(FillAmount + amount, 0, TankCount);
        NotifyFillChanged();

        if (!wasFull && IsFull() && OnReady != null)
            OnReady();
    }

    /// <summary>
    /// Super mode ends once the meter is empty.
    /// </summary>
    public void DrainTanks(float amount)
    {
        FillAmount = Mathf.Max(0, FillAmount - amount);

        if (IsSuperModeActive && FillAmount <= 0)
        {
            IsSuperModeActive = false;

            if (OnEnded != null)
                OnEnded();
        }

        NotifyFillChanged();
    }

    private void Hero_OnDamageDealt(int damageDealt)
    {
        if (!IsSuperModeActive && damageDealt > 0)
            FillTanks(damageDealt * FillPerDamage);
    }

    private void OnInventoryChanged(Inventory inventory, ItemData key, int amount, InventoryChangedType type)
    {
        // A change in tank count rebuilds the bar, and losing tanks trims the fill.
        if (key.ItemID == SuperTankItemID)
            FillTanks(0);
    }

    private void NotifyFillChanged()
    {
        if (OnFillChanged != null)
            OnFillChanged();
    }

    public void OnPause()
    {
        enabled = false;
    }

    public void OnResume()
    {
        enabled = true;
    }
}
