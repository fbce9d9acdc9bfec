/*
 * Interaction plays the talk sound and opens the required ShopOpener's shop, bypassing base Npc
 * handling.
 */
using UnityEngine;

[RequireComponent(typeof(ShopOpener))]
public class Shopkeeper : Npc
{
    protected override void OnHeroInteractionInternal(Hero hero)
    {
        Audio.PostEvent(SoundPrefix + "_Talk", gameObject);
        GetComponent<ShopOpener>().OpenShop();
    }       
}
