/*
 * Maps a store product's image path to a sprite by reading the path as an index into Sprites.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Thrill Rush/StoreIcons", fileName = "StoreIcons")]
public class StoreIcons : ScriptableObject
{
    public Sprite[] Sprites;
    public Sprite VideoSprite;
    public Sprite NoadsSprite;

    public Sprite GetIconSpriteByImagePath(string productImagePath)
    {
        string imagePath = productImagePath;

        int productImagePathValue = 0;

        // Non-numeric text, including null, gives null, and so does an out-of-range number. e.g.
        // "2" returns Sprites[2] only when the array holds at least three sprites.
        if (!Int32.TryParse(imagePath, out productImagePathValue))
        {
            return null;
        }
        if (productImagePathValue < 0 || productImagePathValue > Sprites.Length - 1)
        {
            return null;
        }

        return Sprites[productImagePathValue];
    }
}
