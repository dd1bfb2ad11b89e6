/*
 * Runs a loading screen that initializes itself once the global app exists, then picks the first
 * scene to load. Update retries Init every frame until m_inited is set. Init registers this board,
 * forces the fade overlay fully opaque, keeps the "GlobalFade" image alive across scene loads,
 * sizes it and scales the splash. Once the fade alpha reads exactly 1, one load is requested:
 * "map" if level (1,1) has a positive result, otherwise "game" starting at board 1 of map 1.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBoard : BaseBoard
{
	GameObject m_splash;
	bool m_needLoadScene = true;

	public LoadingBoard()
	{
	}

	void Start()
	{
		m_type = BoardType.LOADING_BOARD;
		m_splash = GameObject.Find("Splash");
	}

	public override void	Update()
	{
		if (m_inited == false)
		{
			if (Globals.gGameApp)
			{
				Init();
			}
			return;
		}

		if (Globals.gGameApp.Fade.GetComponent<CanvasGroup>().alpha == 1.0f)
		{
			bool isSingned = true;

			if (m_needLoadScene && isSingned)
			{
				// Cleared before the load call so later frames, which still see alpha 1, do not
				// request the scene again.
				m_needLoadScene = false;
				{
					if (Globals.gGameApp.User.GetLevelResult(1, 1) > 0)
					{
						Globals.gGameApp.StartLoadScene("map");
					}
					else
					{
						// Board and map ids are set before the load so the game scene opens on the
						// first level.
						Globals.gGameBoardId = 1;
						Globals.gMapBackdId = 1;
						
						Globals.gGameApp.StartLoadScene("game");
					}
				}
			}
		}
	}

	/// <summary>
	/// Example on a 1080x2400 screen: width coefficient 1, height coefficient 0.8, so scale 0.8 and
	/// the size becomes 1350x2400. Dividing by the smaller coefficient keeps the 1080:1920 aspect
	/// while covering both screen dimensions.
	/// </summary>
	void ScaleSplash()
	{
		// Stretch splash on screen
		float widthCoefSplash = 1080.0f / Globals.gGameWidth;
		float heightCoefSplash = 1920.0f / Globals.gGameHeight;
		float scaleSplash = widthCoefSplash;
		if (heightCoefSplash < scaleSplash)
		{
			scaleSplash = heightCoefSplash;
		}
		
		float newWidthSplash = 1080 / scaleSplash;
		float newHeightSplash = 1920 / scaleSplash;
		m_splash.GetComponent<RectTransform> ().sizeDelta = new Vector2 (newWidthSplash, newHeightSplash);
	}

	public override void	Init()
	{		
		BaseInitAction();

		base.Init();

		Globals.gGameApp.m_board = this;

		Globals.gGameApp.Fade.GetComponent<CanvasGroup>().alpha = 1.0f;
		Globals.gGameApp.StartFadeToAlpha(1.0f);

		GameObject globalFadeObj = GameObject.Find("GlobalFade");
		DontDestroyOnLoad(globalFadeObj);
		Globals.gGameApp.m_globalFade = globalFadeObj.GetComponent<Image>();

		if (Globals.gGameApp.m_globalFade == false)
		{
			CommonFunctions.myassert(false, "Global fade object not found!");
		}

		// The 4 extra units on each axis make the overlay slightly larger than the scaled screen.
		Globals.gGameApp.m_globalFade.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Globals.gGameWidth / Globals.gLowResolutionScale + 4.0f, Globals.gGameHeight / Globals.gLowResolutionScale + 4.0f);

		ScaleSplash();
	}
};
