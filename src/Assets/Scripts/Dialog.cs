/*
 * Base component for popup dialogs: it slides or animates a dialog in and out with LeanTween and
 * handles its button clicks with a short delay. Show marks the dialog as showing and resets its
 * alpha and scale, then MakeShowMovement runs one of two paths: with no show trigger set, it
 * tweens in from the left to a height chosen by the marker; otherwise it fades in and fires an
 * animator trigger. Close blocks input, runs MakeCloseMovement and asks the game app to remove the
 * dialog 0.2 s after the movement ends. Clicks pass through ButtonPress, which filters them and
 * stores the pressed object; Update counts down and hands that object to the overridable
 * HandleButtonPress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; //for access to ui componetns
using UnityEngine.EventSystems; // for interaction with mouse click event on buttons, to detect which button was clicked!
using UnityEngine.Events; //for events support

public class Dialog : MonoBehaviour
{
	/// <summary>
	/// Set by subclasses in Awake; CreateNewYearImagesIfNeed uses it to pick dialogs and offsets,
	/// and Close passes it on through Type.
	/// </summary>
	protected DialogTypes m_dialogType;
			 
	public DialogTypes Type
	{
		get { return m_dialogType; }
	}

	/// <summary>
	/// When true, Close asks the game app to run the show movement of all dialogs, passing this
	/// dialog's type.
	/// </summary>
	public bool m_needShowOtherDialogOnClose = false;

	/// <summary>
	/// Seconds left before the stored press is handled; while above zero, ButtonPress ignores new
	/// clicks, and UpdateDelayedButtonPress lowers it each frame.
	/// </summary>
	protected float m_timeToHandleDelayedButtonPress = 0.0f;
	protected GameObject m_delayedButtonPressObject = null;

	/// <summary>
	/// Extra X added to the off-screen target of the slide-out, divided by gNeedDlgLayerScale just
	/// like the base width.
	/// </summary>
	protected int m_addShiftXToAddHideDialogPos = 0;

	/// <summary>
	/// Only when this is zero does Close refresh the dialog dark color right away, and then only if
	/// the board flag asks for it.
	/// </summary>
	public float m_updateDialogsFadeDarkColorDelayOnRemove = 0.0f;
	/// <summary>
	/// Set by Close (and early by ExitDialog.Close); once true, ButtonPress rejects every click.
	/// </summary>
	public bool m_onClose = false;
	public bool IsOnClose
	{
		get { return m_onClose; }
	}

	protected bool m_modal = true;

	public bool IsModal
	{
		get { return m_modal; }
		set { m_modal = value; }
	}

	public bool m_dontShowPossibleMovesInGame = true;
	/// <summary>
	/// Marker from the last MakeShowMovement call; it selects the vertical target position.
	/// </summary>
	public string m_dialogShowMovementSpecialMarker = String.Empty;
	/// <summary>
	/// Empty means MakeCloseMovement slides the dialog out; otherwise it fires this animator
	/// trigger after the delay.
	/// </summary>
	protected string m_closeAnimTriggerName = String.Empty;
	/// <summary>
	/// Empty means MakeShowMovement tweens the dialog in; otherwise it centers it, fades it in and
	/// fires this trigger.
	/// </summary>
	protected string m_showAnimTriggerName = String.Empty;
	/// <summary>
	/// True from Show until time + delay has passed; ButtonPress ignores clicks meanwhile.
	/// </summary>
	public bool m_inShowProccess = false;

	protected bool m_needDarkAlpha = true;
	public bool IsNeedDarkColor
	{
		get { return m_needDarkAlpha; }
		set { m_needDarkAlpha = value; }
	}

	protected float m_maxDarkColor = 0.7f;
	public float MaxDarkColor
	{
		get { return m_maxDarkColor; }
		set { m_maxDarkColor = value; }
	}


	/// <summary>
	/// When true, ButtonPress drops clicks on an object whose lossy CanvasGroup alpha is below 0.5.
	/// </summary>
	public bool m_ignoreClicksOnAlphaHidedButtons = true;
	public bool m_needShowDialogSound = true;

	/// <summary>
	/// Tween path: places the dialog one scaled game width to the left of center at the target
	/// height, then moves it to x = 0 with an easeOutBack overshoot after the delay. The show sound
	/// is queued at the delay on both paths.
	/// </summary>
	public void MakeShowMovement(float time, float delay, string specialMarker = "")
	{
		m_dialogShowMovementSpecialMarker = specialMarker;
		
		if (m_showAnimTriggerName == String.Empty)
		{
			Vector3 needShiftPos = new Vector3(0, 0, 0);
			// Top-anchored markers use y = gGameHeight / (2 * scale) - 480, which puts the dialog
			// 480 units below the top edge; with gGameHeight 1920 and scale 1 that is 960 - 480 =
			// 480. Bottom-anchored markers mirror this to -480. Unknown or empty markers keep y =
			// 0 (centered).
			int shiftY = 480; // dialogs standart shift, for showing under top panel
			if (specialMarker == "tutorial_dialog_level_1")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_add_star_tutor")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - 1.1f * shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_dragon_tutor_1" ||
				specialMarker == "tutorial_dialog_dragon_tutor_2")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - 1.1f * shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_barrel_tutor_1" ||
				specialMarker == "tutorial_dialog_barrel_tutor_2")
			{
				// -1.2 * 480 / 2 = -288, slightly below center.
				needShiftPos = new Vector3(0, -1.2f * shiftY / 2, 0);
			}
			else if (specialMarker == "tutorial_dialog_coral_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_geyser_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_peacock_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_holder_card_tutor")
			{
				// Integer division gives -240.
				needShiftPos = new Vector3(0, -shiftY / 2, 0);
			}
			else if (specialMarker == "tutorial_dialog_task_tutor")
			{
				// The task tutor drops by 240 only while an offer is active; otherwise it stays
				// centered.
				if (Globals.gActiveOffer != null)
				{
					needShiftPos = new Vector3(0, -shiftY / 2, 0);
				}
			}
			else if (specialMarker == "tutorial_dialog_snow_card_remover_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_lava_card_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_flower_bee_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_flashlight_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_broom_leaf_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_snow_card_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_swamp_slug_tutor")
			{
				// 0.7 * 480 = 336, so this dialog sits 336 units above the bottom edge instead of
				// 480.
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + 0.7f * shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_liana_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + 0.7f * shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_runa_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_portal_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_lizzard_big_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_lizzard_small_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_wineskin_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_crystal_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_crab_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_stone_card_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_waterfall_card_tutor")
			{
				needShiftPos = new Vector3(0, -Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) + shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_spice_card_tutor")
			{
				needShiftPos = new Vector3(0, +Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_swamp_card_tutor")
			{
				needShiftPos = new Vector3(0, +Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_joker_tutor")
			{
				needShiftPos = new Vector3(0, +Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_bomb_tutor")
			{
				needShiftPos = new Vector3(0, +Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_key_card_tutor" ||
				specialMarker == "tutorial_dialog_key_card_tutor_2")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_rocket_tutor")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}
			else if (specialMarker == "tutorial_dialog_replace_cards_booster" ||
				specialMarker == "tutorial_dialog_remove_cards_booster" ||
				specialMarker == "tutorial_dialog_mix_cards_booster" ||
				specialMarker == "tutorial_dialog_show_cards_booster")
			{
				needShiftPos = new Vector3(0, Globals.gGameHeight / (2 * Globals.gNeedDlgLayerScale) - shiftY, 0);
			}

			// Starts at the same height as the target, so the tween moves only horizontally.
			transform.localPosition = new Vector3(-Globals.gGameWidth / Globals.gNeedDlgLayerScale, needShiftPos.y, 0);
			
			// setOnStart fires when the delay ends, so WasStartedShowMovement runs as the motion
			// begins; the animator path never calls it.
			LeanTween.moveLocal(gameObject, needShiftPos, time).setDelay(delay).setEase(LeanTweenType.easeOutBack).setOnStart(()=>
			                                                                                                      {
				WasStartedShowMovement(time);
			});
		}
		else
		{
			transform.localPosition = new Vector3(0, 0, 0);

			// The animator path expects a CanvasGroup; without one it asserts and skips the fade,
			// though the trigger still fires.
			CanvasGroup dialogCanvasGroup = GetComponent<CanvasGroup>();
			if (dialogCanvasGroup != null)
			{
				dialogCanvasGroup.alpha = 0;
				LeanTween.alphaCanvas(dialogCanvasGroup, 1.0f, 0.1f);
			}
			else
			{
				CommonFunctions.myassert(false, String.Empty);
			}
			
			Animator animator = GetComponent<Animator>();
			if (animator != null)
			{
				animator.SetTrigger(m_showAnimTriggerName);
			}
		}

		if (m_needShowDialogSound)
		{
			LeanTween.delayedCall(delay, ()=>
			{
				SoundsManager.Instance.PlaySound("show_dialog");
			});
		}

		// Stores the movement duration, not the delay.
		Globals.gLastDialogShowTime = time;
	}

	/// <summary>
	/// Hook for subclasses; it receives the tween duration when the slide-in starts.
	/// </summary>
	public virtual void WasStartedShowMovement(float moveTime)
	{

	}

	public virtual void WasStartedShowMovementAfterCloseOtherDialog()
	{
		
	}	

	public virtual void PreInit()
    {
		
    }

	/// <summary>
	/// Adds a holiday sprite as a child of the button, choosing New Year over Easter over
	/// Halloween. The sprite comes from the prefab "&lt;prefix&gt;_dialog_images" under the key
	/// "start_button_&lt;prefix&gt;", and the object is named start_button_new_year for every
	/// holiday. If the key is missing it asserts and adds nothing.
	/// </summary>
	protected void CreateNewYearImageOnButton(GameObject buttonObj)
	{
		if (!Globals.gNewYearEffects && !Globals.gEasterEffects && !Globals.gHalloweenEffects)
		{
			return;
		}

		string holidayPrefix = string.Empty;
		if (Globals.gNewYearEffects)
		{
			holidayPrefix = "new_year";
		}
		else if (Globals.gEasterEffects)
		{
			holidayPrefix = "easter";
		}
		else if (Globals.gHalloweenEffects)
		{
			holidayPrefix = "halloween";
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		
		Dictionary<string, Sprite> needHolidayImages = Globals.gGameApp.GetAtlasedImagesFromPrefab(holidayPrefix + "_dialog_images");
        if (needHolidayImages.ContainsKey("start_button_" + holidayPrefix)) //found new year images
		{
			GameObject newObj = new GameObject("start_button_new_year");
			Image newYearImage = newObj.AddComponent<Image>();
			newYearImage.sprite = needHolidayImages["start_button_" + holidayPrefix];
			newYearImage.SetNativeSize();

			newObj.transform.SetParent(buttonObj.transform);

			if (Globals.gNewYearEffects)
			{
				newObj.transform.localPosition = new Vector3(14, -97, 0);
				// UI children draw in sibling order, so index 1 places the image above the
				// button's first child and below the later ones.
				newObj.transform.SetSiblingIndex(1);
			}
			else if (Globals.gEasterEffects)
			{
				newObj.transform.localPosition = new Vector3(18, 26, 0);
			}
			else if (Globals.gHalloweenEffects)
			{
				newObj.transform.localPosition = new Vector3(-3, 115, 0);

				// Halloween also hides the button's "leaf" child, if it has one.
				Transform leaf = buttonObj.transform.Find("leaf");
				if (leaf != null)
				{
					leaf.gameObject.SetActive(false);
				}
			}

			// SetParent keeps the world transform by default, so the local scale is reset to 1 to
			// show the sprite at native size within the button.
			newObj.transform.localScale = new Vector3(1, 1, 1);
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}

	/// <summary>
	/// Adds top, left and right holiday decorations under the "back" child, but only for New Year
	/// or Easter and only on simple, exit or win dialogs. Each piece is skipped quietly if its
	/// sprite key is missing.
	/// </summary>
	protected void CreateNewYearImagesIfNeed()
	{
		if (!Globals.gNewYearEffects && !Globals.gEasterEffects)
		{
			return;
		}

		if (m_dialogType != DialogTypes.SIMPLE_DIALOG &&
		    m_dialogType != DialogTypes.EXIT_DIALOG &&
		    m_dialogType != DialogTypes.WIN_DIALOG)
		{
			return;
		}

		Vector3 specialOffset = new Vector3(0, 0, 0);
		if (m_dialogType == DialogTypes.EXIT_DIALOG)
		{
			// The exit dialog moves everything down by 123; for example, the top image ends up at
			// (2, 415 - 123) = (2, 292).
			specialOffset.y = -123;
			specialOffset.x = 0;
		}
		else if (m_dialogType == DialogTypes.WIN_DIALOG)
		{
			specialOffset.y = 0;
			specialOffset.x = 0;
		}
		
		Transform borderTransform = transform.Find("back");
		if (borderTransform == null)
		{
			// A dialog without a "back" child asserts and gets no decorations.
			CommonFunctions.myassert(false, String.Empty);
			return;
		}

		string holidayPrefix = string.Empty;
		if (Globals.gNewYearEffects)
		{
			holidayPrefix = "new_year";
		}
		else if (Globals.gEasterEffects)
		{
			holidayPrefix = "easter";
		}

		Dictionary<string, Sprite> needHolidayImages = Globals.gGameApp.GetAtlasedImagesFromPrefab(holidayPrefix + "_dialog_images");
		if (needHolidayImages.ContainsKey("top_" + holidayPrefix)) //found new year images
		{
			GameObject newObj = new GameObject("top_new_year");
			Image newYearImage = newObj.AddComponent<Image>();
			newYearImage.sprite = needHolidayImages["top_" + holidayPrefix];
			newYearImage.SetNativeSize();
			newObj.transform.SetParent(borderTransform.transform);

			newObj.transform.localScale = new Vector3(1, 1, 1);
			newObj.transform.localPosition = new Vector3(2 + specialOffset.x, 415 + specialOffset.y, 0);
		}
		
		if (needHolidayImages.ContainsKey("left_" + holidayPrefix)) //found new year images
		{
			GameObject newObj = new GameObject("left_new_year_up");
			Image newYearImage = newObj.AddComponent<Image>();
			newYearImage.sprite = needHolidayImages["left_" + holidayPrefix];
			newYearImage.SetNativeSize();
			newObj.transform.SetParent(borderTransform.transform);
			
			newObj.transform.localScale = new Vector3(1, 1, 1);
			// The left and right pieces use different positions for each holiday, while the top
			// piece uses the same one for both.
			if (Globals.gNewYearEffects)
			{
				newObj.transform.localPosition = new Vector3(-315 + specialOffset.x, 97 + specialOffset.y, 0);
			}
			else if (Globals.gEasterEffects)
			{
				newObj.transform.localPosition = new Vector3(-298 + specialOffset.x, 251 + specialOffset.y, 0);
			}
		}

		if (needHolidayImages.ContainsKey("right_" + holidayPrefix)) //found new year images
		{
			GameObject newObj = new GameObject("right_new_year_up");
			Image newYearImage = newObj.AddComponent<Image>();
			newYearImage.sprite = needHolidayImages["right_" + holidayPrefix];
			newYearImage.SetNativeSize();
			newObj.transform.SetParent(borderTransform.transform);
			
			newObj.transform.localScale = new Vector3(1, 1, 1);
			if (Globals.gNewYearEffects)
			{
				newObj.transform.localPosition = new Vector3(312 + specialOffset.x, 97 + specialOffset.y, 0);
			}
			else if (Globals.gEasterEffects)
			{
				newObj.transform.localPosition = new Vector3(291 + specialOffset.x, 247 + specialOffset.y, 0);
			}
		}
	}

	/// <summary>
	/// True during the show delay; it is cleared 0.1 s before the delay ends, for example at 0.4 s
	/// for a 0.5 s delay.
	/// </summary>
	public bool m_inShowDialogDelay = false;

	/// <summary>
	/// Expects a CanvasGroup on the dialog. Once time + delay has passed, it clears
	/// m_inShowProccess and has the game app recompute the dark fade.
	/// </summary>
	public virtual void Show(float time = 1.0f, float delay = 0.0f, string specialMarker = "")
	{
		m_inShowProccess = true;
		if (delay > 0)
		{
			m_inShowDialogDelay = true;
			LeanTween.delayedCall(delay - 0.1f, () =>
			{
				m_inShowDialogDelay = false;
			});
		}

		CanvasGroup dialogCanvasGroup = gameObject.GetComponent<CanvasGroup>();
		dialogCanvasGroup.alpha = 1;

		LeanTween.delayedCall(time + delay, ()=>
		{
			m_inShowProccess = false;
			Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
		});

		// Resets the scale before the movement starts, so a dialog that was scaled earlier still
		// appears at full size.
		transform.localScale = new Vector3(1, 1, 1);
        MakeShowMovement(time, delay, specialMarker);
    }
    
	/// <summary>
	/// Non-null while a bubble show tween is running; each clears itself on completion, and
	/// HideBubble reads them.
	/// </summary>
	private LTDescr m_showBubbleAlphaTweenDesck = null;
	private LTDescr m_showBubbleScaleTweenDesck = null;

    /// <summary>
    /// Does nothing if there is no bubble_root child. Otherwise it grows the bubble from scale 0
    /// and fades it from alpha 0 after the delay; the bubble must have a CanvasGroup.
    /// </summary>
    public void ShowBubble(float delay = 0.0f)
    {
		if(transform == null)
		{
			return;
		}

		Transform rootBubbleTransform = transform.Find("bubble_root");
		if(rootBubbleTransform != null)
		{
			GameObject bubbleObj = rootBubbleTransform.gameObject;
	
			bubbleObj.transform.localScale = new Vector3(0, 0, 0);
			m_showBubbleScaleTweenDesck = LeanTween.scale(bubbleObj, new Vector3(1, 1, 1), Globals.gFairyPhraseBoobleShowScaleTime).setDelay(delay)
				.setOnComplete(()=>{m_showBubbleScaleTweenDesck=null;})
				.setEase(LeanTweenType.easeInOutExpo);
			
			CanvasGroup bubbleCanvasGroup = bubbleObj.GetComponent<CanvasGroup>();
			bubbleCanvasGroup.alpha = 0;
			m_showBubbleAlphaTweenDesck = LeanTween.alphaCanvas(bubbleCanvasGroup, 1.0f, Globals.gFairyPhraseBoobleShowAlphaTime).setDelay(delay)
				.setOnComplete(()=>{m_showBubbleAlphaTweenDesck=null;});
		}
    }
    
    /// <summary>
    /// After the delay it shrinks and fades the bubble. If noNeedHideBubbleIfNotFullyShown is set
    /// and a show tween is still running, it leaves the bubble alone. Unlike ShowBubble, it expects
    /// bubble_root to exist.
    /// </summary>
    public void HideBubble(float delay = 0.0f, bool noNeedHideBubbleIfNotFullyShown = false)
    {
		LeanTween.delayedCall(delay, ()=>
		{
            bool needHide = true;
			if(noNeedHideBubbleIfNotFullyShown)
			{
				if(m_showBubbleAlphaTweenDesck != null || m_showBubbleScaleTweenDesck != null)
				{
					needHide = false;
				}
			}
			
            if(needHide)
            {
				GameObject bubbleObj = transform.Find("bubble_root").gameObject;

				LeanTween.scale(bubbleObj, new Vector3(0, 0, 0), Globals.gFairyPhraseBoobleHideScaleTime).setEase(LeanTweenType.easeInOutExpo);
				
				CanvasGroup bubbleCanvasGroup = bubbleObj.GetComponent<CanvasGroup>();
				LeanTween.alphaCanvas(bubbleCanvasGroup, 0, Globals.gFairyPhraseBoobleHideAlphaTime);
			}
		});
    }

	/// <summary>
	/// Hook that returns extra seconds added to the slide-out delay; the base returns 0.
	/// </summary>
	public virtual float WasStartedHideMovement(float moveTime, float delay)
	{
		return 0;
	}

	/// <summary>
	/// Slide path: moves the dialog to x = (gGameWidth + shift) / scale at its current height,
	/// using easeInBack. The sound plays after the delay on both paths.
	/// </summary>
	public void MakeCloseMovement(float time, float delay = 0.0f)
	{
		if (m_closeAnimTriggerName != String.Empty)
		{
			LeanTween.delayedCall(delay, ()=>
			{
				Animator animator = GetComponent<Animator>();
				animator.SetTrigger(m_closeAnimTriggerName);
			});
		}
		else
		{
			float needAdditionalDelayTime = WasStartedHideMovement(time, delay);

			float prevYPos = gameObject.transform.localPosition.y;
			LeanTween.moveLocal(gameObject, 
				new Vector3(Globals.gGameWidth / Globals.gNeedDlgLayerScale + m_addShiftXToAddHideDialogPos / Globals.gNeedDlgLayerScale, prevYPos, 0),
				time).setDelay(delay + needAdditionalDelayTime).setEase(LeanTweenType.easeInBack);

			Globals.gLastDialogHideTime = time;
		}

		LeanTween.delayedCall(delay, ()=>
		{
			SoundsManager.Instance.PlaySound("show_dialog");
		});
	}

	/// <summary>
	/// Order matters: input is blocked at once so a leaving dialog takes no clicks, removal is
	/// queued, and then the movement starts.
	/// </summary>
	public virtual void Close(float time = 1.0f, float delay = 0.0f)
    {
		if (m_needShowOtherDialogOnClose)
		{
			Globals.gGameApp.MakeAllDialogsShowMovement(Type);
		}

		m_onClose = true;

		CanvasGroup dialogCanvasGroup = gameObject.GetComponent<CanvasGroup>();
		dialogCanvasGroup.blocksRaycasts = false;
		dialogCanvasGroup.interactable = false;

		// For example, time 1 and delay 0 remove the dialog at 1.2 s, after a slide-out that ends
		// at 1.0 s (unless a subclass hook adds extra delay).
		LeanTween.delayedCall(time + delay + 0.2f, ()=> 
		{
			Globals.gGameApp.RemoveDialog(this, true);			
		});

		MakeCloseMovement(time, delay);

		if (m_updateDialogsFadeDarkColorDelayOnRemove == 0)
		{
			if (Globals.gGameApp.m_board && Globals.gGameApp.m_board.m_needHideDialogDarkImageOnCloseAllDialogs)
			{
				Globals.gGameApp.UpdateDialogsFadeNeedDarkColor();
			}
		}
	}

	/// <summary>
	/// Drives the delayed button press every frame.
	/// </summary>
	public virtual void Update()
    {
		UpdateDelayedButtonPress();
    }

	/// <summary>
	/// Subclasses register this as the onClick listener. It treats
	/// EventSystem.current.currentSelectedGameObject as the pressed button. It plays the press
	/// animation at once, and the real handling waits gHandleDelayedButtonPressTime.
	/// </summary>
	virtual protected void ButtonPress()
    {
		if (m_inShowProccess)
		{
			return;
		}

		if (m_onClose == true)
        {
			return;
		}
		
		if (m_timeToHandleDelayedButtonPress > 0.0f)
        {
			return;
		}
		
		if (m_ignoreClicksOnAlphaHidedButtons)
		{
			float currentAlpha = CommonFunctions.GetObjectLossyAlphaFromCanvasGroup(EventSystem.current.currentSelectedGameObject);
			if (currentAlpha < 0.5f)
			{
				return;
			}
		}
		
		m_timeToHandleDelayedButtonPress = Globals.gHandleDelayedButtonPressTime;
		m_delayedButtonPressObject = EventSystem.current.currentSelectedGameObject;
		CommonFunctions.PlayButtonPressAnim(m_delayedButtonPressObject);
	}

	/// <summary>
	/// Override point; it receives the object that was stored when the button was pressed.
	/// </summary>
	virtual public void HandleButtonPress(GameObject gameObj)
    {

	}

	/// <summary>
	/// For example, a 0.2 s press delay at 0.016 s per frame fires after about 13 frames.
	/// </summary>
	private void UpdateDelayedButtonPress()
    {
		if (m_timeToHandleDelayedButtonPress <= 0.0f )
        {
			return;
		}
		
		m_timeToHandleDelayedButtonPress = m_timeToHandleDelayedButtonPress - Time.deltaTime;
		if (m_timeToHandleDelayedButtonPress > 0)
        {
			return;
		}
		
		GameObject pressedObj = m_delayedButtonPressObject;
		// Cleared before the handler runs, so a press stored during HandleButtonPress is kept.
		m_delayedButtonPressObject = null;
		HandleButtonPress(pressedObj);
	}
}
