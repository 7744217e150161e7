/*
 * Plays the assigned click clip once at the world origin, reached through the singleton Instance.
 */
using UnityEngine;

public class ClickSoundContainer : Singleton<ClickSoundContainer> {

    public AudioClip ClickSound;
    public void PlayClick() {
        AudioSource.PlayClipAtPoint(ClickSound, Vector3.zero);
    }
}
