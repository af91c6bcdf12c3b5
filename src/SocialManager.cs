/*
 * Installs GoogleSocial as Unity's social platform on Awake, then authenticates the local user on
 * Start, saving the result in a static flag and passing it to an optional static callback; share
 * requests go to PlayGameServices.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class SocialManager : MonoBehaviour {
    private static bool autentificate;

    public SocialManager() {
    }

    public static System.Action<bool> AuthenticationCallback = null;

    void Awake() {
        // Awake runs before Start, so Authenticate uses this platform.
        Social.Active = new GoogleSocial();
    }

    void Start() {
        Social.localUser.Authenticate(ProcessAuthentication);
    }
    public static bool Autentificate {
        get { return autentificate; }
        set { autentificate = value; }
    }

    void ProcessAuthentication(bool success) {
        Autentificate = success;
        // The callback is optional; with none set, only the flag changes.
        if (AuthenticationCallback != null) {
            AuthenticationCallback(success);
        }
    }

    public void ShowShareDialog(string prefillText = null, string urlToShare = null) {
        PlayGameServices.showShareDialog(prefillText, urlToShare);
    }
}
