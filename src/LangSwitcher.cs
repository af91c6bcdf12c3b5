/*
 * Shows the current language in upper case and, on request, switches the language and shows the
 * new one.
 */
using UnityEngine;

public class LangSwitcher : MonoBehaviour {

    public UILabel langLabel;

    void OnEnable()
    {
        langLabel.text = Localization.language.ToUpper();
    }

    public void OnLanguageChange()
    {
        langLabel.text = GameSettings.Instance.ChangeLanguage().ToUpper();
    }
}
