using UnityEngine;

/// <summary>
/// Plays the button click sound for the menus.
/// </summary>
public class MusicController : MonoBehaviour
{
    public AudioSource buttonSound;

    private static MusicController _instance;

    public static MusicController Instance
    {
        get { return _instance; }
    }

    private void Awake()
    {
        _instance = this;
    }

    /// <summary>
    /// restart: as in SoundExtensions.PlayEffect.
    /// </summary>
    public void ButtonSoundPlay(bool restart)
    {
        buttonSound.PlayEffect(restart);
    }
}
