/*
 * One upgrade step with its costs and six stat effects, three for characters and three for rides,
 * built from a raw sheet row. Each StatEffect pairs a value with a descriptive value.
 * GetStatEffect picks one of the six by owner kind and stat number.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class DataStatUpgrade
{
    [System.Serializable]
    public class StatEffect
    {
        public float descriptiveValue1;
        /// <summary>
        /// value1 comes from the plain sheet column and descriptiveValue1 from the matching Visual
        /// column; the same holds for the second pair.
        /// </summary>
        public ObscuredFloat value1;

        public float descriptiveValue2;
        public ObscuredFloat value2;

        public bool isAdVideo;

        public StatEffect()
        {
        }

        /// <summary>
        /// The argument order is value first, then descriptive value, which matches the column
        /// pairs passed below.
        /// </summary>
        public StatEffect(float val1, float desc1, float val2, float desc2, bool isAdVideo)
        {
            value1 = val1;
            descriptiveValue1 = desc1;

            value2 = val2;
            descriptiveValue2 = desc2;

            this.isAdVideo = isAdVideo;
        }
    }

    public ObscuredInt upgradeStep;
    public ObscuredInt diamondCost;
    public ObscuredInt goldCost;

    // Character
    public StatEffect ch_statEffect_1;
    public StatEffect ch_statEffect_2;
    public StatEffect ch_statEffect_3;

    // Ride
    public StatEffect ri_statEffect_1;
    public StatEffect ri_statEffect_2;
    public StatEffect ri_statEffect_3;

    public DataStatUpgrade(RawDataSheet.RawDataStatUpgrade data)
    {
        upgradeStep = data.upgradeStep;
        diamondCost = data.diamondCost;
        goldCost = data.goldCost;

        // Only the second and third character effects carry a second value; the first character
        // effect and all three ride effects get zero for it.
        ch_statEffect_1 = new StatEffect(data.balance1, data.balance1Visual, 0, 0, data.balanceIsAdvideo);
        ch_statEffect_2 = new StatEffect(data.boost1, data.boost1Visual, data.boost2, data.boost2Visual, data.boostIsAdvideo);
        ch_statEffect_3 = new StatEffect(data.special1, data.special1Visual, data.special2, data.special2Visual, data.specialIsAdvideo);

        ri_statEffect_1 = new StatEffect(data.acceleration1, data.acceleration1Visual, 0, 0, data.accelerationIsAdvideo);
        ri_statEffect_2 = new StatEffect(data.speed1, data.speed1Visual, 0, 0, data.speedIsAdvideo);
        ri_statEffect_3 = new StatEffect(data.strength1, data.strength1Visual, 0, 0, data.strengthIsAdvideo);
    }

    /// <summary>
    /// statNumber must be 1 to 3 and any other number returns null; e.g. false with 2 gives the
    /// ride effect built from the speed columns.
    /// </summary>
    public StatEffect GetStatEffect(bool isCharacter, int statNumber)
    {
        if (isCharacter)
        {
            if (statNumber == 1)
            {
                return ch_statEffect_1;
            }
            else if (statNumber == 2)
            {
                return ch_statEffect_2;
            }
            else if (statNumber == 3)
            {
                return ch_statEffect_3;
            }
        }
        else
        {
            if (statNumber == 1)
            {
                return ri_statEffect_1;
            }
            else if (statNumber == 2)
            {
                return ri_statEffect_2;
            }
            else if (statNumber == 3)
            {
                return ri_statEffect_3;
            }
        }

        return null;
    }
}
