/*
 * Handles the tutorial's turbo button: it hides the button object if one is set and records on
 * InputController that the menu power-up tutorial was used.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour
{
    private InputController InputController { get { return Singleton<InputController>.Instance; } }

    [SerializeField]
    private GameObject turboButtonGameobject;

    public void OnClickedTurboButton()
    {
        if (turboButtonGameobject != null)
        {
            turboButtonGameobject.SetActive(false);
        }

        if (InputController != null)
        {
            InputController.menuPowerupUsedTutorial = true;
        }
    }
}
