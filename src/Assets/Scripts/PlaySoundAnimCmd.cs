using UnityEngine;
using System.Collections.Generic;

public class PlaySoundAnimCmd : MonoBehaviour 
{
  public void PlaySound(string soundFile)
  {
    List <string> soundList = null;

    if (soundFile == "clap_1")
    {
      List <string> l = new List <string>();
      l.Add("clap_1");
      l.Add("clap_2");
      l.Add("clap_3");
      soundList = l;
    }

    if (soundList != null && soundList.Count > 0)
    {
      soundFile = soundList[Random.Range(0, soundList.Count)];
    }

    SoundsManager.Instance.PlaySound(soundFile);
  }
}
