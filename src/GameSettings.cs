using System;

/// <summary>
/// The tuning values in force: the defaults of GameSettingsData until the server's "settings"
/// answer, asked for on first use, replaces the values it holds.
/// </summary>
public class GameSettings : GameSettingsData
{
    public const string METHOD_SETTINGS = "settings";

    /// <summary>
    /// Server time of the last settings answer.
    /// </summary>
    public static int serverTime;

    private static GameSettings _instance;

    public static GameSettings Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new GameSettings();
                _instance.FetchSettings();
            }

            return _instance;
        }
    }

    private void FetchSettings()
    {
        var request = NetworkController.Instance.CreateRequest();
        NetworkController.Instance.GenericSend<SettingsResponse>(request, NetworkController.BASE_URL + METHOD_SETTINGS, OnGetSettings);
    }

    private void OnGetSettings(SettingsResponse response)
    {
        if (response.code == Response.CODE_OK && response.gameSettingData != null)
        {
            FromJson(response.gameSettingData);
        }
        else
        {
            DebugHelper.LogWarning("Settings not loaded: " + response);
        }
    }

    /// <summary>
    /// Switches to the next known language, after the last back to the first, and returns it.
    /// </summary>
    public string ChangeLanguage()
    {
        string[] languages = Localization.knownLanguages;
        int index = Array.IndexOf(languages, Localization.language);
        Localization.language = languages[(index + 1).Loop(languages.Length)];
        return Localization.language;
    }
}
