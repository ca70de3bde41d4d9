namespace TR.CoreGameplay.MonetizationSystem
{
    /// <summary>
    /// The store's row kinds as StoreTableViewHandler.SnapToCellType numbers them.
    /// </summary>
    public static class StoreKnownTypes
    {
        public const int Diamonds = 0;
        public const int Gold = 1;
    }
}
