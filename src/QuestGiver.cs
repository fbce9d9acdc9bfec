using System.Collections.Generic;
using UnityEngine;
using BELTENIX.Quests;
using BELTENIX.Items;
using BELTENIX;
using NodeCanvas.BehaviourTrees;
using System;
using BELTENIX.Battles;
using BELTENIX.UI;
using BELTENIX.World;

/// <summary>
/// An NPC that offers quests whose StartNpc is its node, shows an overhead symbol when a quest can
/// be started or when it is the turn-in or event target of the running quest, and otherwise runs
/// its dialogue tree. When it is not interactible during battles, it counts the activated battles
/// in the world index and switches between two animations as that count moves between zero and
/// nonzero. The quest list is rebuilt in Start, and the symbol is refreshed on interaction and on
/// every inventory change.
/// </summary>
public class QuestGiver : Npc
{
    public bool InteractibleDuringBattle = true;
    public AnimationClip InteractibleAnim;
    public AnimationClip NotInteractibleAnim;
    public BehaviourTree DialogueTree;
    [NonSerialized]
    public HashSet<QuestItemData> Quests = new HashSet<QuestItemData>();

    private GameObject questSymbol;
    private const float OVERHEAD_SYMBOL_OFFSET_Y = 0.5f;
    [SerializeField] public Vector2 LocalOverheadSymbolLocation = new Vector2(0, 0);

    /// <summary>
    /// A world-space view of LocalOverheadSymbolLocation, used by the gizmo; the setter converts
    /// back into local space.
    /// </summary>
    public Vector2 OverheadSymbolLocation
    {
        get
        {
            return transform.TransformPoint(LocalOverheadSymbolLocation);
        }

        set
        {
            LocalOverheadSymbolLocation = transform.InverseTransformPoint(value);
        }
    }

    /// <summary>
    /// Number of subscribed battles currently in the Activated state.
    /// </summary>
    private int activeBattleCount;
    private Animator animator;
    private BehaviourTreeOwner behaviourTreeOwner;

    private bool IsTurnInNpc()
    {
        return Gameplay.Instance.Quests.TurnInNpc == Node;
    }

    protected override void OnHeroInteractionInternal(Hero hero)
    {
        QuestItemData nextQuest = GetNextQuest(hero);
        // A turn-in NPC never starts a quest. Otherwise a quest starts only when one is available
        // and none is active, and TryStartQuest then always returns true. Dialogue runs only when
        // no quest started, the NPC is neither an event nor a turn-in NPC, and no dialogue is
        // already open.
        if (IsTurnInNpc() || !(nextQuest != null && QuestController.ActiveQuest == null && TryStartQuest(hero)))
        {
            if (!IsEventNpc() && !IsTurnInNpc())
            {
                if (!Gameplay.Instance.Hud.Dialogue.IsActive())
                {
                    TryStartDialogue();
                }
            }
        }
        // Refreshed after a possible quest start, so the symbol reflects the new active quest.
        UpdateOverheadSymbol();

        // The base handles facing, removes this NPC from the event NPC list and notifies the node.
        base.OnHeroInteractionInternal(hero);
    }

    public void UpdateOverheadSymbol()
    {
        // Skips calls made before Awake creates the symbol, or when there is no Gameplay instance.
        if (questSymbol == null || Gameplay.Instance == null)
        {
            return;
        }

        questSymbol.gameObject.SetActive(false);

        // While a quest is running, only its turn-in or event NPCs show the symbol; with no active
        // quest, it shows whenever this NPC has an available quest.
        if (QuestController.ActiveQuestRuntime != null && (IsTurnInNpc() || IsEventNpc()))
        {
            questSymbol.gameObject.SetActive(true);
            return;
        }

        QuestItemData nextQuest = GetNextQuest(Gameplay.Instance.Hero);
        if (nextQuest != null && QuestController.ActiveQuest == null)
        {
            questSymbol.gameObject.SetActive(true);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        questSymbol = Instantiate(Resources.Load<GameObject>("Prefabs/Effects/Exclamation"), Vector3.zero, Quaternion.identity) as GameObject;
        questSymbol.transform.SetParent(transform, true);
        // Only the y of LocalOverheadSymbolLocation is used, raised by the offset, with z -0.1
        // where the interaction ring uses 0.1.
        questSymbol.transform.localPosition = new Vector3(0, LocalOverheadSymbolLocation.y + OVERHEAD_SYMBOL_OFFSET_Y, -0.1f);
        if (DialogueTree != null)
        {
            behaviourTreeOwner = gameObject.AddComponent<BehaviourTreeOwner>();
            behaviourTreeOwner.blackboard = gameObject.AddComponent<NodeCanvas.Blackboard>();
            behaviourTreeOwner.BT = DialogueTree;
            // The tree runs once per StartBehaviour, is not started on enable, and stops when the
            // component is disabled.
            behaviourTreeOwner.runForever = false;
            behaviourTreeOwner.onEnable = NodeCanvas.GraphOwner.EnableAction.DoNothing;
            behaviourTreeOwner.onDisable = NodeCanvas.GraphOwner.DisableAction.StopBehaviour;
        }

        animator = GetComponent<Animator>();

        // Subscribes to every Battle in the world index; OnDestroy must unsubscribe from the same
        // set.
        if (!InteractibleDuringBattle)
        {
            foreach (GameObject battle in WorldCustomizer.Instance.WorldObjectIndex.Values)
            {
                if (battle != null)
                {
                    Battle monsterEncounter = battle.GetComponent<Battle>();
                    if (monsterEncounter != null)
                    {
                        monsterEncounter.OnStateChanged += Battle_OnStateChanged;
                    }
                }
            }
        }
    }

    private void Start()
    {
        FilterQuests();
        // Any inventory change re-evaluates the symbol through OnInventoryChanged.
        Gameplay.Instance.MergedInventory.Changed += OnInventoryChanged;
        UpdateOverheadSymbol();
    }

    private void FilterQuests()
    {
        Quests.Clear();
        foreach (QuestItemData quest in QuestController.Quests)
        {
            if (quest.StartNpc == Node)
            {
                Quests.Add(quest);
            }
        }
    }

    private void OnDestroy()
    {
        // Gameplay.Instance must still exist here, because this dereference is not null-checked.
        Gameplay.Instance.MergedInventory.Changed -= OnInventoryChanged;

        if (WorldCustomizer.Instance != null && !InteractibleDuringBattle)
        {
            foreach (GameObject battle in WorldCustomizer.Instance.WorldObjectIndex.Values)
            {
                if (battle != null)
                {
                    Battle monsterEncounter = battle.GetComponent<Battle>();
                    if (monsterEncounter != null)
                    {
                        monsterEncounter.OnStateChanged -= Battle_OnStateChanged;
                    }
                }
            }
        }
    }

    private void OnInventoryChanged(Inventory inventory, ItemData item, int newAmount, InventoryChangedType type)
    {
        UpdateOverheadSymbol();
    }

    private void Battle_OnStateChanged(DefeatableState oldState, DefeatableState newState)
    {
        // Only transitions into or out of Activated count. Two battles activating give 1
        // (animation updated) and then 2; as they end, the count goes to 1 and then 0 (animation
        // updated).
        if (newState == DefeatableState.Activated)
        {
            activeBattleCount++;
            if (activeBattleCount == 1)
            {
                UpdateInteractibleAnimation();
            }
        }
        else if (oldState == DefeatableState.Activated)
        {
            activeBattleCount--;
            if (activeBattleCount == 0)
            {
                UpdateInteractibleAnimation();
            }
        }
    }

    private void UpdateInteractibleAnimation()
    {
        if (animator != null)
        {
            if (IsInteractible())
            {
                if (InteractibleAnim != null)
                {
                    animator.Play(InteractibleAnim.name);
                }
            }
            else
            {
                if (NotInteractibleAnim != null)
                {
                    animator.Play(NotInteractibleAnim.name);
                }
            }
        }
    }

    private bool TryStartQuest(Hero hero)
    {
        // The talk sound plays even when no quest turns out to be available.
        Audio.PostEvent(SoundPrefix + "_Talk", gameObject);

        QuestItemData nextQuest = GetNextQuest(hero);
        if (nextQuest != null)
        {
            Quest quest = nextQuest.GameObject.GetComponent<Quest>();
            if (quest.ShowStartPromptUI)
            {
                QuestDetails.Quest = quest;
                QuestDetails.QuestModeStart = true;

                // Everything except animations is paused while QuestDetails is shown, and the
                // close callback resumes, so each pause has a matching resume.
                PauseStack.Instance.Pause(PauseFlags.AllExceptAnimations);
                BeltenixGame.Instance.UIStack.Push("QuestDetails", (o) =>
                {
                    PauseStack.Instance.Resume();
                }, true);
            }
            else
            {
                // Quests without a start prompt begin immediately.
                Gameplay.Instance.Quests.StartQuest(quest);
            }
            return true;
        }
        return false;
    }

    private void TryStartDialogue()
    {
        if (behaviourTreeOwner != null)
        {
            behaviourTreeOwner.StartBehaviour();
        }
    }

    private QuestItemData GetNextQuest(Hero hero)
    {
        foreach (QuestItemData quest in Quests)
        {
            if (quest.IsAvailable(hero))
            {
                return quest;
            }
        }
        return null;
    }

    private bool IsInteractible()
    {
        return InteractibleDuringBattle || activeBattleCount == 0;
    }

    public override bool CanHeroInteract(Hero hero)
    {
        // Adds the battle gate to the range and facing check, so the interaction ring also hides
        // while a battle is active.
        return base.CanHeroInteract(hero) && IsInteractible();
    }

    void OnDrawGizmos()
    {

        Gizmos.DrawIcon(OverheadSymbolLocation, "RedDiamond.png");
    }
}
