/*
 * Picks the loading-screen background on Awake. The new art is used when a Gameplay instance
 * exists and its merged inventory contains FinalQuest. Otherwise, including when there is no
 * Gameplay instance, the old art is used. Only the chosen Image is activated.
 */
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
    public class LoadingBackgroundSelector : MonoBehaviour
    {
        public Image BackgroundOld;
        public Image BackgroundNew;
        
        public RectTransform Logo;

        public Inventory FinalQuest;

        void Awake()
        {
            if (Gameplay.Instance != null && Gameplay.Instance.MergedInventory.Contains(FinalQuest))
            {
                BackgroundNew.sprite = Resources.Load<Sprite>("Loading/Loading_BG_New");
                // Sizes the image to the loaded sprite's pixel size.
                BackgroundNew.SetNativeSize();
                
                BackgroundNew.gameObject.SetActive(true);

                // Move logo into position.
                if (Camera.main.aspect < 1.5f)
                {
                    // On screens narrower than 3:2, the logo is moved to (50, -25) to fit the new
                    // background.
                    Logo.anchoredPosition = new Vector2(50, -25f);  
                }
            }
            else
            {
                BackgroundOld.sprite = Resources.Load<Sprite>("Loading/Loading_BG");
                BackgroundOld.SetNativeSize();
                
                BackgroundOld.gameObject.SetActive(true);
            }
        }
    }
}
