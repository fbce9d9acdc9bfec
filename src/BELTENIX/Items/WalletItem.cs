/*
 * An item whose data is WalletItemData, with no behavior of its own.
 */
using BELTENIX.Items;

namespace BELTENIX.Items
{
    public class WalletItem : Item<WalletItemData>
    {
    }
}
