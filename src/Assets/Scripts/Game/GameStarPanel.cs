/*
 * Drives the level's top HUD strip: a score progress bar with star thresholds, a combo counter
 * with particle effects, and the crown cards that fly from collected stars into the deck. Init
 * must run once first; it clones the stars, computes thresholds and builds the bar.
 * WasRecreateBoard then recomputes thresholds for each new board and rebuilds the crown cards.
 * Each VizualizeCombo call maps the score to a bar fraction through the thresholds, updates the
 * combo fragments, and fires StarCollected once per newly passed star. That triggers a delayed fly
 * of the star's crown card to the deck, tracked by m_flyedToDeckFromStartCardsCount.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class GameStarPanel : MonoBehaviour
{
	/// <summary>
	/// One entry per star, in order; the first comes from the scene and the rest are clones made by
	/// Init.
	/// </summary>
	public List<GameObject> m_starsObjects = new List<GameObject>();
	/// <summary>
	/// Parallel to the star list; a flag is set the first time the score reaches that star, so each
	/// star fires only once per board.
	/// </summary>
	private List<bool> m_starICollected = new List<bool>();
	/// <summary>
	/// Ascending score thresholds, one per star, filled by CalcStarScores.
	/// </summary>
	private List<int> m_starScores = new List<int>();
	/// <summary>
	/// Bar fraction at which each star sits: i / starCount, so the last one is always 1.0.
	/// </summary>
	private List<float> m_starWidthProcents = new List<float>();
	/// <summary>
	/// Crown cards that fly to the deck, one per star, or empty when WasRecreateBoard creates none.
	/// </summary>
	private List<GameObject> m_addCardFlyObjects = new List<GameObject>();
	/// <summary>
	/// Static marker images under each star, indexed like m_addCardFlyObjects.
	/// </summary>
	private List<GameObject> m_addCardObjects = new List<GameObject>();
	public List<Sprite> m_spritesList;
	
	private GameBoard m_gameBoard;
	/// <summary>
	/// Number of crown cards currently flying: raised when a flight starts and lowered in
	/// CrownCardEndFlyToDeck.
	/// </summary>
	public int m_flyedToDeckFromStartCardsCount = 0;
	private GameObject m_spiralParticleObj;
	private GameObject m_particleLine;
	private List<GameObject> m_particleLineObjVec = new List<GameObject>();
	/// <summary>
	/// Combo value last drawn; VisualizeActiveComboFragments compares against it to decide which
	/// fragments to show or hide.
	/// </summary>
	private int m_visualizedCombo = 0;
	/// <summary>
	/// Bar width in HUD units: the unscaled game width minus a fixed margin for the stars area.
	/// </summary>
	private int m_progressBarWidth = (int)(Globals.gGameWidth / Globals.gNeedHudScale) - 378;
	private bool m_inited = false;
	private List<GameObject> m_comboFragments = new List<GameObject>();
	/// <summary>
	/// Parallel to m_comboFragments; holds each fragment's running fade so a new fade can cancel it
	/// first.
	/// </summary>
	private List<LTDescr> m_comboShowHideTweens = new List<LTDescr>();

	public GameObject m_dragonProgressBar;
	public GameObject m_dragonProgressBarObj;
	private LTDescr m_dragonProgressMoveTween = null;
	public ProgressBar m_progressBar;
	public ProgressBar m_progressBarComboMode;
	private LTDescr m_progressBarComboModeShowHideTween = null;
	private GameObject m_particles_red_wave;
	private GameObject m_particles_blue_wave;
	private GameObject m_dragonProgressParticels;
	private float m_timeFromLastSpawnParticles = 0.0f;

	public void Init(int cardsCount, GameBoard gameboard)
	{
		// A second call returns without recomputing anything; WasRecreateBoard handles later
		// boards.
		if (m_inited) { return; }
		m_gameBoard = gameboard;

		/// -1 потому что первый объект мы уже положили, в сцене.
		GameObject firstStar = transform.Find("star_1").gameObject;
		int startsCount = 3;
		// Dragon levels use six stars instead of three.
		if (gameboard.m_dragonLevel) { startsCount = 6; }
		for (int i = 1; i <= startsCount; i++)
		{
			if (i == 1) { m_starsObjects.Add(firstStar); }
			else
			{
				GameObject newStarObj = GameObject.Instantiate(firstStar);
				newStarObj.name = "star_" + i;
				newStarObj.transform.SetParent(firstStar.transform.parent);
				newStarObj.transform.localPosition = firstStar.transform.localPosition;
				newStarObj.transform.localScale = firstStar.transform.localScale;

				m_starsObjects.Add(newStarObj);
			}
			m_starICollected.Add(false);

			// With three stars the fractions are 1/3, 2/3 and 1; with six they run from 1/6 to 1.
			m_starWidthProcents.Add((float)i / (float)startsCount);

			InitStarObjects(m_starsObjects[i - 1], m_starWidthProcents[i - 1]);
		}

		// Must follow the loop, because CalcStarScores sizes its steps from
		// m_starICollected.Count.
		CalcStarScores(cardsCount, m_gameBoard.m_dragonLevel);

		if (m_gameBoard.m_dragonLevel == false)
		{
			m_progressBar = transform.Find("progress_bar").GetComponent<ProgressBar>();
			m_progressBar.SetProgress(0, false, 1.0f);
			m_progressBar.Type = ProgressBarType.HORIZONTAL_REVERS;

			if (Globals.gGameProgressBar == null)
			{
				Sprite spriteFP = gameboard.m_gameboardAtlasedImages["hud_top_progress_bar"];
				Sprite spriteFPR = gameboard.m_gameboardAtlasedImages["hud_top_progress_bar_right"];
				// The stretched sprite is cached in Globals, so it is built only on the first Init
				// that needs it.
				Globals.gGameProgressBar = BuildProgressBarImage(spriteFP, spriteFPR, m_progressBarWidth);
			}

			m_progressBar.m_progressImage.sprite = Globals.gGameProgressBar;
			m_progressBar.m_progressImage.SetNativeSize();
			m_progressBar.m_progressImageSize = m_progressBarWidth;
			m_progressBar.transform.localPosition = new Vector3(-58 + m_progressBarWidth / 2, 7.0f, 0.0f);
			m_progressBarComboMode = transform.Find("progress_bar_applayed").GetComponent<ProgressBar>();
			m_progressBarComboMode.SetProgress(0, false, 1.0f);
			m_progressBarComboMode.Type = ProgressBarType.HORIZONTAL_REVERS;

			if (Globals.gGameProgressBarFull == null)
			{
				Sprite spriteF = gameboard.m_gameboardAtlasedImages["hud_top_progress_bar_full"];
				Sprite spriteFR = gameboard.m_gameboardAtlasedImages["hud_top_progress_bar_full_right"];
				Globals.gGameProgressBarFull = BuildProgressBarImage(spriteF, spriteFR, m_progressBarWidth);
			}

			m_progressBarComboMode.m_progressImage.sprite = Globals.gGameProgressBarFull;
			m_progressBarComboMode.m_progressImage.SetNativeSize();
			m_progressBarComboMode.m_progressImageSize = m_progressBarWidth;
			// The combo-mode overlay stays invisible until VisualizeActiveComboFragments fades it
			// in on entering combo mode.
			m_progressBarComboMode.GetComponent<CanvasGroup>().alpha = 0.0f;
			m_progressBarComboMode.transform.localPosition = m_progressBar.transform.localPosition;
		}
		else
		{
			m_dragonProgressBar = transform.Find("progress_bar").gameObject;
			
			m_dragonProgressBar.transform.localPosition = new Vector3(-58 + m_progressBarWidth / 2, 7.0f, 0.0f);

			// Dragon levels replace the stretched bar with a three-part panel twice the bar width
			// plus 50. VizualizeCombo slides this panel sideways instead of setting a fill.
			m_dragonProgressBarObj = Globals.gGameApp.CreateDragonPanelFromLeftMiddlRightParts(m_gameBoard.m_gameboardAtlasedImages, 
				"progress_bar_dragon_left", 
				"progress_bar_dragon_center", 
				"progress_bar_dragon_right",
				m_progressBarWidth * 2 + 50);

			m_dragonProgressBarObj.transform.SetParent(m_dragonProgressBar.transform);
			m_dragonProgressBarObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			m_dragonProgressBarObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			RectTransform rt = m_dragonProgressBar.GetComponent<RectTransform>();
			rt.sizeDelta = new Vector2(m_progressBarWidth, 100);
			m_dragonProgressBar.transform.localPosition = new Vector3(-58 + m_progressBarWidth / 2, 7.0f, 0.0f);
			
			m_dragonProgressParticels = transform.Find("particles_dragon_progress_bar").gameObject;
			m_dragonProgressParticels.transform.SetParent(m_dragonProgressBarObj.transform);
			m_dragonProgressParticels.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
			// The dragon progress particles stay off until UpdateParticlesWave spawns its first
			// wave.
			m_dragonProgressParticels.SetActive(false);
			CommonFunctions.StopAllParticleSystems(m_dragonProgressParticels, 0.1f, true);

			m_particles_red_wave = transform.Find("particles_red_wave").gameObject;
			m_particles_red_wave.SetActive(false);

			m_particles_blue_wave = transform.Find("particles_blue_wave").gameObject;
			m_particles_blue_wave.SetActive(false);
		}
		
		GameObject starsBackRoot = transform.Find("stars_back_root").gameObject;
		starsBackRoot.transform.localPosition = new Vector3(-90.0f, 3.0f, 0.0f);
		m_spiralParticleObj = starsBackRoot.transform.Find("spiral_particle_root").Find("spiral_particle").gameObject;
		
		if (m_gameBoard.m_dragonLevel == false)
		{
			m_particleLine = transform.Find("particle_line").gameObject;
			CommonFunctions.StopParticleSystems(m_particleLine.GetComponent<ParticleSystem>(), 1.0f);
			m_particleLineObjVec.Add(m_particleLine);
			int objWidth = 90;
			// Emitters are spaced 90 apart and the count is rounded up when the leftover exceeds
			// half a slot. For example, a width of 600 gives 6 with 60 left over, so 7 emitters.
			int objCount = m_progressBarWidth / objWidth;
			int fullWidth = objCount * objWidth;
			int dw = (m_progressBarWidth - fullWidth);
			if (dw > objWidth / 2) { objCount += 1; }
			Vector3 pos = m_particleLine.transform.localPosition;
			// The first emitter sits 75 to the right of the stars root; clones follow at 90-unit
			// steps from there.
			m_particleLine.transform.localPosition = new Vector3(starsBackRoot.transform.localPosition.x + 75, pos.y, pos.z);
			pos = m_particleLine.transform.localPosition;
			for (int i = 1; i < objCount; i++)
			{
				GameObject newParticleLineObj = GameObject.Instantiate(m_particleLine);
				newParticleLineObj.transform.SetParent(m_particleLine.transform.parent);
				newParticleLineObj.transform.localPosition = new Vector3(pos.x + objWidth * i, pos.y, pos.z);
				CommonFunctions.StopParticleSystems(newParticleLineObj.GetComponent<ParticleSystem>(), 1.0f);
				m_particleLineObjVec.Add(newParticleLineObj);
			}

		}

		CommonFunctions.StopParticleSystems(m_spiralParticleObj.GetComponent<ParticleSystem>(), 1.0f);

		for (int i = 1; i <= 5; i++)
		{
			// Exactly five fragment objects are looked up, so combo indexes used later must stay
			// below five.
			GameObject comboFragmentObj = starsBackRoot.transform.Find("combo_counter_0" + i).gameObject;
			comboFragmentObj.GetComponent<CanvasGroup>().alpha = 0.0f;
			comboFragmentObj.SetActive(false);
			m_comboFragments.Add(comboFragmentObj);
			m_comboShowHideTweens.Add(null);
		}
		// Runs last, after every particle clone has been parented under this object.
		CommonFunctions.ApplayScaleToPSObjects(gameObject, Globals.gNeedHudScale);
		m_inited = true;
	}

	/// <summary>
	/// Computes the per-card combo score and the star thresholds for a board of cardsCount cards.
	/// As a side effect it writes Globals.gCardInComboScores. Example for a non-dragon level with
	/// 24 cards and a per-card score of 10: not-combo total 240, combo score (int)(480 / 8) + 10 =
	/// 70, max 240 + 0.4*20*60 = 720. With three stars the step is (720 - 240) / 2 = 240, giving
	/// thresholds 240, 480, 720.
	/// </summary>
	private void CalcStarScores(int cardsCount, bool dragonLevel)
	{
		m_starScores.Clear();

		float mult = 1.0f;
		if (dragonLevel)
		{
			int maxLevelsInCompain = CommonFunctions.GetLevelsInAdventureCount();
			// Scales from 0 to 1 as the campaign's level count runs from the configured minimum to
			// the maximum; the multiplier then ranges from 1.4 to 1.8.
			float devider = (float)(maxLevelsInCompain - Globals.gAdventureMinLevelsCount) / (float)(Globals.gAdventureMaxLevelsCount - Globals.gAdventureMinLevelsCount);
            if (Globals.gLevelTesterInfo.m_active) { devider = 0.0f; }
			mult = 1.4f + 0.4f * devider;
		}

		float partBestScore = 0.4f;

		// полные очки за сбитые не в комбо.
		int scoresForNotCombo = cardsCount * Globals.gCardNotInComboScores;

		// настраиваем очки для комбо так, чтобы при идеальной игре
		// очки за комбо = очки за не комбо * partBestScore
		Globals.gCardInComboScores = (int)(scoresForNotCombo * 2 / (partBestScore * (cardsCount - 4))) + Globals.gCardNotInComboScores;

		int maxScores = scoresForNotCombo + (int)(partBestScore * (cardsCount - 4) * (Globals.gCardInComboScores - Globals.gCardNotInComboScores));

		// The dragon multiplier is applied only to the thresholds, after the global combo score
		// has already been set from the unscaled totals.
		scoresForNotCombo = (int)(scoresForNotCombo * mult);
		maxScores = (int)(maxScores * mult);
		
		m_starScores.Add(scoresForNotCombo);

		// The first and last thresholds are fixed, so only the stars between them get evenly
		// spaced steps; six stars give four inner steps of (max - base) / 5.
		int stepsCount = m_starICollected.Count - 2;
		int step = (maxScores - scoresForNotCombo) / (stepsCount + 1);
		for (int i = 1; i <= stepsCount; i++)
		{
			int thisStarScores = scoresForNotCombo + i * step;
			m_starScores.Add(thisStarScores);
		}

		m_starScores.Add(maxScores);
	}


	/// <summary>
	/// Clamps the combo to the start count. Entering combo mode fades in the full-colour bar and
	/// plays line emitters in proportion to the bar fraction. For example, 7 emitters at 0.3 gives
	/// 2.1, so 2 play, with at least 1 and at most all. Leaving combo mode stops them all.
	/// Fragments are then shown or hidden one by one between the old and new values.
	/// </summary>
	private void VisualizeActiveComboFragments(int activeCombo, float progressBarWidth)
	{
		if (activeCombo >= Globals.gComboStartCardsCount) { activeCombo = Globals.gComboStartCardsCount; }

		// если мы ввошли в режм combo.
		if (activeCombo >= Globals.gComboStartCardsCount) 
		{
			if (m_gameBoard.m_dragonLevel == false)
			{
				if (m_visualizedCombo < Globals.gComboStartCardsCount)
				{
					if (m_progressBarComboModeShowHideTween != null)
					{
						LeanTween.cancel(m_progressBarComboModeShowHideTween.id);
						m_progressBarComboModeShowHideTween = null;
					}
					// Re-entering before an earlier fade finished is handled by cancelling it
					// first, so two fades never fight over the same alpha.
					m_progressBarComboModeShowHideTween = LeanTween.alphaCanvas(m_progressBarComboMode.GetComponent<CanvasGroup>(), 1.0f, 0.2f).setOnComplete(delegate ()
					{
						m_progressBarComboModeShowHideTween = null;
					});
				}

				float particelsToDST = (float)m_particleLineObjVec.Count * progressBarWidth;
				if (particelsToDST > (float)m_particleLineObjVec.Count) { particelsToDST = (float)m_particleLineObjVec.Count; }
				else if (particelsToDST < 1.0f) { particelsToDST = 1.0f; }
				m_spiralParticleObj.GetComponent<Animator>().SetTrigger("ready_trigger");
				for (int i = 0; i < (int)particelsToDST; i++)
				{
					m_particleLineObjVec[i].GetComponent<ParticleSystem>().Play();
				}
			}

			m_spiralParticleObj.GetComponent<ParticleSystem>().Play();
		}
		// выходим за пределы combo.
		else if (activeCombo < Globals.gComboStartCardsCount && m_visualizedCombo >= Globals.gComboStartCardsCount) 
		{
			if (m_progressBarComboModeShowHideTween != null)
			{
				LeanTween.cancel(m_progressBarComboModeShowHideTween.id);
				m_progressBarComboModeShowHideTween = null;
			}

			if (m_gameBoard.m_dragonLevel == false)
			{
				m_progressBarComboModeShowHideTween = LeanTween.alphaCanvas(m_progressBarComboMode.GetComponent<CanvasGroup>(), 0.0f, 0.2f).setOnComplete(delegate ()
				{
					m_progressBarComboModeShowHideTween = null;
				});
			}

			CommonFunctions.StopParticleSystems(m_spiralParticleObj.GetComponent<ParticleSystem>(), 1.0f);

			for (int i = 0; i < m_particleLineObjVec.Count; i++)
			{
				CommonFunctions.StopParticleSystems(m_particleLineObjVec[i].GetComponent<ParticleSystem>(), 1.0f);
			}
		}

		if (activeCombo > m_visualizedCombo)
		{
			for (int i = m_visualizedCombo; i < activeCombo; i++)
			{
				// A per-iteration copy is captured so each completion callback clears its own slot
				// rather than the loop's final index.
				int tweenIdx = i;
				if (m_comboShowHideTweens[tweenIdx] != null)
				{
					LeanTween.cancel(m_comboShowHideTweens[tweenIdx].id);
					m_comboShowHideTweens[tweenIdx] = null;
				}

				m_comboFragments[i].SetActive(true);

				LTDescr showingTween = LeanTween.alphaCanvas(m_comboFragments[i].GetComponent<CanvasGroup>(), 1.0f, 0.2f).setOnComplete(delegate ()
				{
					m_comboShowHideTweens[tweenIdx] = null;
				});

				m_comboShowHideTweens[i] = showingTween;
			}
		}
		else if (m_visualizedCombo > activeCombo)
		{
			int delayShow = 0;
			// Hides from the highest fragment down, each delayed 0.05 s more than the previous
			// one, so the counter empties from the top.
			for (int i = m_visualizedCombo - 1; i >= activeCombo; i--)
			{
				int tweenIdx = i;
				if (m_comboShowHideTweens[tweenIdx] != null)
				{
					LeanTween.cancel(m_comboShowHideTweens[tweenIdx].id);
					m_comboShowHideTweens[tweenIdx] = null;
				}
				GameObject comboFragment = m_comboFragments[i];
				LTDescr showingTween = LeanTween.alphaCanvas(comboFragment.GetComponent<CanvasGroup>(), 0.0f, 0.2f).
					setDelay((float)delayShow * 0.05f).
					setOnComplete(delegate ()
				{
					m_comboShowHideTweens[tweenIdx] = null;
					// The fragment is deactivated only after its fade ends, which keeps it visible
					// while fading.
					comboFragment.SetActive(false);
				});
				delayShow++;
				m_comboShowHideTweens[i] = showingTween;
			}
		}
		// Saved last, so the next call diffs against what is now on screen.
		m_visualizedCombo = activeCombo;
	}

	/// <summary>
	/// Builds a needWidth-wide texture. The rightmost columns are copied one-to-one from the right
	/// sprite, and every other column repeats the left sprite's first column. For example, width
	/// 600 with a 40-wide right piece copies the left column into x 0..559 and right columns 0..39
	/// into x 560..599. GetPixel needs both source textures to be readable.
	/// </summary>
	Sprite BuildProgressBarImage(Sprite leftSprite, Sprite rightSprite, int needWidth)
	{
		Rect rct = leftSprite.rect;
		Rect resRect = new Rect(0, 0, (float)needWidth, rct.height);
		Rect rctR = rightSprite.rect;
		Texture2D newTex = new Texture2D((int)resRect.width, (int)resRect.height, TextureFormat.ARGB32, false);
		newTex.wrapMode = TextureWrapMode.Clamp;
		for (int x = 0; x < needWidth; x++)
		{
			// Rows are counted from the right sprite's height, and both pieces are read from the
			// bottom of their sprite rects.
			for (int y = 0; y < rctR.height; y++)
			{
				Color color;
				if (x < needWidth - rctR.width)
				{
					color = leftSprite.texture.GetPixel((int)rct.x, (int)rct.y + y);
				}
				else
				{
					int rx = (int)(x - (needWidth - rctR.width));
					color = rightSprite.texture.GetPixel((int)rctR.x + rx, (int)rctR.y + y);
				}
				newTex.SetPixel(x, y, color);
			}
		}
		newTex.Apply();
		Vector2 pivot = new Vector2(0.5f, 0.5f);
		return Sprite.Create(newTex, new Rect(0, 0, needWidth, rctR.height), pivot, 100.0f, 0, SpriteMeshType.FullRect);
	}

	private void InitStarObjects(GameObject startObj, float widthProcents)
	{
		// Stars line up with the bar fraction they represent, shifted 60 left to match the bar's
		// offset.
		float posX = m_progressBarWidth * widthProcents - 60;
		startObj.transform.localPosition = new Vector3(posX, 10.0f, 0.0f);
	}

	/// <summary>
	/// Piecewise-linear map from score to bar fraction through the star thresholds. With thresholds
	/// 240, 480, 720 and fractions 1/3, 2/3, 1, a score of 120 gives 1/6 and 360 gives 1/3 + 120 *
	/// (1/3) / 240 = 0.5. Needs Init to have filled the thresholds, since the last one is read
	/// unconditionally.
	/// </summary>
	private float GetProgressBarWidthByScores(int scores)
	{
		float width = 0;
		for (int i = 0; i < m_starScores.Count; i++)
		{
			if (scores <= m_starScores[i])
			{
				if (i == 0)
				{
					width = m_starWidthProcents[i] * scores / m_starScores[i];
				}
				else
				{
					width = m_starWidthProcents[i - 1] + (scores - m_starScores[i - 1]) * (m_starWidthProcents[i] - m_starWidthProcents[i - 1]) / (m_starScores[i] - m_starScores[i - 1]);
				}
				break;
			}
		}
		if (scores > m_starScores[m_starScores.Count - 1])
		{
			// The last fraction is always 1.0, so scores above the top threshold resolve to 1.0
			// here.
			width = m_starWidthProcents[m_starScores.Count - 1] + (scores - m_starScores[m_starScores.Count - 1]) * (1.0f - m_starWidthProcents[m_starScores.Count - 1]) / (1.5f * m_starScores[m_starScores.Count - 1] - m_starScores[m_starScores.Count - 1]);
		}
		if (width > 1.0f) { width = 1.0f; }
		return width;
	}

	/// <summary>
	/// Prepares the panel for a freshly built board. It resets the combo display, recomputes
	/// thresholds, clears star flags and the in-flight count, and rebuilds the crown cards and
	/// markers. Score 0 maps to fraction 0 under any thresholds, so resetting the display before
	/// recomputing is harmless.
	/// </summary>
	public void WasRecreateBoard(int cardsCount)
	{
		VizualizeCombo(0, 0);

		CalcStarScores(cardsCount, m_gameBoard.m_dragonLevel);

		for (int i = 0; i < m_starICollected.Count; i++)
		{
			m_starICollected[i] = false;
		}

		m_flyedToDeckFromStartCardsCount = 0;
		if (m_gameBoard.m_dragonLevel == false)
		{
			for (int i = 0; i < m_starsObjects.Count; i++)
			{
				m_starsObjects[i].GetComponent<Animator>().SetTrigger("star_stay");
			}
		}

		for (int i = 0; i < m_addCardFlyObjects.Count; i++)
		{
			Destroy(m_addCardFlyObjects[i]);
		}
		m_addCardFlyObjects.Clear();
		for (int i = 0; i < m_addCardObjects.Count; i++)
		{
			Destroy(m_addCardObjects[i]);
		}
		m_addCardObjects.Clear();

		int starObjectsCount = m_starsObjects.Count;
		// When this level result is not positive, no crown cards are made; both lists stay empty
		// and StarCollected reports no additional card.
		if (Globals.gGameApp.User.GetLevelResult(1, 2) <= 0) { starObjectsCount = 0; }
		for (int i = 0; i < starObjectsCount; i++)
		{
			GameObject newOtherCard = CreateCrownFlyCardObj("crown_card_" + (i + 1), m_starsObjects[i], (i + 1));
			m_addCardFlyObjects.Add(newOtherCard);
			// Fly cards start hidden; StartFlyAdditionalCardFromStarIfNeed activates one when its
			// star is reached.
			newOtherCard.SetActive(false);

			GameObject starCaredMarker = CreateCrownMarkerCardObj("crown_card_" + (i + 1), m_starsObjects[i], (i + 1));
			m_addCardObjects.Add(starCaredMarker);
		}

		// убираем последнюю мега звездочку.
		if (m_gameBoard.m_dragonLevel)
		{
			m_starsObjects[m_starsObjects.Count - 1].SetActive(false);
            for (int i = 0; i < m_starsObjects.Count - 1; i++)
            {
                Transform emptyTransform = m_starsObjects[i].transform.Find("empty");
                if (emptyTransform != null) { emptyTransform.gameObject.SetActive(false); }
                Transform fullTransform = m_starsObjects[i].transform.Find("full");
                if (fullTransform != null) { fullTransform.gameObject.SetActive(false); }
            }
		}
	}

	/// <summary>
	/// Every 5 seconds after the cards finish unfolding, and only once the bar is at least 5% full,
	/// spawns two waves. A red one runs from the left edge to the fill point in pbw seconds, and a
	/// blue one runs from the right edge toward it in 1 - pbw seconds. For example, width 600 and
	/// pbw 0.4 sends red from -80 to 160 and blue from 520 to 185. Both clones are destroyed after
	/// 3 seconds.
	/// </summary>
	void UpdateParticlesWave()
	{
		if (m_gameBoard.m_cardsUnfoldfinished == false)
		{
			// The timer is held at zero while cards are still unfolding, so the first wave comes a
			// full interval after unfolding ends.
			m_timeFromLastSpawnParticles = 0.0f;
			return;
		}

		m_timeFromLastSpawnParticles += Time.deltaTime;
		float timeBetweenSpawnWaves = 5.0f;
		if (m_timeFromLastSpawnParticles < timeBetweenSpawnWaves) { return; }
		float pbw = GetProgressBarWidthByScores(m_gameBoard.m_scores);
		if (pbw < 0.05f) { return; }
		m_dragonProgressParticels.SetActive(true);
		m_timeFromLastSpawnParticles = 0.0f;

		GameObject redParticels = Instantiate(m_particles_red_wave);
		redParticels.SetActive(true);
		redParticels.transform.SetParent(m_particles_red_wave.transform.parent);
		redParticels.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		redParticels.transform.localPosition = new Vector3(-80.0f, 10.0f, 0.0f);
		float pos = m_progressBarWidth * pbw;
		
		/// анимация передвижения частиц.
		LeanTween.moveLocal(redParticels, new Vector3(-80.0f + pos, 10.0f, 0.0f), 1.0f * pbw).setOnComplete(delegate() 
		{
            CommonFunctions.StopAllParticleSystems(redParticels, 1.0f);
			redParticels.transform.Find("wave").gameObject.SetActive(false); 
		});

		LeanTween.delayedCall(3.0f, delegate() { Destroy(redParticels); });

		GameObject blueParticels = Instantiate(m_particles_blue_wave);
		blueParticels.SetActive(true);
		// Both waves share the red template's parent so they move in the same local space.
		blueParticels.transform.SetParent(m_particles_red_wave.transform.parent);
		blueParticels.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		blueParticels.transform.localPosition = new Vector3(-80 + m_progressBarWidth, 10.0f, 0.0f);

		pos = m_progressBarWidth * (1.0f - pbw) - 25;
		LeanTween.moveLocal(blueParticels, new Vector3(-80 + m_progressBarWidth - pos, 10.0f, 0.0f), 1.0f * (1.0f - pbw)).setOnComplete(delegate ()
		{
			CommonFunctions.StopAllParticleSystems(blueParticels, 1.0f);
			blueParticels.transform.Find("wave").gameObject.SetActive(false);
		});

		LeanTween.delayedCall(3.0f, delegate () { Destroy(blueParticels); });
	}

    virtual public void Update()
    {
        // Init sets the board; until then nothing runs.
        if (m_gameBoard == null) { return; }

		if (m_gameBoard.m_dragonLevel) { UpdateParticlesWave(); }
	}

	private GameObject CreateCrownFlyCardObj(string objName, GameObject parentStar, int crownId)
	{
		GameObject crownCardObj = new GameObject("crown_card_" + crownId);
		

		Image crownCardObjImage = crownCardObj.AddComponent<Image>();
		// Stars whose extra card is a joker show a wild joker face; others show a closed card
		// back.
		if (m_gameBoard.IsNeedJockerForStarCard(crownId) == false)
		{
			crownCardObjImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
		}
		else
		{
			crownCardObjImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("joker_wild");
		}
		crownCardObjImage.SetNativeSize();
		// Drawn small and tilted; StartFlyAdditionalCardToDeck rotates and scales it during the
		// flight.
		crownCardObj.transform.localScale = new Vector3(0.35f, 0.35f, 1.0f);
		crownCardObj.transform.eulerAngles = new Vector3(0, 0, -35);

		crownCardObj.transform.SetParent(parentStar.transform);
		if (m_gameBoard.m_dragonLevel)
		{
			crownCardObj.transform.localPosition = new Vector3(15.0f, -45.0f, 0);
		}
		else
		{
			crownCardObj.transform.localPosition = new Vector3(15.0f, -15f);
		}

		return crownCardObj;
	}

	/// <summary>
	/// Markers are created at zero scale, so this is what makes them appear. Each pops to 1.2 over
	/// 0.35 s, staggered 0.25 s per marker, then settles back to 1.
	/// </summary>
	public void UnhideCrownMarkers()
	{
		for (int i = 0; i < m_addCardObjects.Count; i++)
		{
			GameObject cardMarkerObj = m_addCardObjects[i];
			LeanTween.scale(cardMarkerObj,
				new Vector3(1.2f, 1.2f, 1.0f),
				0.35f).setDelay((float)i * 0.25f)
					.setOnComplete(delegate () 
			{ 
				LeanTween.scale(cardMarkerObj,
					new Vector3(1.0f, 1.0f, 1.0f),
					0.15f); 
			});
		}
	}

	private GameObject CreateCrownMarkerCardObj(string objName, GameObject parentStar, int crownId)
	{
		GameObject crownCardObj = new GameObject("crown_card_marker" + crownId);
		Image crownCardObjImage = crownCardObj.AddComponent<Image>();

		if (m_gameBoard.IsNeedJockerForStarCard(crownId) == false)
		{
			crownCardObjImage.sprite = m_gameBoard.m_gameboardAtlasedImages["star_card"];
		}
		else
		{
			crownCardObjImage.sprite = m_gameBoard.m_gameboardAtlasedImages["star_jocker_card"];
		}

		crownCardObjImage.SetNativeSize();
		crownCardObj.transform.SetParent(parentStar.transform);
		crownCardObj.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
		if (m_gameBoard.m_dragonLevel)
		{
			crownCardObj.transform.localPosition = new Vector3(14.0f, -49.0f, 0);
		}
		else
		{
			crownCardObj.transform.localPosition = new Vector3(14.0f, -9.0f, 0);
		}

		// Every marker after the first starts greyed; reaching the previous star brightens it in
		// StartFlyAdditionalCardFromStarIfNeed.
		if (crownId > 1)
		{
			crownCardObjImage.color = new Color(0.6f, 0.6f, 0.6f);
		}

		return crownCardObj;
	}

	/// <summary>
	/// Main per-update entry. It converts the score to a bar fraction, updates the bar or the
	/// dragon panel and the combo fragments, and fires StarCollected for every star newly passed.
	/// Several stars can fire in one call if the score jumps. Returns the fraction.
	/// </summary>
	public float VizualizeCombo(int activeCombo, int scores)
	{
		float pbw = GetProgressBarWidthByScores(scores);
		if (m_gameBoard.m_dragonLevel == false)
		{
			m_progressBar.SetProgress(pbw, true, 1.0f);
			m_progressBarComboMode.SetProgress(pbw, true, 1.0f);
		}
		else
		{
			// The running slide is cancelled so rapid score changes always head for the newest
			// position.
			if (m_dragonProgressMoveTween != null)
			{
				LeanTween.cancel(m_dragonProgressMoveTween.id);
				m_dragonProgressMoveTween = null;
			}
			// Puts the panel's x at -15 - w/2 + w * pbw, so the panel moves across exactly one bar
			// width from empty to full.
			m_dragonProgressMoveTween = LeanTween.moveLocalX(m_dragonProgressBarObj, -15 - m_progressBarWidth / 2 + m_progressBarWidth * pbw, 0.4f).setOnComplete(delegate ()
			{
				m_dragonProgressMoveTween = null;
			});
		}

		VisualizeActiveComboFragments(activeCombo, pbw);
		int collectedStarsCount = GetCollectedStarsCount(scores);
		for (int i = 0; i < m_starsObjects.Count; i++)
		{
			if (collectedStarsCount >= i + 1 && m_starICollected[i] == false)
			{
				m_starICollected[i] = true;

				SoundsManager.Instance.PlaySound("star_achieved");

				StarCollected(i + 1);
			}
		}

		return pbw;
	}

	/// <summary>
	/// Shrinks every marker to nothing after 0.5 s plus 0.25 s per index, then deactivates it. The
	/// null check covers markers destroyed by a board rebuild before the delayed callback runs.
	/// </summary>
	public void HideAdditionalCardMarkersOnEndLevel()
	{
		for (int i = 0; i < m_addCardObjects.Count; i++)
		{
			GameObject cardMarkerObj = m_addCardObjects[i];
			LeanTween.scale(cardMarkerObj,
				new Vector3(0.0f, 0.0f, 1.0f),
				0.6f).setDelay(0.5f + i * 0.25f).setOnComplete(delegate ()
			{
				if (cardMarkerObj != null) { cardMarkerObj.SetActive(false); }
			});
		}
	}

	/// <summary>
	/// Nothing happens once gameplay has finished. Chest levels need at least one key_card locker,
	/// and on dragon levels the last star gives no card. The board is told a card is coming before
	/// the star index is checked against the crown cards.
	/// </summary>
	public void StartFlyAdditionalCardFromStarIfNeed(int starId)
	{
		if (m_gameBoard.m_gameplayFinsihed == false)
		{
			if (m_gameBoard.m_levelChestId != -1)
			{
				List<CardsLocker> locks = m_gameBoard.GetAllCardLockersByName("key_card");
				if (locks.Count == 0)
				{
					return;
				}
			}

			if (m_gameBoard.m_dragonLevel && starId == m_addCardFlyObjects.Count)
			{
				return;
			}

			m_gameBoard.AdditionalCardStartFlyToDeck();

			if (starId <= m_addCardFlyObjects.Count)
			{
				m_flyedToDeckFromStartCardsCount += 1;

				// starId is 1-based, so star 1 uses index 0.
				GameObject cardFlyObj = m_addCardFlyObjects[starId - 1];
				cardFlyObj.SetActive(true);
				Vector3 oldScale = cardFlyObj.transform.localScale;
				// Pops in from zero to the card's own scale, and starts the flight only when the
				// pop finishes.
				cardFlyObj.transform.localScale = new Vector3(0.0f, 0.0f, 1.0f);
				LeanTween.scale(cardFlyObj,
					oldScale,
					0.25f).setDelay(0.15f)
						.setOnComplete(delegate ()
							{
								StartFlyAdditionalCardToDeck(cardFlyObj, starId);
							});

				GameObject cardMarkerObj = m_addCardObjects[starId - 1];
				LeanTween.scale(cardMarkerObj,
					new Vector3(0.0f, 0.0f, 1.0f),
					0.25f).setOnComplete(delegate ()
					{
						cardMarkerObj.SetActive(false);
					});

				// Brightens the next star's marker from its grey level to full white over 0.5 s;
				// the last star has no next marker.
				if (starId < m_addCardObjects.Count)
				{
					Image newStarImage = m_addCardObjects[starId - 1 + 1].GetComponent<Image>();
					float oldColorValue = newStarImage.color.r;
					LeanTween.value(oldColorValue, 1.0f, 0.5f).setOnUpdate(delegate (float valueNow)
					{
						if (newStarImage != null) { newStarImage.color = new Color(valueNow, valueNow, valueNow, 1.0f); }
					});
				}
			}
		}
	}

	/// <summary>
	/// Plays the star animation on normal levels and reports the star to the board. Unless the
	/// board wants its add-card tutorial, it schedules the card flight 0.1 s later. When the
	/// tutorial is needed, nothing here starts the flight.
	/// </summary>
	private void StarCollected(int starId)
	{
		bool card_tutor_need = m_gameBoard.IsNeedAddCardTutor(starId);
		if (m_gameBoard.m_dragonLevel == false)
		{
			m_starsObjects[starId - 1].GetComponent<Animator>().SetTrigger("star_showing");
		}

		bool bNeedWasAddAdditionalCard = true;
		if (m_addCardFlyObjects.Count == 0)
		{
			bNeedWasAddAdditionalCard = false;
		}

		m_gameBoard.StarCollected(starId, bNeedWasAddAdditionalCard);

		if (card_tutor_need == false)
		{
			LeanTween.delayedCall(0.1f, delegate ()
			{
				StartFlyAdditionalCardFromStarIfNeed(starId);
			});
		}
	}

	/// <summary>
	/// Flies a crown card into the deck. Duration is distance / (1300 * layer scale), at least 0.8
	/// s, then divided by the gameplay speed. For example, 1950 units at scale 1 gives 1.5 s, or
	/// 0.75 s at speed 2. Movement, spin and scale run as separate tweens sharing that duration.
	/// </summary>
	private void StartFlyAdditionalCardToDeck(GameObject obj, int starId)
	{
		if (m_gameBoard.m_deck == null) { return; }
		Vector3 deckStartPos = m_gameBoard.m_deck.m_deckCardsStartPosGlobal;
		Vector3 objCurrentPos = obj.transform.position;
		// The target takes the card's depth, so the flight moves only in x and y.
		deckStartPos.z = objCurrentPos.z; 
		obj.transform.position = objCurrentPos;
		float dist = (deckStartPos - objCurrentPos).magnitude;
		float moveTime = dist / (1300.0f * m_gameBoard.m_cardsLayerScale);
		if (moveTime < 0.8f) { moveTime = 0.8f; }
		moveTime = moveTime / Globals.gGamePlaySpeedMult;
		
		obj.transform.SetParent(m_gameBoard.m_overCardsAndHudLayer.transform);

		Vector3 fromPos = obj.gameObject.transform.position;
		// Points horizontally toward the screen centre, with y forced to 1, so the first leg arcs
		// up and inward. A card at x 300 heads toward (100, 200) at scale 1.
		Vector3 addDir = new Vector3(-fromPos.x, 0.0f, fromPos.z).normalized;
		addDir.y = 1.0f;

		Vector3 toPos = fromPos + addDir * 200 * m_gameBoard.m_cardsLayerScale;
		// Keeps the lift point from crossing the centre line, stopping it at x 0 instead.
		if ((fromPos.x <= 0.0f && toPos.x > 0.0f) ||
			(fromPos.x >= 0.0f && toPos.x < 0.0f))
		{
			toPos.x = 0.0f;
		}

		// These four points form one cubic Bezier segment for LeanTween, with both control points
		// at toPos.
		Vector3[] path = new Vector3[] 
		{
			fromPos,
			toPos,
			toPos,
			deckStartPos
		};


		LeanTween.move(obj, path, moveTime).setEase(LeanTweenType.easeInSine).setOnComplete(delegate ()
			{
				CrownCardEndFlyToDeck(obj, starId);
			});

		float angleAddDir = -1.0f;
		if (fromPos.x > 0.0f)
		{
			angleAddDir = 1.0f;
		}

		Vector3 startAngles = obj.transform.eulerAngles;
		// Converts angles above 180 into negative ones (325 becomes -35), so the Lerp toward 0
		// takes the short way.
		if (startAngles.z > 180.0f)
		{
			startAngles.z = -(360.0f - startAngles.z);
		}
		// Each half of the spin takes 0.85 of half the flight. The first half turns 180 degrees
		// toward the card's side of the screen while removing the original tilt; the second half
		// turns another 180, leaving the card upright.
		LeanTween.value(obj, 0, 1f, 0.85f * moveTime / 2.0f).setEase(LeanTweenType.linear).
			setOnUpdate(delegate (float value) 
		{
			obj.transform.eulerAngles = new Vector3(startAngles.x, startAngles.y,
				angleAddDir * 180.0f * value + Mathf.Lerp(startAngles.z, 0.0f, value)); 
		}).setOnComplete(delegate ()
			{
				LTDescr desc = LeanTween.value(obj.gameObject, 0, 1f, 0.85f * moveTime / 2.0f).setEase(LeanTweenType.linear).
					setOnUpdate(delegate (float value)
					{
						obj.transform.eulerAngles = new Vector3(startAngles.x, startAngles.y, 180.0f * angleAddDir + angleAddDir * 180.0f * value);
					});
				// Applies the second half's first value at once, so the angle does not lag a frame
				// between the two tweens.
				desc.updateNow();
			});

		LeanTween.scale(obj, new Vector3(m_gameBoard.m_cardsLayerScale * 1.2f, m_gameBoard.m_cardsLayerScale * 1.2f, 1.2f), 1.0f * moveTime / 2.0f).setEase(LeanTweenType.linear).setOnComplete(delegate ()
			{
				// The board or deck may be gone by the time the grow finishes, so reparenting
				// happens only if all of them still exist.
				if (obj != null && m_gameBoard != null && m_gameBoard.m_deck != null && m_gameBoard.m_deck.gameObject != null)
				{
					obj.transform.SetParent(m_gameBoard.m_deck.gameObject.transform);

					// Takes the end-combo object's sibling index, so the card renders just beneath
					// it inside the deck.
					int siblingIndex = m_gameBoard.m_deck.m_endComboObj.transform.GetSiblingIndex();
					obj.transform.SetSiblingIndex(siblingIndex);

					LeanTween.scale(obj,
						new Vector3(1, 1, 1),
						0.85f * moveTime / 2.0f).setEase(LeanTweenType.linear);
				}
			});
	}

	/// <summary>
	/// Hides the empty and full images of every star.
	/// </summary>
	public void HideStarsInChestLevel()
	{
		for (int i = 0; i < m_starsObjects.Count; i++)
		{
            Transform emptyTransform = m_starsObjects[i].transform.Find("empty");
            if (emptyTransform != null) { emptyTransform.gameObject.SetActive(false); }
            Transform fullTransform = m_starsObjects[i].transform.Find("full");
            if (fullTransform != null) { fullTransform.gameObject.SetActive(false); }
        }
	}

	private void CrownCardEndFlyToDeck(GameObject crownCardObj, int starId)
	{
		// Balances the increment made when the flight started.
		m_flyedToDeckFromStartCardsCount -= 1;
		crownCardObj.SetActive(false);
		crownCardObj.transform.SetParent(null);

		// The card is handed to the deck only if the board still accepts cards from stars;
		// otherwise the flight just ends.
		if (m_gameBoard.IsCanAddAdditionalCardFromStar() &&
			m_gameBoard.m_deck != null)
		{
			m_gameBoard.m_deck.NeedAddCardFlyedFromStar(starId);
		}
	}

	/// <summary>
	/// Scans thresholds from the top and returns how many are reached. With 240, 480, 720, a score
	/// of 500 returns 2 and 239 returns 0.
	/// </summary>
	public int GetCollectedStarsCount(int scores)
	{
		for (int i = m_starScores.Count - 1; i >= 0; i--)
		{
			if (scores >= m_starScores[i])
			{
				return i + 1;
			}
		}
		return 0;
	}
}
