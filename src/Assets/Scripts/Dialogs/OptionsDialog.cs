/*
 * Options panel for toggling sound and music and for leaving a level. Init loads the dialog sprite
 * atlas, wires the buttons, hides the map button when the dialog was not opened from a level, and
 * sets the toggle icons. Each sound or music press flips the stored user volume between zero and
 * the global default, then redraws both icons from the current volumes. The volume values on
 * Globals.gGameApp.User are the only state the icons depend on.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class OptionsDialog : Dialog
{
    GameObject m_closeButton = null;
    GameObject m_toMapButton = null;
    GameObject m_soundButton = null;
    GameObject m_musicButton = null;

    /// <summary>
    /// Sprite lookup by name; it must contain the "option_sound", "option_music" keys and their
    /// "_disabled" variants, or UpdateMusicSoundButtonImage throws on a missing key.
    /// </summary>
    Dictionary<string, Sprite> m_dialogAtlasedImages = null;

    public void Init(bool fromGame)
    {
        // Must load before UpdateMusicSoundButtonImage runs at the end of Init, which indexes this
        // dictionary.
        m_dialogAtlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("dialogs_atlased_images");

        InitButtons();

        // Leaving the level makes sense only when the dialog is opened during a game, so the
        // button is hidden otherwise.
        if (fromGame == false)
        {
            m_toMapButton.SetActive(false);
        }

        UpdateMusicSoundButtonImage();
    }

    void Awake()
    {
        m_dialogType = DialogTypes.OPTIONS_DIALOG;
    }

    /// <summary>
    /// Any volume above zero shows the enabled icon. Exactly zero shows the disabled one.
    /// </summary>
    void UpdateMusicSoundButtonImage()
    {
        if (Globals.gGameApp.User.SoundsVolume > 0.0f)
        {
            m_soundButton.GetComponent<Image>().sprite = m_dialogAtlasedImages["option_sound"];
        }
        else
        {
            m_soundButton.GetComponent<Image>().sprite = m_dialogAtlasedImages["option_sound_disabled"];
        }

        if (Globals.gGameApp.User.MusicVolume > 0.0f)
        {
            m_musicButton.GetComponent<Image>().sprite = m_dialogAtlasedImages["option_music"];
        }
        else
        {
            m_musicButton.GetComponent<Image>().sprite = m_dialogAtlasedImages["option_music_disabled"];
        }
    }

    void InitButtons()
    {
        m_closeButton = transform.Find("button_close").gameObject;
        Button button = m_closeButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);

        m_toMapButton = transform.Find("button_to_map").gameObject;
        button = m_toMapButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
        CommonFunctions.SetButtonText(m_toMapButton, Globals.gGameApp.GetGameText(38));
        
        m_soundButton = transform.Find("button_sound").gameObject;
        button = m_soundButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);

        m_musicButton = transform.Find("button_music").gameObject;
        button = m_musicButton.GetComponent<Button>();
        button.onClick.AddListener(() => ButtonPress());
        CommonFunctions.DisableButtonOverDownColors(button);
    }

    public override void Update()
    {
        base.Update();
    }

    public override void HandleButtonPress(GameObject gameObj)
    {
        if (gameObj == m_closeButton)
        {
            Close(1.0f, 0.0f);
            return;
        }

        if (m_musicButton == gameObj)
        {
            // Only an exact 0.0 counts as muted. For example, 0.0 becomes
            // Globals.gDefaultMusicVolume, while 0.3 or the default itself becomes 0.0. A custom
            // non-zero level is therefore lost on the next toggle.
            if (Globals.gGameApp.User.MusicVolume == 0.0f)
            {
                Globals.gGameApp.User.MusicVolume = Globals.gDefaultMusicVolume;
            }
            else
            {
                Globals.gGameApp.User.MusicVolume = 0.0f;
            }
            UpdateMusicSoundButtonImage();
        }
        else if (m_soundButton == gameObj)
        {
            // Same toggle rule as music, using Globals.gDefaultSoundVolume as the restore value.
            if (Globals.gGameApp.User.SoundsVolume == 0.0f)
            {
                Globals.gGameApp.User.SoundsVolume = Globals.gDefaultSoundVolume;
            }
            else
            {
                Globals.gGameApp.User.SoundsVolume = 0.0f;
            }
            UpdateMusicSoundButtonImage();
        }
        else if (m_toMapButton == gameObj)
        {
            // This dialog closes first, then the exit-level confirmation is created with a 1.0
            // argument to CreateExitFromLevelDialog.
            Close(1.0f, 0.0f);
            Globals.gGameApp.CreateExitFromLevelDialog(1.0f);
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }
}
