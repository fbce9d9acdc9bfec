/*
 * Builds a scrollable shop overlay from static settings that must be filled in before the overlay
 * wakes: the title key, whether to show an ad panel, and the transactions on offer. On Awake it
 * plays the open sound, applies the title and, when an ad tree is assigned, attaches a behaviour
 * tree owner that only TryWatchAd starts. It then stacks an optional ad panel and one panel per
 * sellable transaction down the scroll content, and sizes the content to fit. Showing and hiding
 * the overlay fades the HUD background and forces or resumes the HUD item faders.
 */
using DG.Tweening;
using BELTENIX;
using BELTENIX.Items;
using NodeCanvas.BehaviourTrees;
using NodeCanvas;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BELTENIX.UI
{
    public class Shop : UIOverlay
    {
        public static string ShopNameKey;
        public static bool ShowAdPanel;
        public static Transaction[] ItemsForSale;
        public Image AdPanelPrefab;
        public ShopItemPanel PanelPrefab;
        public Text SoldOutLabel;
        public BehaviourTree AdBehaviourTree;
        public LocalizeText ShopNameLabel;
        public GameObject ScrollablePanel;
        public float ItemPanelHeight = 180;
        public float ItemPanelPadding = 10;
        protected virtual string ShopOpenSound { get { return "Shop_Menu_Open"; } }
        protected virtual string ShopCloseSound { get { return "Shop_Menu_Close"; } }

        private BehaviourTreeOwner behaviourTreeOwner; // Used for video ad

		protected override void Awake()
		{
            Audio.PostEvent(ShopOpenSound);

            base.Awake();

            // A null key leaves the label's key as it was in the prefab and only logs an error.
            if (ShopNameKey != null)
            {
                ShopNameLabel.Key = ShopNameKey;
            }
            else
            {
                Debug.LogError("Shop name key is null.");
            }

            // Setup ad behaviortree owner:
            if (AdBehaviourTree != null)
            {
                behaviourTreeOwner = gameObject.AddComponent<BehaviourTreeOwner>();
                // The tree gets a fresh blackboard on this object, and runForever false makes each
                // StartBehaviour run the tree once rather than looping.
                behaviourTreeOwner.blackboard = gameObject.AddComponent<Blackboard>();
                behaviourTreeOwner.BT = AdBehaviourTree;
                behaviourTreeOwner.runForever = false;
                // DoNothing on enable keeps the tree from starting when the overlay appears, so it
                // runs only through TryWatchAd; disabling the overlay stops a run in progress.
                behaviourTreeOwner.onEnable = GraphOwner.EnableAction.DoNothing;
                behaviourTreeOwner.onDisable = GraphOwner.DisableAction.StopBehaviour;
            }

            CreateAllShopPanels();
        }

        public override void Close()
        {
            Audio.PostEvent(ShopCloseSound);
            base.Close();
        }

        public override void OnShow()
        {
            base.OnShow();

            Gameplay.Instance.Hud.Background.DOFade(0.5f, 0.25f);
            Gameplay.Instance.Hud.ForceShowItemFaders();
        }

        public override void OnHide()
        {
            base.OnHide();

            Gameplay.Instance.Hud.Background.DOFade(0f, 0.25f);
            Gameplay.Instance.Hud.ForceResumeItemFaders();
        }

        protected virtual void CreateAllShopPanels()
        {
            // Vertical stride between panel tops; with the defaults it is 180 + 10 = 190.
            float totalHeight = ItemPanelPadding + ItemPanelHeight;

            // Running cursor for the next panel's top, starting 20 units below the content's top;
            // with an ad panel and two sellable items, panels sit at -20, -210 and -400 and the
            // cursor ends at 590.
            float currentShopTop = 20f;
            bool emptyShop = true;

            if (ShowAdPanel)
            {
                CreateShopAdPanel(-currentShopTop);
                currentShopTop += totalHeight;
                emptyShop = false;
            }

            for (int i = 0; i < ItemsForSale.Length; ++i)
            {
                Transaction tx = ItemsForSale[i];

                // Transactions the shop cannot sell against the hero's current inventory are
                // skipped without leaving a gap.
                if (tx.CanShopSell(Gameplay.Instance.Hero.HeroProfile.Inventory))
                {
                    CreateShopItemPanel(tx, -currentShopTop);
                    currentShopTop += totalHeight;
                    emptyShop = false;
                }
            }

            RectTransform scrollableRt = ScrollablePanel.GetComponent<RectTransform>();

            // The final cursor, including the top offset and the trailing padding, becomes the
            // content height so the scroll range covers every panel.
            scrollableRt.sizeDelta = new Vector2(0f, currentShopTop);

            if(SoldOutLabel != null)
            {
                // The sold-out label shows only when neither an ad panel nor any item panel was
                // created.
                SoldOutLabel.enabled = emptyShop;
            }
        }

        private void CreateShopAdPanel(float heightTop)
        {
            Image spawnedShopPanel = Instantiate(AdPanelPrefab);
            
            spawnedShopPanel.transform.SetParent(ScrollablePanel.transform, false);
            spawnedShopPanel.transform.localPosition = new Vector3(0f, heightTop, 0f);

            // The search includes inactive children, so the button is wired even if it starts
            // hidden.
            Button adBt = spawnedShopPanel.GetComponentInChildren<Button>(true);
            adBt.onClick.AddListener(TryWatchAd);
        }

        private void CreateShopItemPanel(Transaction transaction, float heightTop)
        {
            ShopItemPanel spawnedShopPanel = Instantiate(PanelPrefab);

            spawnedShopPanel.transform.SetParent(ScrollablePanel.transform, false);
            spawnedShopPanel.transform.localPosition = new Vector3(0f, heightTop, 0f);
            spawnedShopPanel.Transaction = transaction;
        }

        public void TryWatchAd()
        {
            // Without an AdBehaviourTree at Awake there is no owner, and pressing the ad button
            // does nothing.
            if(behaviourTreeOwner != null)
            {
                behaviourTreeOwner.StartBehaviour();
            }
        }
	}
}
