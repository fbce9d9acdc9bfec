/*
 * Handles a scene NPC: it faces the hero, shows an interaction ring while the hero is in range and
 * facing it, and forwards interactions to its WorldNpc node. The first interaction can be gated by
 * a one-time character intro that is tracked through an inventory item. Animation sound events are
 * posted with SoundPrefix unless one of the listed comics is on top of the UI stack. Subclasses
 * override OnHeroInteractionInternal and usually call the base method last.
 */
using BELTENIX.Depth;
using BELTENIX.Quests;
using BELTENIX.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using BELTENIX;
using BELTENIX.World;

public class Npc : IndexableBase<WorldNpc>
{
    [FormerlySerializedAs("NpcInfo")]
    public EntityInfo EntityInfo;
    public bool ShowInteractionRing = true;
    public bool TurnOnInteraction = true;
    public CharacterIntroInfo CharacterIntroInfo;
    [ItemID(typeof(BELTENIX.Items.Item))]
    public UnityGuid IntroItemID;
    public string SoundPrefix;
    public Transform SpriteTransform;

    private SpriteRenderer interactionRing;

    /// <summary>
    /// Names compared exactly against the top of the UI stack; while one of them is showing, this
    /// NPC's animation sounds stay silent.
    /// </summary>
    private List<string> comicsInPlaza = new List<string>()
    { "00_PlazaDestruction",
      "05_HeroTonicDiscovered", "06_BrainVacuumObtained",
      "11_DarrellShannonBoxMan",
      "16_BoxManRevealed"
    };

    protected bool IsEventNpc()
    {
        return Gameplay.Instance.Quests.EventNpcs.Contains(Node);
    }

    protected virtual void Awake()
    {
        var depthInfo = gameObject.AddComponent<DepthInfo>();
        depthInfo.ResetAnchor();
        // Keeps the x that ResetAnchor chose but sets the anchor's y to zero.
        depthInfo.RelativeAnchor = new Vector2(depthInfo.RelativeAnchor.x, 0);
        depthInfo.ChildrenFollow = true;

        if (ShowInteractionRing)
        {
            // The ring starts hidden; Update then shows or hides it every frame from
            // CanHeroInteract.
            interactionRing = Instantiate(Resources.Load<SpriteRenderer>("Prefabs/Effects/NpcInteractionRing"), Vector3.zero, Quaternion.identity) as SpriteRenderer;
            interactionRing.transform.SetParent(transform, false);
            interactionRing.transform.localPosition = new Vector3(0, 0, 0.1f);
            interactionRing.enabled = false;
        }

        // An AnimationTriggerHandler must exist on this object or a child, otherwise the
        // subscription below throws.
        var animationHandler = GetComponentInChildren<AnimationTriggerHandler>();
        animationHandler.OnPostSoundEvent += OnPostSoundEvent;
    }

    public void OnHeroInteraction(Hero hero)
    {
        // Interaction goes straight through when there is no valid intro item or the hero already
        // holds one. Otherwise the count is raised before the CharacterIntro screen is pushed, so
        // later interactions skip the intro, and the real handling runs in the screen's callback.
        if (!IntroItemID.IsValid() || hero.HeroProfile.Inventory[IntroItemID] > 0)
        {
            OnHeroInteractionInternal(hero);
        }
        else
        {
            Audio.PostEvent(SoundPrefix + "_Intro");
            hero.HeroProfile.Inventory[IntroItemID]++;

            BeltenixGame.Instance.UIStack.Push("CharacterIntro", (o) =>
            {
                OnHeroInteractionInternal(hero);
            }, true, CharacterIntroInfo);
        }
    }

    protected virtual void OnHeroInteractionInternal(Hero hero)
    {
        if (TurnOnInteraction)
        {
            LookAt(hero.transform.position);
        }

        // An event NPC is consumed on the first interaction, and overhead symbols are refreshed so
        // its marker can change.
        if (IsEventNpc())
        {
            Gameplay.Instance.Quests.EventNpcs.Remove(Node);
            BELTENIX.Quests.QuestController.UpdateOverheadSymbols();
        }

        if (Node != null)
        {
            Node.OnHeroInteracted(hero);
        }
    }

    public void LookAt(Vector2 location)
    {
        // Equal positions would give a zero vector, so the current facing is kept.
        if (!location.Equals(transform.position.XY()))
        {
            SetFacingDirection(location - transform.position.XY());
        }
    }

    public void SetFacingDirection(Vector2 direction)
    {
        // Only the sign of scale x changes. For example, scale x -2 with direction (3, 1) becomes
        // 2, and direction (0, 1) leaves it untouched.
        if (direction.x != 0)
        {
            Vector3 storedScale = SpriteTransform.localScale;
            float scaleDirectionSign = Mathf.Sign(storedScale.x);

            // if horizontal direction is neutral, keep scale same
            if (direction.x > 0)
            {
                scaleDirectionSign = 1;
            }
            else if (direction.x < 0)
            {
                scaleDirectionSign = -1;
            }
            storedScale.x = Mathf.Abs(storedScale.x) * scaleDirectionSign;
            SpriteTransform.localScale = storedScale;
        }
    }

    public override void UpdateNode(WorldNpc node)
    {
        base.UpdateNode(node);

        node.EntityInfo = EntityInfo;
    }

    private void Update()
    {
        if (ShowInteractionRing)
        {
            if (CanHeroInteract(Gameplay.Instance.Hero))
            {
                interactionRing.enabled = true;
            }
            else
            {
                interactionRing.enabled = false;
            }
        }
    }

    public bool IsHeroFacing()
    {
        Hero hero = Gameplay.Instance.Hero;
        Vector3 heroToNpcVector = transform.position - hero.transform.position;
        // An NPC at exactly the hero's x counts as faced only when the hero faces right, because
        // zero falls in the >= 0 branch.
        return (heroToNpcVector.x >= 0 && hero.IsFacingRight()) || (heroToNpcVector.x < 0 && !hero.IsFacingRight());
    }

    public virtual bool CanHeroInteract(Hero hero)
    {
        Bounds bounds = hero.AutoTargetRangeNpc;
        // The NPC's position is taken into the hero's local space, so AutoTargetRangeNpc is
        // checked in hero-local coordinates and follows the hero's orientation.
        Vector2 pos = hero.transform.InverseTransformPoint(transform.position);
        if (bounds.ContainsXY(pos) && IsHeroFacing())
        {
            return true;
        }

        return false;
    }

    private void OnPostSoundEvent(string key)
    {
        string comicInFocus = BeltenixGame.Instance.UIStack.Peek();
        if (!comicsInPlaza.Contains(comicInFocus))
        {
            // Spawns and fires sound clip, with 3d position attached to npc
            Audio.PostEvent(SoundPrefix + "_" + key, gameObject);
        }
    }
}
