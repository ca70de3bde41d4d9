using System;

namespace UR.Data.Player
{
    /// <summary>
    /// The wallet, and the change since the last server update that a merge adds to the server's
    /// amounts.
    /// </summary>
    [Serializable]
    public class PlayerCurrencyData
    {
        public int goldAmount;
        public int diamondAmount;
        public int ticketAmount;

        public int diffGoldSinceUpdate;
        public int diffDiamondsSinceUpdate;
        public int diffTicketsSinceUpdate;

        // DateTime ticks, UTC
        public long latestUpdateTimeUTC;
    }
}
