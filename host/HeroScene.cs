/*
 * Assembles the hero and its touch panel under a given parent in a single Build call, which the
 * private helpers serve by making layer-sharing children, colliders, overlay effect animators and
 * the revive item. The animator's clip list starts as a copy of HeroAssets.Clips, so
 * HeroAssets.Register must have run first, or the moves' clips are missing. Every item id is
 * derived with HeroAssets.Id from the same constants the prefabs were registered under, which
 * keeps the hero's ids and the prefabs in step.
 */
using System.Collections.Generic;
using BELTENIX.Depth;
using BELTENIX.Items;
using BELTENIX.Steering;
using UnityEngine;
using static Host.HeroAssets;

namespace Host
{
    /// <summary>
    /// The hero as the Game scene holds it: body, colliders, animator with every clip its states and moves play, health,
    /// super meter, steering, shadow and the item ids of the shipped database; and the full-screen TouchPanel that feeds
    /// touches to the hero's gesture handlers (the hero adds its input handlers itself when it wakes).
    /// </summary>
    public static class HeroScene
    {
        /// <summary>
        /// The touch panel comes first and covers the whole parent, with anchors from 0 to 1; the
        /// hero follows as its sibling.
        /// </summary>
        public static Hero Build(Transform parent)
        {
            var panel = new GameObject("TouchPanel", typeof(RectTransform), typeof(TouchPanel));
            panel.transform.SetParent(parent, false);
            var rect = panel.GetComponent<RectTransform>();
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;

            var go = new GameObject("Hero", typeof(Rigidbody2D));
            go.transform.SetParent(parent, false);
            // Children made by Child copy this layer, so the body, colliders, shadow and effects
            // all start on Hero.
            go.layer = LayerMask.NameToLayer("Hero");
            go.GetComponent<Rigidbody2D>().drag = 8f;
            go.AddComponent<Health>();
            go.AddComponent<SteeringAgent>().MaxSpeed = 4f;
            var super = go.AddComponent<Super>();
            // This is the same HeroSuperTank id the hero itself receives further down.
            super.SuperTankItemID = Id(Ids.HeroSuperTank);
            super.FillPerDamage = 0.05f;
            var depth = go.AddComponent<DepthInfo>();
            depth.ChildrenFollow = true;
            var hero = go.AddComponent<Hero>();

            // Working on a copy keeps the state clips added below out of HeroAssets.Clips, so
            // repeated builds don't grow it. The local Clip shadows HeroAssets.Clip and records
            // each clip it makes in this copy.
            var clips = new List<AnimationClip>(Clips);
            AnimationClip Clip(string name, float length, bool loop = false)
            {
                var clip = new AnimationClip { name = name, length = length, isLooping = loop };
                clips.Add(clip);
                return clip;
            }

            var body = Child(go, "Animation");
            hero.GafRenderer = body.AddComponent<MeshRenderer>();
            body.AddComponent<AnimationTriggerHandler>();
            hero.IdleAnimation = Clip("Idle", 1f, true);
            hero.RunAnimation = Clip("Run", 0.5f, true);
            hero.FlinchAnimation = Clip("Flinch", 0.3f);
            hero.BlockAnimation = Clip("Block", 0.3f);
            hero.KnockedDownAnimation = Clip("KnockedDown", 0.6f);
            hero.GetUpAnimation = Clip("GetUp", 0.4f);
            hero.GrabbedAnimation = Clip("Grabbed", 1f, true);
            hero.ThrownAnimation = Clip("Thrown", 0.5f);
            hero.ThrowKnockedDownAnimation = Clip("ThrowKnockedDown", 0.6f);
            hero.DeathAnimation = Clip("Death", 1f);
            hero.ThrowDeathAnimation = Clip("ThrowDeath", 1f);
            hero.TauntAnimation = Clip("Taunt", 0.75f);
            hero.ReviveAnimation = Clip("Revive", 1f);
            hero.VacuumPullAnimation = Clip("VacuumPull", 1f);
            hero.VacuumIdleAnimation = Clip("VacuumIdle", 1f, true);
            // This clip is stored on no hero field; it only gives the animator a state named
            // Damage, the key that melee attack clips send.
            Clip("Damage", 0.2f);
            hero.Animator = body.AddComponent<Animator>();
            // The controller is built after every Clip call above, so it holds the move clips and
            // all the state clips, and it starts in Idle.
            hero.Animator.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = clips.ToArray(), layers = new[] { "Base Layer", "Shader Layer" }, defaultState = "Idle",
            };

            // The world box, 0.6 by 0.2, sits at the feet. The damage box is 0.7 by 1.2 and raised
            // by 1, so it spans y from 0.4 to 1.6.
            hero.WorldCollider = Box(go, "WorldCollider", new Vector2(0.6f, 0.2f), Vector2.zero);
            hero.DamageCollider = Box(go, "DamageCollider", new Vector2(0.7f, 1.2f), new Vector2(0f, 1f));
            // The collision matrix: doors and pick-ups (HeroTrigger) meet the hero's feet, not its body.
            hero.DamageCollider.gameObject.layer = LayerMask.NameToLayer("CharacterTrigger");
            // This reads the layer after it has changed. Run earlier, it would cut HeroTrigger off
            // from the Hero layer, where the feet collider stays.
            Physics2D.IgnoreLayerCollision(LayerMask.NameToLayer("HeroTrigger"), hero.DamageCollider.gameObject.layer);
            var shadow = Child(go, "Shadow").AddComponent<Shadow>();
            // A blank 60 by 20 sprite serves as the shadow, and the body's ShadowController is
            // linked to it.
            shadow.gameObject.AddComponent<SpriteRenderer>().sprite = Scenes.BlankSprite("HeroShadow", 60, 20);
            body.AddComponent<ShadowController>().shadow = shadow;

            // Effect returns the overlay animator and hands back its 0.5 s clip through the out
            // argument. Only the Super mode effect gets an Activate transition into that clip.
            hero.SuperModeEffect = Effect(go, "SuperModeEffect", out var activate);
            hero.SuperModeEffect.runtimeAnimatorController.AddTransition("Activate", null, activate.name);
            hero.PowerFistMk2 = Effect(go, "PowerFistMk2", out hero.PowerFistMk2Animation);
            hero.BattleCryMk2Back = Effect(go, "BattleCryMk2Back", out hero.BattleCryMk2BackAnimation);
            hero.BattleCryMk2Front = Effect(go, "BattleCryMk2Front", out hero.BattleCryMk2FrontAnimation);
            hero.SpiritStrikeMk2Back = Effect(go, "SpiritStrikeMk2Back", out hero.SpiritStrikeMk2BackAnimation);
            hero.SpiritStrikeMk2Front = Effect(go, "SpiritStrikeMk2Front", out hero.SpiritStrikeMk2FrontAnimation);
            hero.DustFX = Placeholder<ParticleSystem>("DustFX");

            hero.IsInterruptedByDamage = true;
            hero.CanBeKnockedBack = true;
            hero.CanBeKnockedDown = true;
            hero.HitKnockdownThreshold = 3f;
            hero.CanBeThrown = false;
            hero.SoundPrefix = "Hero";
            hero.QuestKey = "Hero";
            // The bounds are centred at (0.75, 0) with size (1.5, 1.2), so they span x from 0 to
            // 1.5 and y from -0.6 to 0.6.
            hero.AutoTargetRangeNpc = new Bounds(new Vector3(0.75f, 0f, 0f), new Vector3(1.5f, 1.2f, 1f));

            hero.HeartContainerPieceID = Id(Ids.HeartPiece);
            hero.HeartContainerID = Id(Ids.HeartContainer);
            hero.HeroHeartContainerID = Id(Ids.HeroHeartContainer);
            hero.SuperTankPieceID = Id(Ids.SuperTankPiece);
            hero.SuperTankID = Id(Ids.SuperTank);
            hero.HeroSuperTankID = Id(Ids.HeroSuperTank);
            hero.HealthItemID = Id(Ids.Health);
            hero.PowerBandsItemID = Id(Ids.PowerBands);
            hero.CarbonFiberLegwarmersItemID = Id(Ids.CarbonFiberLegwarmers);
            hero.HealthConsumableItemID = Id(Ids.HealthConsumable);
            hero.SuperConsumableItemID = Id(Ids.SuperConsumable);
            hero.ReviveConsumableItemID = Id(Ids.ReviveConsumable);
            hero.PowerFist1ItemID = Id(Ids.PowerFist1);
            hero.PowerFist2ItemID = Id(Ids.PowerFist2);
            hero.BattleCry1ItemID = Id(Ids.BattleCry1);
            hero.BattleCry2ItemID = Id(Ids.BattleCry2);
            hero.SpiritStrike1ItemID = Id(Ids.SpiritStrike1);
            hero.SpiritStrike2ItemID = Id(Ids.SpiritStrike2);
            hero.ReviveConsumable = ReviveConsumableOf();
            return hero;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            // The child shares the parent's layer until a caller changes it. Passing false keeps
            // the child at local zero.
            child.layer = parent.layer;
            return child;
        }

        private static Collider2D Box(GameObject parent, string name, Vector2 size, Vector2 offset)
        {
            var box = Child(parent, name).AddComponent<BoxCollider2D>();
            box.size = size;
            box.offset = offset;
            return box;
        }

        /// <summary>An overlay animator of the hero with its one clip.</summary>
        private static Animator Effect(GameObject parent, string name, out AnimationClip clip)
        {
            // A fresh clip is made for each effect and goes into neither HeroAssets.Clips nor the
            // body's list.
            clip = new AnimationClip { name = name, length = 0.5f };
            var animator = Child(parent, name).AddComponent<Animator>();
            // The controller holds two clips: a looping name + "Idle" clip first, then the effect
            // clip that SuperModeEffect's Activate transition names.
            animator.runtimeAnimatorController = new RuntimeAnimatorController { animationClips = new[] { new AnimationClip { name = name + "Idle", isLooping = true }, clip } };
            return animator;
        }

        /// <summary>The revive consumable's item prefab (the items area's when registered, else a plain one).</summary>
        private static Consumable ReviveConsumableOf()
        {
            const string path = "Prefabs/Items/Consumables/ReviveConsumable";
            var prefab = Resources.Load<GameObject>(path);
            // A prefab is built here only when the load finds nothing. It is not registered, so
            // each call without a registered prefab builds a new one.
            if (prefab == null)
            {
                prefab = Engine.NewPrefab("ReviveConsumable");
                var item = prefab.AddComponent<SimpleItem>();
                item.Data.ItemID = Id(Ids.ReviveConsumable);
                item.Data.ResourcePath = path;
                prefab.AddComponent<Consumable>();
            }
            return prefab.GetComponent<Consumable>();
        }
    }
}
