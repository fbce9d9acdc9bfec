using BELTENIX.Items;
using Xunit;

namespace Beltenix.Tests
{
    public class ItemDatabaseTests : GameTest
    {
        [Fact]
        public void ShippedDatabaseIsReadAtStart()
        {
            ItemDatabase.ReadDatabase();

            Assert.NotNull(ItemDatabase.Instance);
            Assert.IsType<WalletItemData>(ItemDatabase.Instance.GetItem(Host.Status.CoinsID));
        }
    }
}
