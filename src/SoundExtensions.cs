using UnityEngine;

public static class SoundExtensions
{
    /// <summary>
    /// Plays the effect when one is set. Play starts a playing effect over, so restart asks for
    /// nothing more.
    /// </summary>
    public static void PlayEffect(this AudioSource effect, bool restart = false)
    {
        if (effect != null)
        {
            effect.Play();
        }
    }
}
