/*
 * Shows one chest on the chest reward screen. SetState either hides it, or shows it with the open
 * or closed sprite and a sunburst that appears only when open. SetRaycast turns tap detection on
 * its button on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChestContainerObject : MonoBehaviour
{
    [Header("Project Files")]
    public Sprite openSprite;
    public Sprite closedSprite;

    [Header("Local")]
    public GameObject chestContainer;
    public GameObject sunburstContainer;
    public Image chestImage;
    public ButtonColliderUtil buttonChest;

    public void SetState(bool active, bool opened)
    {
        if (chestContainer == null)
        {
            return;
        }

        // An inactive chest is only hidden, so its sprite and sunburst keep whatever they were
        // last set to.
        if (!active)
        {
            chestContainer.SetActive(false);
            return;
        }

        if (chestImage != null)
        {
            chestImage.sprite = opened ? openSprite : closedSprite;
        }

        if (sunburstContainer != null)
        {
            sunburstContainer.SetActive(opened);
        }

        if (!chestContainer.activeSelf)
        {
            chestContainer.SetActive(true);
        }
    }

    public void SetRaycast(bool enabled)
    {
        buttonChest.raycastTarget = enabled;
    }
}
