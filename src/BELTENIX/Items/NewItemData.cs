/*
 * Simple item data that can fetch the NewItemInfo component from its GameObject.
 */
using System;

namespace BELTENIX.Items
{
    [Serializable]
    public class NewItemData : SimpleItemData
    {

        public NewItemInfo GetNewItemInfo()
        {
            return GameObject.GetComponent<NewItemInfo>();
        }
    }
}
