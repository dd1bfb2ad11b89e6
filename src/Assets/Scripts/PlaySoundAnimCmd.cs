/*
 * Plays a named sound through SoundsManager; for "clap_1" it instead picks uniformly among three
 * clap variants, since Random.Range excludes its integer maximum.
 */
using UnityEngine;
using System.Collections.Generic;

public class PlaySoundAnimCmd : MonoBehaviour 
{
  public void PlaySound(string soundFile)
  {
    List <string> soundList = null;

    if (soundFile == "clap_1")
    {
      soundList = new List <string>();
      soundList.Add("clap_1");
      soundList.Add("clap_2");
      soundList.Add("clap_3");
    }

    if (soundList != null && soundList.Count > 0)
    {
      soundFile = soundList[Random.Range(0, soundList.Count)];
    }

    SoundsManager.Instance.PlaySound(soundFile);
  }
}
