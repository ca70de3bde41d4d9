using System;

namespace UR.Data.Player
{
    /// <summary>
    /// The player's experience points; level and ticket cap follow from the data sheet.
    /// </summary>
    [Serializable]
    public class PlayerExperience
    {
        public int experience;
    }
}
