/*
 * Subscribes to the NPC's HeroInteracted event once, at initialization. OnCheck always returns
 * false, so success comes only through YieldReturn(true) when the hero interacts.
 */
namespace NodeCanvas.Conditions {
    using NodeCanvas.Framework;

    [Name("NPC Events")]
    [Category("BELTENIX - Quests")]
    [Description("Returns success when NPC is spoken to.")]
    public class NpcEventListener : ConditionTask {
        [RequiredField]
        public BELTENIX.World.WorldNpc Npc;

        protected override string info {
            get { return string.Format("Talk to {0}", Npc == null ? "null" : Npc.name); }
        }

        protected override string OnInit() {
            Npc.HeroInteracted += Npc_HeroInteracted;
            return base.OnInit();
        }

        protected override bool OnCheck() {
            return false;
        }

        void Npc_HeroInteracted(Hero hero) {
            // The hero argument is ignored, so any interaction counts.
            YieldReturn(true);
        }
    }
}
