/*
 * Shop variant that names its own open and close sound events and builds no shop panels of its
 * own.
 */
using BELTENIX.Items;
using UnityEngine;
using UnityEngine.UI;

namespace BELTENIX.UI
{
public class CollectibleShop : Shop
{
	protected override string ShopOpenSound
	{
		get
		{
			return "Fantastic_Video_Menu_Open";
		}
	}

	protected override string ShopCloseSound
	{
		get
		{
			return "Fantastic_Video_Menu_Close";
		}
	}
	
	protected override void CreateAllShopPanels()
	{
		return;
	}
}
}
