/*
 * Plays clips loaded from Resources under sounds/ at the user's sounds volume, through a static
 * Instance set in Awake. A single-instance sound gets its own AudioSource, added the first time
 * that name plays and restarted on each later play. Other sounds go through one shared source with
 * PlayOneShot, so they can overlap.
 */
using UnityEngine;
using System.Collections.Generic;

public class SoundsManager : MonoBehaviour 
{
  private Dictionary<string, AudioSource> m_soundSources = new Dictionary<string, AudioSource>();
  private AudioSource m_oneShotSource = null;

  private static SoundsManager m_instance = null;

  public static SoundsManager Instance 
  { 
    get { return SoundsManager.m_instance; } 
  }

  private void Awake()
  {
    m_instance = this;
    m_oneShotSource = gameObject.AddComponent<AudioSource>();
  }

  // singleInstance: the same sound starts again instead of playing over itself
  public void PlaySound(string soundName, float delay = 0.0f, bool singleInstance = true)
  {
    // A delayed call comes back here with zero delay once LeanTween fires it, so the volume is
    // read and the clip is loaded only at play time.
    if (delay > 0.0f)
    {
      LeanTween.delayedCall(delay, () => PlaySound(soundName, 0.0f, singleInstance));
      return;
    }

    float volume = Globals.gGameApp.User.SoundsVolume;
    // Zero volume or a missing clip plays nothing and adds no AudioSource for that name.
    if (volume <= 0.0f)
      return;

    AudioClip clip = Resources.Load<AudioClip>("sounds/" + soundName);
    if (!clip)
      return;

    if (!singleInstance)
    {
      m_oneShotSource.PlayOneShot(clip, volume);
      return;
    }

    AudioSource source = null;
    if (!m_soundSources.TryGetValue(soundName, out source))
    {
      source = gameObject.AddComponent<AudioSource>();
      m_soundSources[soundName] = source;
    }
    source.Stop();
    source.clip = clip;
    source.volume = volume;
    source.Play();
  }

  public void StopAllLoopedSounds()
  {
    foreach (AudioSource source in m_soundSources.Values)
    {
      if (source.loop)
        source.Stop();
    }
  }

  public void SetVolume(float volume)
  {
    foreach (AudioSource source in m_soundSources.Values)
    {
      source.volume = volume;
    }
  }
}
