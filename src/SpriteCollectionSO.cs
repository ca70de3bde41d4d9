/*
 * Holds named groups of small, medium and large sprites and returns one size by identifier. Each
 * getter scans the array in order and returns that size from the first group whose identifier
 * equals the argument exactly, or null when none does. Groups that repeat an earlier identifier
 * are never reached.
 */
using UnityEngine;

public class SpriteCollectionSO : ScriptableObject
{
    [SerializeField]
    SpriteGroup[] SpriteCollection;

    public Sprite GetSpriteSmallByIdentifer(string identifier)
    {
        for (int i = 0; i < SpriteCollection.Length; i++)
        {
            if (SpriteCollection[i].identifier == identifier)
                return SpriteCollection[i].small;
        }
        return null;
    }

    public Sprite GetSpriteMediumByIdentifier(string identifier)
    {
        for (int i = 0; i < SpriteCollection.Length; i++)
        {
            if (SpriteCollection[i].identifier == identifier)
                return SpriteCollection[i].medium;
        }
        return null;
    }

    public Sprite GetSpriteLargeByIdentifier(string identifier)
    {
        for (int i = 0; i < SpriteCollection.Length; i++)
        {
            if (SpriteCollection[i].identifier == identifier)
                return SpriteCollection[i].large;
        }
        return null;
    }

    [System.Serializable]
    public class SpriteGroup
    {
        public string identifier;
        public Sprite small;
        public Sprite medium;
        public Sprite large;
    }
}
