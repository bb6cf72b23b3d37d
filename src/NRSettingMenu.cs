/*
 * Keeps four on/off settings in PlayerPrefs as 0/1 integers and drives the settings menu from
 * them. Start reads the stored music, sound and debug flags and applies each one to MasterAudio
 * and to the button sprites, so the menu opens matching what was saved. The toggle methods flip
 * the stored flag first, then call the matching helper, and report the music and SFX changes to
 * analytics. The feedback and privacy buttons log an analytics event and hand a URL to the
 * operating system.
 */
using UnityEngine;
using UnityEngine.UI;
using DarkTonic.MasterAudio;

public class NRSettingMenu : MonoBehaviour {
    /// <summary>
    /// Any stored value other than 0 reads as true. An absent key reads as false, so debug mode
    /// starts off on a fresh install.
    /// </summary>
    public static bool DebuggableMode {
        get {
            if (PlayerPrefs.GetInt("DebuggableMode", 0) == 0) {
                return false;
            } else
                return true;
        }

        set {
            if (value) {
                PlayerPrefs.SetInt("DebuggableMode", 1);
            } else {
                PlayerPrefs.SetInt("DebuggableMode", 0);
            }
        }
    }
    /// <summary>
    /// Same 0/1 storage as DebuggableMode. It also defaults to off when the key is absent.
    /// </summary>
    internal static bool IsEverplayActive {
        get {
            if (PlayerPrefs.GetInt("IsEverplayActive", 0) == 0) {
                return false;
            } else
                return true;
        }

        set {
            if (value) {
                PlayerPrefs.SetInt("IsEverplayActive", 1);
            } else {
                PlayerPrefs.SetInt("IsEverplayActive", 0);
            }
        }
    }
    /// <summary>
    /// The default here is 1 when the key is absent, so music (and sound, below) starts enabled on
    /// a fresh install. The setter only ever writes 0 or 1.
    /// </summary>
    internal static bool IsMusicActive {
        get {
            if (PlayerPrefs.GetInt("IsMusicActive", 1) == 0) {
                return false;
            } else
                return true;
        }

        set {
            if (value) {
                PlayerPrefs.SetInt("IsMusicActive", 1);
            } else {
                PlayerPrefs.SetInt("IsMusicActive", 0);
            }
        }
    }
    internal static bool IsSoundActive {
        get {
            if (PlayerPrefs.GetInt("IsSoundActive", 1) == 0) {
                return false;
            } else
                return true;
        }

        set {
            if (value) {
                PlayerPrefs.SetInt("IsSoundActive", 1);
            } else {
                PlayerPrefs.SetInt("IsSoundActive", 0);
            }
        }
    }



    /// <summary>
    /// Inspector flag for this scene's debug object. It is separate from the stored DebuggableMode
    /// setting, which only drives the check image.
    /// </summary>
    public bool debuggableMode;

    public PlayerInfoManager infoManager;

    public GameObject DebuggableGO;

    public Image MusicButtonImage, MusicIconImage, SfxButtonImage, SfxIconImage;

    public Sprite ButtonActive, ButtonDisable, MusicOn, MusicOff, SfxOn, SfxOff;

    public Image DebuggableModeCheckImage;

    // Use this for initialization
    void Start() {
        DebuggableGO.SetActive(debuggableMode);

        // Applying the stored state on start keeps MasterAudio and the button icons in line with
        // PlayerPrefs before any toggle is pressed.
        if (IsMusicActive)
            MusicActive();
        else
            MusicDisabled();

        if (IsSoundActive)
            SFXActive();
        else
            SFXDisabled();

        if (DebuggableMode) {
            DebuggableModeCheckImage.enabled = true;
        } else {
            DebuggableModeCheckImage.enabled = false;
        }
    }

    public void ToggleDebuggableMode() {
        if (DebuggableMode) {
            DebuggableMode = false;
            DebuggableModeCheckImage.enabled = false;
        } else {
            DebuggableMode = true;
            DebuggableModeCheckImage.enabled = true;
        }
    }

    private void MusicActive() {
        MasterAudio.UnmutePlaylist();
        // GetComponent<Image> on an Image field looks up the Image on that same GameObject.
        MusicButtonImage.GetComponent<Image>().sprite = ButtonActive;
        MusicIconImage.GetComponent<Image>().sprite = MusicOn;
    }

    private void MusicDisabled() {
        MasterAudio.MuteAllPlaylists();
        MusicButtonImage.GetComponent<Image>().sprite = ButtonDisable;
        MusicIconImage.GetComponent<Image>().sprite = MusicOff;
    }

    public void ToggleMusic() {
        // The stored flag changes before the helper runs. The analytics call below reads it back,
        // so it reports the new state.
        if (IsMusicActive) {
            IsMusicActive = false;
            MusicDisabled();
        } else {
            IsMusicActive = true;
            MusicActive();
        }
        AnalyticsManager.Instance().MusicToggle(IsMusicActive);
    }

    private void SFXActive() {
        // Only the bus named SFX is muted and unmuted here; music goes through playlists in
        // MusicActive and MusicDisabled.
        MasterAudio.UnmuteBus("SFX", true);
        SfxButtonImage.GetComponent<Image>().sprite = ButtonActive;
        SfxIconImage.GetComponent<Image>().sprite = SfxOn;
    }

    private void SFXDisabled() {
        MasterAudio.MuteBus("SFX");
        SfxButtonImage.GetComponent<Image>().sprite = ButtonDisable;
        SfxIconImage.GetComponent<Image>().sprite = SfxOff;
    }

    public void ToggleSFX() {
        if (IsSoundActive) {
            IsSoundActive = false;
            SFXDisabled();
        } else {
            IsSoundActive = true;
            SFXActive();
        }
        AnalyticsManager.Instance().SFXToggle(IsSoundActive);
    }

    public void FeedbackButton() {
        AnalyticsManager.Instance().FeedbackClicked();
        string to = "support@velrevan.example";
        // Both subject and body pass through MyEscapeURL, so their spaces reach the mailto link as
        // %20.
        string subject = MyEscapeURL("Feedback Regarding Chain Reaction");
        string body = MyEscapeURL("Hi Velrevan Team!");
        // Opens the device's mail handler with the address, subject and body already filled in.
        Application.OpenURL("mailto:" + to + "?subject=" + subject + "&body=" + body);
    }

    private string MyEscapeURL(string url) {
        return WWW.EscapeURL(url).Replace("+", "%20");
    }

    public void PrivacyPolicyButton() {
        AnalyticsManager.Instance().PrivacyPolicyClicked();
        // The event is logged before the browser opens, so it is recorded even if the app loses
        // focus.
        Application.OpenURL("https://www.velrevan.example/privacypolicy.html");
    }
}
