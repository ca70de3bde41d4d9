/*
 * Fills a rate-the-app popup with localized title and message text. On a button press it marks the
 * player as having rated, saving only the first time, and opens the app's Android store page built
 * from the app id constant.
 */
using UnityEngine;
using UnityEngine.UI;

public class RateAppView : MonoBehaviour {
    [SerializeField] private Text titleText;
    [SerializeField] private Text messageText;

    void Awake() {
        string titleTranslate = "rate_popup_ratebutton";
        string messageTranslate = "menu_worldmap_popup_txt";

        if (titleText != null) {
            titleText.text = TSLocalization.GetTranslation(titleTranslate).ToUpper();
        }
        if (messageText != null) {
            messageText.text = TSLocalization.GetTranslation(messageTranslate);
        }
    }

    public void OnRateButtonClick() {
        OpenRateAppView();
    }

    public static void OpenRateAppView() {
        // Saves only when the flag changes, so repeat clicks don't save again. With null player
        // data the store still opens.
        if (GameController.PlayerData != null && !GameController.PlayerData.DidUserRateApp) {
            GameController.PlayerData.DidUserRateApp = true;
            Singleton<GameController>.Instance.SavePlayerData();
        }
        OpenAppStore();
    }

    public static void OpenAppStore() {
        string appId = Constants.C_APPID_ANDROID;

        Application.OpenURL(string.Format("market://details?id={0}", appId));
    }

    public static bool IsNewRatingSupported() {
	    return false;
    }
}
