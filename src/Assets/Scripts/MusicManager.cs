/*
 * Plays shuffled background music from Resources one track at a time and eases its volume. Update
 * initializes the component lazily once the game app and board exist, and does nothing while the
 * loading board is shown. Otherwise it moves two volume multipliers toward their targets and
 * counts down the current clip's length. Five seconds after the clip runs out, the next track
 * starts. The volume is the user's music volume times both multipliers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Advertisements;

public class MusicManager : MonoBehaviour 
{
  private string m_playedMusicFileName = string.Empty;

  private List<string> m_allMusicFileNames = new List<string>();
  /// <summary>
  /// Tracks still to play in the current shuffle, taken from the front; when it is empty, PlayMusic
  /// refills it by reshuffling all names.
  /// </summary>
  private List<string> m_usedMusicFileNames = new List<string>();

  /// <summary>
  /// Seconds left of the current clip. It starts at zero, so without an explicit StartMusic the
  /// first track begins about five seconds after Update first runs past the loading board.
  /// </summary>
  private float m_audioClipTime = 0.0f;
  private AudioSource m_audioSourse = null;

  /// <summary>
  /// Public target for the second multiplier; Update eases toward it with a per-frame step of
  /// deltaTime / 2.
  /// </summary>
  public float m_needMusicVolumeMult2 = 1.0f;
  private float m_musicVolumeMult2 = 1.0f;

  private float m_needMusicVolumeMult = 1.0f;
  private float m_musicVolumeMult = 1.0f;
  private float m_musicVolumeChangeVolumeTime = 1.0f;

  private bool m_inited = false;

  private static MusicManager m_instance = null;
  
  public static MusicManager Instance 
  { 
    get { return MusicManager.m_instance; } 
  }
    
  private void Init()
  {
    m_instance = this;
    m_audioSourse = GetComponent<AudioSource>();
    UpdateMusicVolume();
    InitPossibleMusicTracks();
    
    m_inited = true;
  }

  private void BuildShuffledMusicFileNames()
  {
    m_usedMusicFileNames = CommonFunctions.ShuffleList <string>(m_allMusicFileNames);
  }
  
  private void InitPossibleMusicTracks()
  {
    // Probes theme_1, theme_2 and so on in order and stops at the first missing clip, so only a
    // run of numbers counting up from 1 is found, at most 99.
    for (int i = 1; i < 100; i++)
    {
      string fileName = "music/theme_" + i.ToString();
      AudioClip clip = Resources.Load<AudioClip>(fileName);
      if (!clip)
        break;
      
      m_allMusicFileNames.Add(fileName);
    }
  }

  private bool IsPlaying()
  {
    if (m_audioClipTime <= 0)
      return false;

    return true;
  }
  
  public void StartMusic()
  {
    PlayMusic();
  }
  
  private void PlayMusic()
  {
    if (m_usedMusicFileNames.Count == 0)
    {
      BuildShuffledMusicFileNames();
    }

    string last_file_name = m_playedMusicFileName;
    m_playedMusicFileName = m_usedMusicFileNames[0];
    m_usedMusicFileNames.RemoveAt(0);
    // Skips entries equal to the track just played, so a fresh shuffle cannot repeat it first; if
    // there is only one track, the list empties and that track plays again.
    while (last_file_name == m_playedMusicFileName && m_usedMusicFileNames.Count > 0)
    {
      m_playedMusicFileName = m_usedMusicFileNames[0];
      m_usedMusicFileNames.RemoveAt(0);
    }   

    m_audioSourse.clip = Resources.Load <AudioClip>(m_playedMusicFileName);
    m_audioClipTime = m_audioSourse.clip.length;

    // The track starts silent with a target of full volume, so Update fades it in.
    m_musicVolumeMult = 0.0f;
    UpdateMusicVolume();
    m_audioSourse.Play();
    FadeUpMusicVolume();
  }
  
  public void FadeUpMusicVolume(float time = 5.0f)
  {   
     m_needMusicVolumeMult = 1.0f;
    m_musicVolumeChangeVolumeTime = 5.0f;
  }
  
  public void FadeDownMusicVolume(Action onComplete = null, float time = 5.0f)
  {
    m_needMusicVolumeMult = 0.0f;
    m_musicVolumeChangeVolumeTime = 5.0f;
  }
  
  public void UpdateMusicVolume()
  {
    if (m_audioSourse)
      m_audioSourse.volume = Globals.gGameApp.User.MusicVolume * m_musicVolumeMult * m_musicVolumeMult2;
  }
  
  public void StopMusic()
  {
    if (m_audioSourse)
      m_audioSourse.Stop();   
  }
  
  public void Update() 
  {
    if (!Globals.gGameApp)
      return;
    if (!Globals.gGameApp.m_board)
      return;
    if (!m_inited)
      Init();

    // no music on loading
    if (Globals.gGameApp.m_board.GetBoardType() == BoardType.LOADING_BOARD)
      return;
    
    if (m_needMusicVolumeMult != m_musicVolumeMult || m_needMusicVolumeMult2 != m_musicVolumeMult2)
    {
      // Step per frame is deltaTime divided by the fade time, e.g. 0.02 s / 5 s = 0.004.
      m_musicVolumeMult = CommonFunctions.MoveFloat(m_musicVolumeMult, m_needMusicVolumeMult, Time.deltaTime * 1.0f/ m_musicVolumeChangeVolumeTime);
      m_musicVolumeMult2 = CommonFunctions.MoveFloat(m_musicVolumeMult2, m_needMusicVolumeMult2, Time.deltaTime * 1.0f/ 2.0f);
      UpdateMusicVolume();
    }

    m_audioClipTime -= Time.deltaTime;
    
    // Leaves five seconds of silence after the clip ends before the next track.
    if (m_audioClipTime <= -5.0f)
    {
      StartMusic();
    }
  }
}
