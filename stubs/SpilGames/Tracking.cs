// Stand-in for the SDK's wallet tracking entries (SpilGames.Unity.Helpers.GameData): a currency or item
// change sent with TrackWalletInventoryEvent.
namespace SpilGames.Unity.Helpers.GameData
{
    public class TrackingCurrency
    {
        public string name;
        public int currentBalance;
        public int delta;
        public int type;
    }

    public class TrackingItem
    {
        public string name;
        public int amount;
        public int delta;
        public int type;
    }
}
