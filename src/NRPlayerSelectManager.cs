/*
 * Keeps the checkmarks of an option picker in step with one chosen index and writes that index
 * into the shared game or player settings. OnEnable and SetPanel run the same reset: the first
 * checkmark on, the rest off, and the play-with-friends object shown only for that game type.
 * CheckOption records the chosen index, which SetPlayerCount or SetColorInt then store.
 */
using DoozyUI;
using UnityEngine;

public class NRPlayerSelectManager : MonoBehaviour {

    public GameDetails gameDetails;
    public PlayerDetails playerDetails;

    private int optionInt;
    public UnityEngine.UI.Image[] checkImages;
    public GameObject PlayWithFriendsGO;
    /// <summary>
    /// Set back to unit scale whenever the play-with-friends layout is shown.
    /// </summary>
    public Transform ZeroScaleCheckboxTransform;

    private void OnEnable() {
        for (int i = 0; i < checkImages.Length; i++) {
            if (i == 0)
                checkImages[i].enabled = true;
            else
                checkImages[i].enabled = false;
        }
        if (PlayWithFriendsGO != null) {
            // Only PlayWithFriends shows the object; every other value, including any unlisted
            // one, hides it.
            switch (gameDetails.gameType) {
                case GameDetails.GameType.Computer:
                case GameDetails.GameType.LocalMultiplayer:
                case GameDetails.GameType.Online:
                default:
                    PlayWithFriendsGO.SetActive(false);
                    break;

                case GameDetails.GameType.PlayWithFriends:
                    PlayWithFriendsGO.SetActive(true);
                    if (ZeroScaleCheckboxTransform != null)
                        ZeroScaleCheckboxTransform.localScale = Vector3.one;
                    break;
            }
        }
    }

    /// <summary>
    /// Runs the same reset as OnEnable, for callers that need it while the object stays enabled.
    /// </summary>
    public void SetPanel() {
        for (int i = 0; i < checkImages.Length; i++) {
            if (i == 0)
                checkImages[i].enabled = true;
            else
                checkImages[i].enabled = false;
        }
        if (PlayWithFriendsGO != null) {
            switch (gameDetails.gameType) {
                case GameDetails.GameType.Computer:
                case GameDetails.GameType.LocalMultiplayer:
                case GameDetails.GameType.Online:
                default:
                    PlayWithFriendsGO.SetActive(false);
                    break;

                case GameDetails.GameType.PlayWithFriends:
                    PlayWithFriendsGO.SetActive(true);
                    if (ZeroScaleCheckboxTransform != null)
                        ZeroScaleCheckboxTransform.localScale = Vector3.one;
                    break;
            }
        }
    }

    /// <summary>
    /// An index outside checkImages leaves every checkmark off but is still stored.
    /// </summary>
    public void CheckOption(int selectedOption) {
        optionInt = selectedOption;
        for (int i = 0; i < checkImages.Length; i++) {
            if (selectedOption == i)
                checkImages[i].enabled = true;
            else
                checkImages[i].enabled = false;
        }
    }

    public void SetPlayerCount() {
        // Option 0 means 2 players, so option 2 gives 4.
        gameDetails.totalPlayerCount = optionInt + 2;
    }

    public void SetColorInt() {
        playerDetails.PlayerColor = optionInt;
    }
}
