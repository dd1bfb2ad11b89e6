/*
 * Holds process-wide static state and tuning values shared across the game. This includes the
 * running GameApp, the active offer, task and adventure, fonts and cached assets, screen and scale
 * settings, heart and spin timers, and cost tables. The fields are plain public statics with no
 * locking or change notification, so any write is seen by every later reader. Some values feed the
 * code in this document: gMaxHeartsCount decides when HudTopHearts hides its timer, gMapBacksCount
 * limits star tasks, and gLangPostfix picks the texts resource.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class Globals
{
	/// <summary>
	/// HudTopCoins.Update returns early while this is null, but HudTopHearts and GameTask read it
	/// without a check.
	/// </summary>
	public static GameApp 				gGameApp 							= null;
	public static bool 					gWasSaveProfileException 			= false;
	public static bool 					gWasInfoDialogAboutSaveProfileException = false;
	
	public static NumberStyles 			gTryParseNumberStyle 		 		= NumberStyles.Number;
	/// <summary>
	/// Fixed culture for number parsing, independent of the device locale.
	/// </summary>
	public static CultureInfo 			gTryParseCulture					= CultureInfo.CreateSpecificCulture("en-GB");
	
	/// <summary>
	/// Appended to data/game_texts when GameTextManager loads its resource, selecting the language
	/// file.
	/// </summary>
	public static string 				gLangPostfix 						= string.Empty;
	public static bool 					gWasStartedForceAd 			 		= false;
	
	public static int					gAdventureMinLevelsCount		 	= 6;
	public static int					gAdventureMaxLevelsCount		 	= 12;
	
	public static string				gSocNetUserId						= string.Empty;
	public static string				gSocNetRealPurchaseSKU				= string.Empty;
	public static string 				gSocNetPostfix 						= "vk";
	
	public static bool  				gFirstMapStart						= true;
	
	/// <summary>
	/// These suit strings and the card names below are the exact spellings that
	/// GameTask.CardWasCollected compares against.
	/// </summary>
	public static List<string> 			gAvailableSuits 				 	= new List<string>()
	{
		"clubs",
		"diamonds",
		"hearts",
		"spades"
	};
	
	public static List<string> 			gAvailableCardNames					= new List<string>()
	{
		"2",
		"3",
		"4",
		"5",
		"6",
		"7",
		"8",
		"9",
		"10",
		"jack",
		"queen",
		"king",
		"ace",
	};
	
	public static bool					gNewYearEffects						= true;
	public static bool					gNeedAdditionalTaskInAdventureLevels= true;
	public static bool					gEasterEffects						= false;
	public static bool					gHalloweenEffects					= false;
	
	public static int					gLowLimitCoinfForOfferValue			= 100;
	
	public static bool 					gAmazonBuild 						= false;
	
	public static bool					gRealPurchasesWasInitialized		= false;
	
	public static List<RealPurchase>	gRealPurchases						= new List<RealPurchase>();
	
	public static int					gRouletteSpinCost					= 30;
	
	public static int					gUpdateString						= 501;
	public static bool 					gNeedUpdateAvailableDialog			= false;
	
	public static LevelTesterInfo		gLevelTesterInfo					= new LevelTesterInfo();
	
	public static float					gGamePlaySpeedMult					= 1.0f;
	public static bool					gGlobalFadeChangedToTips			= false;
	
	public static float					gLastDialogShowTime					= 0.5f;
	public static float					gLastDialogHideTime					= 0.5f;
	
	public static float					gSwipeDistForIgnoreMouseInput		= 30;
	
	public static Material				gGrayScaleMaterial					= null;
	
	public static float					gFairyPhraseBoobleHideScaleTime		= 0.8f;
	public static float					gFairyPhraseBoobleHideAlphaTime		= 0.4f;
	public static float					gFairyPhraseBoobleShowScaleTime		= 0.8f;
	public static float					gFairyPhraseBoobleShowAlphaTime		= 0.8f;
	public static float					gDefaultSoundVolume					= 0.8f;
	public static float					gDefaultMusicVolume					= 0.8f;
	
	public static bool					gTipsScreenCanBeEnabled				= true;
	public static bool					gNeedCheatButtons					= false;
	
	public static Font					gSimpleFont							= null;
	public static Font					gDigitsFont							= null;
	public static Font					gDialogsFont						= null;
	public static Font					gNamesFont							= null;
	public static Font					gIslandNamesFont					= null;
	
	public static Dictionary<GameObject, Vector3> gButtonInitialScale	    = new Dictionary<GameObject, Vector3>();
	
	public static List<Sprite>			gCausticSprites						= new List<Sprite>();
	
	public static bool					gNeedRateDialog						= false;
	public static bool					gNeedNotificationRequestDialog		= false;
	public static int					gCrownValueBefore					= -1;
	
	public static bool					gNeedStoreDialogAfterAdReward		= false;
	
	public static int 					gPrevTipTextId						= -1;
	
	public static Dictionary<string, int> gSpendInLevelResources			= new Dictionary<string, int>();
	
	public static OfferInfo				gActiveOffer						= null;
	public static GameTask				gActiveTask							= null;
	public static AdventureInfo			gActiveAdventure					= null;
	
	public static Dictionary<string, Texture2D> gCachedTexuresFromBytes		= new Dictionary<string, Texture2D>();
	public static float					gNotAvailableCardColor				= 0.7f;
	
	/// <summary>
	/// IsTaskTypeAvailable compares the highest available back id against this count.
	/// </summary>
	public static int					gMapBacksCount						= 23;
	public static float					gNeedDlgLayerScale					= 1.0f;
	public static float					gNeedHudScale						= 1.0f;
	public static float					gLowResolutionScale					= 1.0f;
	public static float					gNeedBackScale						= 1.0f;
	public static float					gWebGlBackScale						= 1.24f;
	
	public static int					gChestOpenStarsCount				= 20;
	public static Sprite				gGameProgressBar					= null;
	public static Sprite				gGameProgressBarFull				= null;
	
	public static int					gCardNotInComboScores				= 10;
	public static int					gCardInComboScores					= 30;
	
	public static int					gNeedJockerCardsOnGameBoard			= 0;
	public static int					gNeedRocketCardsOnGameBoard			= 0;
	public static int					gNeedBombCardsOnGameBoard			= 0;
	
	public static float					gDeltaTimeFromLastSave				= 1.0f;
	public static long					gLostFocusTime						= 0L;
	
	/// <summary>
	/// Six escalating undo prices, starting at 0.
	/// </summary>
	public static List<int>				gUndoCoinCost						= new List<int>()
	{
		0,
		10,
		25,
		50,
		75,
		100
	};
	
	public static Dictionary<string, int> gUsedBoostersInGameForStat		= new Dictionary<string, int>();
	public static Dictionary<int, Dictionary<string, Vector3>> 
										  gMapBackObjectsInitialPositions	= new Dictionary<int, Dictionary<string, Vector3>>();
	
	public static Vector3				gGyroVector							= new Vector3(0f, 0f, 1f);
	public static float					gBackParralaxShift					= 0;
	
	/// <summary>
	/// Current game size. The gDefault pair below holds the same starting values of 1080 by 1920.
	/// </summary>
	public static int					gGameWidth							= 1080;
	public static int					gGameHeight							= 1920;
	
	public static int					gDefaultGameWidth					= 1080;
	public static int					gDefaultGameHeight					= 1920;
	
	/// <summary>
	/// Computed once during static initialization from the starting width, giving 1080 / 2 = 540,
	/// and it does not follow later changes to gGameWidth. Static initializers run in textual
	/// order, so gGameWidth must stay declared above this line or it would read 0 here.
	/// </summary>
	public static int 					gCameraSize							= Globals.gGameWidth / 2;
	public static int 					gComboStartCardsCount				= 5;
	public static bool 					gGameBoardCheatsEnabled				= false;
	
	/// <summary>
	/// A heart count at or above this makes HudTopHearts show a fixed text instead of a charge
	/// timer.
	/// </summary>
	public static int 					gMaxHeartsCount 					= 5;
	public static int 					gHeartChargeTime 					= 1800;
	public static int 					gFreeSpinChargeTime					= 86400;
	
	public static float 				gHandleDelayedButtonPressTime		= 0.15f;
	
	public static int					gGameBoardId						= -1;
	public static int					gMapBackdId							= -1;
	
	public static LastLevelInfo			gLastLevelInfo						= new LastLevelInfo();
	
	public static int					gBuyCardsOnEndCount					= 5;
	/// <summary>
	/// Six prices rising by 25, from 50 to 175.
	/// </summary>
	public static List<int> 			gBuyCardsOnEndCost					= new List<int>() 
	{
		50,
		75,
		100,
		125,
		150,
		175
	};
}
