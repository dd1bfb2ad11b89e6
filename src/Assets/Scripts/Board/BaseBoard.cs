/*
 * Shared base for the game's boards: subclasses override the empty virtual hooks, and
 * BaseInitAction does the common scene setup. That setup registers the board as
 * Globals.gGameApp.m_board and places the cards camera on the game board. It may switch the global
 * fade to the tips sprite and prepares the dialog layer and its dark image. Each Update polls the
 * gyroscope into Globals.gGyroVector. Other methods build the tips screen under a given fade
 * object, fly reward coins to the HUD with LeanTween and credit them, and toggle raycast blocking
 * on a list of layers.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class BaseBoard : MonoBehaviour 
{
	/* Properties */
    protected BoardType m_type;

    protected float m_timeToHandleDelayedButtonPress;
    protected GameObject m_delayedButtonPressObject;

    /// <summary>
    /// Each entry is expected to carry a CanvasGroup; BlockRaycastLayers and UnblockRaycastLayers
    /// toggle its blocksRaycasts and assert on entries without one.
    /// </summary>
    protected List<GameObject> m_layersToBlockRaycast = new List<GameObject>();
    public bool m_needHideDialogDarkImageOnCloseAllDialogs = true;
    /// <summary>
    /// Counted down by one per FixedUpdate until it reaches zero.
    /// </summary>
    protected int m_needSkipFixedUpdatesCnt;

    /// <summary>
    /// Set when UpdateGyro sees a new gyro vector; nothing in this class clears it.
    /// </summary>
    protected bool m_gyroCahnged = false;
    /// <summary>
    /// Cached by CreateTipsText for the tap prompt, whether it was created there or found under the
    /// fade object.
    /// </summary>
    Text m_tapTextComponent;
    /// <summary>
    /// Parent for coins flown by StartFlyCoinToHud; it is deactivated once a coin's fade finishes.
    /// </summary>
    public GameObject m_overDlgFadeImage;
    public bool m_locationPresentationProccess = false;
    public bool m_inited;


    /* Methods */

    public void FixedUpdate()
    {
        if (m_needSkipFixedUpdatesCnt > 0)
        {
            m_needSkipFixedUpdatesCnt--;
        }
    }

    public void CreateBlackBars()
    {
        GameObject barsLayer = GameObject.Find("BlackBarsLayer");
        if (barsLayer == null)
        {
            return;
        }

        barsLayer.SetActive(false);
        // The bars go one dialog-scaled screen height below centre: with height 1920 and scale 2,
        // y is -960.
        barsLayer.transform.localPosition = new Vector3(0, -Globals.gGameHeight / Globals.gNeedDlgLayerScale, 0);
        barsLayer.SetActive(true);
    }

    public virtual void StopLoopedSounds()
    {
    }

	public BoardType GetBoardType()
	{
		return m_type;
	}

    private void UpdateGyro()
    {
        // Rotating the fixed point (0,0,50) by the device attitude gives a vector that follows the
        // device orientation; the global is written only when that vector changes.
        Vector3 gyroVector = Input.gyro.attitude * new Vector3(0.0f, 0.0f, 50.0f);
        if (Globals.gGyroVector != gyroVector)
        {
            Globals.gGyroVector = gyroVector;
            m_gyroCahnged = true;
        }
    }

    public virtual void UpdateHeartsCountText()
    {
    }

    public virtual void PlayActiveLevelIconPatricles()
    {
    }

    public virtual void StopActiveLevelIconPatricles(bool hideParticles = false)
    {
    }

    public void CreateTipsText(GameObject fadeObj)
    {
        // Nothing is created when tips are disabled globally.
        if (!Globals.gTipsScreenCanBeEnabled)
        {
            return;
        }
        // Each child is looked up by name and built only when missing, so repeated calls on the
        // same fade object reuse the same text and image objects.
        Transform tipsText = fadeObj.transform.Find("tips_text");
        Text tipsTextComponent = null;
        if (!tipsText)
        {
            GameObject tipsTextGO = new GameObject("tips_text");
            tipsText = tipsTextGO.transform;
            tipsTextComponent = tipsTextGO.AddComponent<Text>();
            tipsTextComponent.fontSize = 50;
            tipsTextComponent.transform.SetParent(fadeObj.transform);
            tipsTextComponent.transform.localPosition = new Vector3(0, -400, 0);
            tipsTextComponent.font = Globals.gDialogsFont;
            tipsTextComponent.color = new Color(96.0f / 255.0f, 52.0f / 255.0f, 12.0f / 255.0f);
            tipsTextComponent.alignment = TextAnchor.MiddleCenter;
            tipsTextComponent.resizeTextForBestFit = true;
            tipsTextComponent.resizeTextMaxSize = 50;
            // Width leaves 230 units of margin across the low-res-scaled game width; best-fit text
            // shrinks from size 50 to fit the 310 height.
            tipsTextGO.GetComponent<RectTransform>().sizeDelta = new Vector2((Globals.gGameWidth / Globals.gLowResolutionScale) - 230, 310);
            tipsTextGO.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            tipsTextComponent = tipsText.gameObject.GetComponent<Text>();
        }
        // The colour is reapplied with full alpha on each call, so a reused text becomes visible
        // again after the game-board branch zeroed its alpha.
        tipsTextComponent.color = new Color(96.0f / 255.0f, 52.0f / 255.0f, 12.0f / 255.0f);

        Transform tipsTapText = fadeObj.transform.Find("tap_text");
        if (!tipsTapText)
        {
            GameObject tipsTextGO = new GameObject("tap_text");
            m_tapTextComponent = tipsTextGO.AddComponent<Text>();
            m_tapTextComponent.fontSize = 40;
            m_tapTextComponent.transform.SetParent(fadeObj.transform);
            m_tapTextComponent.transform.localPosition = new Vector3(0, -690, 0);
            m_tapTextComponent.font = Globals.gDialogsFont;
            m_tapTextComponent.color = new Color(96.0f / 255.0f, 52.0f / 255.0f, 12.0f / 255.0f, 0.0f);
            m_tapTextComponent.alignment = TextAnchor.MiddleCenter;
            m_tapTextComponent.resizeTextForBestFit = true;
            m_tapTextComponent.resizeTextMaxSize = 40;
            m_tapTextComponent.GetComponent<RectTransform>().sizeDelta = new Vector2((Globals.gGameWidth / Globals.gLowResolutionScale) - 230, 75);
            m_tapTextComponent.text = Globals.gGameApp.GetGameText(15);
            m_tapTextComponent.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        else
        {
            m_tapTextComponent = tipsTapText.gameObject.GetComponent<Text>();
        }
        // The tap prompt is reset to alpha 0 on each call, so it starts hidden.
        m_tapTextComponent.color = new Color(96.0f / 255.0f, 52.0f / 255.0f, 12.0f / 255.0f, 0.0f);

        Transform tipsImage = fadeObj.transform.Find("tips_image");
        if (tipsImage == null)
        {
            GameObject tipsImageGO = new GameObject("tips_image");
            tipsImageGO.transform.SetParent(fadeObj.transform);
            tipsImageGO.transform.localPosition = new Vector3(0, -410, 0);
            tipsImageGO.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            var image = tipsImageGO.AddComponent<Image>();
            tipsImage = tipsImageGO.transform;
        }

        Transform tipsImage2 = fadeObj.transform.Find("tips_image2");
        if (tipsImage2 == null)
        {
            GameObject tipsImageGO = new GameObject("tips_image2");
            tipsImageGO.transform.SetParent(fadeObj.transform);
            tipsImageGO.transform.localPosition = new Vector3(0, -410, 0);
            tipsImageGO.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            var image = tipsImageGO.AddComponent<Image>();
            tipsImage2 = tipsImageGO.transform;
        }
        // The second image is parked two screen heights below centre. It comes back to -410 only
        // on the game board, the only branch that gives it a sprite.
        tipsImage2.localPosition = new Vector3(0, -Globals.gGameHeight * 2.0f, 0);
        if (GetBoardType() == BoardType.GAME_BOARD)
        {
            // The game board shows the map tip and its title from the atlas prefab and hides the
            // tip text by zeroing its alpha.
            var atlasedImagesDict = Globals.gGameApp.GetAtlasedImagesFromPrefab("tips_map_atlased_images");

            Image tipImage = tipsImage.gameObject.GetComponent<Image>();
            tipImage.sprite = atlasedImagesDict["tips_map"];
            tipsImage.localPosition = new Vector3(-2, 273, 0);
            tipsImage.localEulerAngles = new Vector3(0, 0, 0);
            tipImage.SetNativeSize();

            tipsImage2.localPosition = new Vector3(0, -410, 0);
            tipImage = tipsImage2.gameObject.GetComponent<Image>();
            tipImage.sprite = atlasedImagesDict["tips_map_title"];
            tipImage.SetNativeSize();

            if (tipsText != null)
                tipsText.GetComponent<Text>().color = new Color(96.0f / 255.0f, 52.0f / 255.0f, 12.0f / 255.0f, 0);
        }
        else
        {
            // Text ids 100-109 are always available; 110-112 are added only when crown 2 can be
            // enabled.
            List<int> possibleTips = new List<int>()
			{
				100,
				101, 
				102,
				103, 
				104, 
				105, 
				106, 
				107, 
				108, 
				109,
			};
            if (CommonFunctions.IsCrownCanBeEnabled(2))
            {
                possibleTips.Add(110);
                possibleTips.Add(111);
                possibleTips.Add(112);
            }

            int tipId = -1;
            // Rerolls until the id differs from the last tip shown, so no tip appears twice in a
            // row; the list always has at least ten ids, so the loop ends.
            while (tipId == -1 || tipId == Globals.gPrevTipTextId)
            {
                tipId = possibleTips[UnityEngine.Random.Range(0, possibleTips.Count)];
            }
            Globals.gPrevTipTextId = tipId;
            tipsTextComponent.text = CommonFunctions.AddSpacesForJapanesLangStr(Globals.gGameApp.GetGameText(tipId), 3);
            if (Globals.gGameApp.m_tipsAtlasedImages != null)
            {
                float rotateAngle = 0;
                // Position, rotation and sprite of the tip picture all depend on the tip id; the
                // sprite is looked up in the atlas by the id as a string.
                Vector3 tipsImagePos = CommonFunctions.GetTipsImagePosByTipsId(tipId, out rotateAngle);
                tipsImage.localPosition = tipsImagePos;
                tipsImage.localEulerAngles = new Vector3(0, 0, rotateAngle);

                Image image = tipsImage.gameObject.GetComponent<Image>();
                image.sprite = Globals.gGameApp.m_tipsAtlasedImages[tipId.ToString()];
                image.SetNativeSize();
            }
            else
            {
                CommonFunctions.myassert(false, "");
            }
        }
    }

    /// <summary>
    /// A derived board that overrides Update must call this base version, or the gyro vector stops
    /// being refreshed.
    /// </summary>
    public virtual void Update()
    {
        UpdateGyro();
    }

	public virtual void MakeStartAction()
	{
	}

	public virtual void Init()
	{
	}

	public void BaseInitAction()
	{
        m_inited = true;

        if (GetBoardType() == BoardType.GAME_BOARD || GetBoardType() == BoardType.MAP_BOARD)
        {
            SoundsManager.Instance.StopAllLoopedSounds();
        }

		// Registers this board as the current one and empties the shared button-scale cache before
		// the scene setup below.
		Globals.gGameApp.m_board = this;
	    Globals.gButtonInitialScale.Clear();

	    Camera uiCamera = null;
        if (GetBoardType() == BoardType.GAME_BOARD)
        {
            var cameraGO = GameObject.Find("CardsCamera");

            /* math formula - compute distance from camera to object for given params (aspect ratio, vertical filed of view) */
            var dist = Globals.gGameHeight / ((float)Math.Tan(20.0 / 2.0 * Math.PI / 180.0) * 2.0f);

            // For a 20° vertical field of view, fitting height H needs distance H / (2·tan 10°): H
            // = 1920 gives about 1920 / 0.3527 ≈ 5444, so the camera sits at z ≈ -5444.
            cameraGO.transform.position = new Vector3(0, 0, -dist);
        }

		Globals.gGameApp.ApplayCameraSettings(uiCamera);

        if (GetBoardType() == BoardType.GAME_BOARD || GetBoardType() == BoardType.MAP_BOARD)
        {
            // Switches the global fade to the tips sprite at most once, guarded by
            // gGlobalFadeChangedToTips. It needs a result on level 1-1, tips enabled and a
            // previous board other than the loading board.
            if (Globals.gGameApp.m_prevBoardType != BoardType.LOADING_BOARD && Globals.gGameApp.User.GetLevelResult(1,1) > 0 && !Globals.gGlobalFadeChangedToTips && Globals.gTipsScreenCanBeEnabled)
            {
                Globals.gGlobalFadeChangedToTips = true;
                Globals.gGameApp.m_globalFade.sprite = Globals.gGameApp.m_globalFadeTipsSprite;
                Globals.gGameApp.m_globalFade.SetNativeSize();
            }
        }

        if (GetBoardType() != BoardType.LOADING_BOARD)
        {
            Globals.gGameApp.m_dialogsLayer = GameObject.Find("DialogsLayer").gameObject;
            GameObject darkImage = Globals.gGameApp.m_dialogsLayer.transform.Find("DlgFadeImage").gameObject;
            darkImage.transform.SetParent(Globals.gGameApp.m_dialogsLayer.transform);
            darkImage.transform.localPosition = new Vector3(0, 0, 0);
            Globals.gGameApp.m_dialogsLayerDarkImage = darkImage.GetComponent<Image>();
            // The image is sized in unscaled units and the layer is then scaled by
            // gNeedDlgLayerScale, so it covers the screen with a margin: width 1080 at scale 2
            // gives 548, scaled to 1096.
            darkImage.GetComponent<RectTransform>().sizeDelta = new Vector2((Globals.gGameWidth / Globals.gNeedDlgLayerScale) + 8, (Globals.gGameHeight / Globals.gNeedDlgLayerScale) + 8);
            Globals.gGameApp.m_dialogsLayerDarkImage.color = new Color(1.0f, 1.0f, 1.0f, 0);
            Globals.gGameApp.m_dialogsLayerDarkImage.transform.gameObject.SetActive(false);
            Globals.gGameApp.m_dialogsLayer.transform.localScale = new Vector3(Globals.gNeedDlgLayerScale, Globals.gNeedDlgLayerScale, 1.0f);
        }

        CreateBlackBars();

        ApplayLowResScale();
    }

    private void ApplayLowResScale()
	{
    }

    public virtual void EndLoadingOtherScene()
    {
    }

    public virtual Vector3 GetPosToFlyAdCoinIcon()
    {
        // Default target is a quarter of the width right of centre and 0.6 of the height up;
        // boards can override it.
        return new Vector3(Globals.gGameWidth / 4, 1.2f * Globals.gGameHeight / 2.0f, 0.0f);
    }

    public void StartFlyCoinToHud(GameObject coinIcon, int coinsCount, bool adRewardCoins)
    {
        coinIcon.transform.SetParent(m_overDlgFadeImage.transform);

        Vector3 posEnd = coinIcon.transform.localPosition;
        // z is flattened to 0 so the coin moves in the overlay's plane.
        posEnd.z = 0;
        coinIcon.transform.localPosition = posEnd;
        Vector3 posStart = GetPosToFlyAdCoinIcon();
        
        // The curve runs between the coin's current position and the board's target point, with 90
        // and 0.3 passed through as its shape parameters.
        Vector3[] path = CommonFunctions.BuildFlyCurve(posEnd, posStart, 90.0f, 0.3f);
        
        // A 0.7 s eased move, then a 0.4 s fade of the coin's CanvasGroup; coins are credited when
        // the move ends, without waiting for the fade.
        LeanTween.moveLocal(coinIcon, path, 0.7f).setEase(LeanTweenType.easeInOutSine).setOnComplete(() => {
            LeanTween.alphaCanvas(coinIcon.GetComponent<CanvasGroup>(), 0, 0.4f).setOnComplete(() => {
                if (this != null) //check if we not surpassed this scene
                {
                    m_overDlgFadeImage.SetActive(false);
                    Destroy(coinIcon);
                }
            });

            if (adRewardCoins)
            {
                // For ad rewards the ad-coin value changes only when no forced ad was started, and
                // the forced-ad flag is cleared either way.
                if (!Globals.gWasStartedForceAd)
                {
                    Globals.gGameApp.User.ChangeAdCoinsDecValue(1, true);
                }
                Globals.gWasStartedForceAd = false;
                
            }

            Globals.gGameApp.User.AddCoins(coinsCount);
        });
    }

    public void StartLoadingOtherScene()
    {
        StopLoopedSounds();

        if (GetBoardType() == BoardType.MAP_BOARD ||
            GetBoardType() == BoardType.GAME_BOARD)
        {
            // Same one-time switch to the tips fade as in BaseInitAction, but without the
            // previous-board check.
            if ( Globals.gGameApp.User.GetLevelResult(1, 1) > 0 && !Globals.gGlobalFadeChangedToTips && Globals.gTipsScreenCanBeEnabled)
            {
                Globals.gGlobalFadeChangedToTips = true;
                Globals.gGameApp.m_globalFade.sprite = Globals.gGameApp.m_globalFadeTipsSprite;
                Globals.gGameApp.m_globalFade.SetNativeSize();
            }
        }
    }

    public void BlockRaycastLayers()
    {
        for(int i = 0; i < m_layersToBlockRaycast.Count; i++)
        {
            var canvasGroup = m_layersToBlockRaycast[i].GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                canvasGroup.blocksRaycasts = false;
            }
            else
            {
                CommonFunctions.myassert(false, "");
            }
        }
    }

    public void UnblockRaycastLayers()
    {
        for (int i = 0; i < m_layersToBlockRaycast.Count; i++)
        {
            var canvasGroup = m_layersToBlockRaycast[i].GetComponent<CanvasGroup>();
            if (canvasGroup)
            {
                canvasGroup.blocksRaycasts = true;
            }
            else
            {
                CommonFunctions.myassert(false, "");
            }
        }
    }
}
