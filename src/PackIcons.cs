/*
 * Looks up the thumbnail or banner sprite for a purchasable pack in a table of entries filled in
 * on the asset. Both lookups run the same first-match scan over Sprites by pack id and differ only
 * in which sprite of the entry they return. For packs flagged as gender specific, an entry must
 * also match the gender the player has selected for their character. When nothing matches, null is
 * returned.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Thrill Rush/PackIcons", fileName = "PackIcons")]
public class PackIcons : ScriptableObject
{
    [SerializeField]
    PackSpriteGroup[] Sprites;

    public Sprite GetSpriteThumbByPack(DataIAPPack pack)
    {
        bool isSpecificReward = pack.genderSpecificReward;

        // Male is only a starting value: the gender is compared only for gender-specific packs,
        // and in that case it has already been replaced by the player's selection.
        Sex localPlayerGender = Sex.Male;

        if (isSpecificReward)
        {
            localPlayerGender = GameController.PlayerData.CharacterSkinSelections.GetSelectedGender();
        }

        for (int i = 0; i < Sprites.Length; i++)
        {
            if (isSpecificReward)
            {
                if (Sprites[i].packId == (int)pack.id && Sprites[i].gender == localPlayerGender)
                    return Sprites[i].thumb;
            }
            else
            {
                // Without the gender flag, the first entry with this id wins whatever its gender
                // field says, so entry order decides.
                if (Sprites[i].packId == (int)pack.id)
                    return Sprites[i].thumb;
            }
        }
        return null;
    }

    public Sprite GetSpriteBannerByPackId(DataIAPPack pack)
    {
        bool isSpecificReward = pack.genderSpecificReward;

        Sex localPlayerGender = Sex.Male;

        if (isSpecificReward)
        {
            localPlayerGender = GameController.PlayerData.CharacterSkinSelections.GetSelectedGender();
        }

        for (int i = 0; i < Sprites.Length; i++)
        {
            if (isSpecificReward)
            {
                if (Sprites[i].packId == (int)pack.id && Sprites[i].gender == localPlayerGender)
                    return Sprites[i].banner;
            }
            else
            {
                if (Sprites[i].packId == (int)pack.id)
                    return Sprites[i].banner;
            }
        }
        return null;
    }

    [System.Serializable]
    public class PackSpriteGroup
    {
        public int packId;
        public Sex gender;
        public Sprite thumb;
        public Sprite banner;
    }
}
