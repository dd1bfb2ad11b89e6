/*
 * Static helpers shared across the game: text formatting (line breaking for the Japanese locale,
 * digit grouping, time strings), lookups keyed by ids and SKU strings (level counts per location,
 * store offer contents, tip positions, next card rank), progress queries built on
 * User.GetLevelResult and user flags, purchase granting, and small Unity utilities for tweens,
 * particles, sprites and hierarchy walks. Most methods read or write fields of Globals, including
 * caches such as map background initial positions, byte-loaded textures and button scales, which
 * later calls reuse instead of recomputing. Progress queries build on each other:
 * GetMaxAvailableBackId feeds GetMaxAvailableLevelOnBack, and both feed the linear level, chest,
 * adventure and booster availability checks.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds only static members and keeps no instance state, so every shared value lives in Globals.
/// </summary>
public class CommonFunctions
{
    /// <summary>
    /// Soft assertion: on a false condition it only writes txt to the Unity log and returns, so
    /// callers must still handle the bad case themselves, which is why most call sites return a
    /// fallback value right after it.
    /// </summary>
    public static void myassert(bool assert, string txt = "")
    {
        if (!assert) {
            Debug.Log(txt);
        }
    }

    /// <summary>
    /// Inserts line breaks ('\n', not spaces) only when Globals.gLangPostfix is "_jp"; otherwise
    /// the string is returned unchanged. The target line length is Length / needSpaces, raised to
    /// minMaxSymbolsCount when that is positive and larger, so needSpaces acts as the wanted number
    /// of lines. Example: a 20-character string with needSpaces 2 gives cutDiv 10, so a break is
    /// tried once a line holds 10 characters.
    /// </summary>
    public static string AddSpacesForJapanesLangStr(string inStr, int needSpaces = 2, int minMaxSymbolsCount = -1)
    {
        if (Globals.gLangPostfix != "_jp")
        {
            return inStr;
        }

        // Precondition: needSpaces must be nonzero, since it is the divisor here.
        int cutDiv = inStr.Length / needSpaces;
        if (minMaxSymbolsCount > 0 && minMaxSymbolsCount > cutDiv)
        {
            cutDiv = minMaxSymbolsCount;
        }

        string returnStr = string.Empty;
        int currSymbolsCount = 0;
        for (int i = 0; i < inStr.Length; i++)
        {
            // A break goes before inStr[i] only when the line is full, something has already been
            // emitted (which also keeps inStr[i - 1] in range), i is not the last character, the
            // pair is not two Latin letters or two digits, inStr[i] may start a line, the last
            // emitted character may end a line, and at least cutDiv / 4 characters remain. With
            // cutDiv 10 that last test needs i < Length - 2, so a tiny tail is not left alone. If
            // any test fails the line grows past cutDiv and the break is retried at the next
            // character.
            if (currSymbolsCount + 1 > cutDiv && returnStr.Length >= 1 && i < inStr.Length - 1 && IsCharactersCanBeSeparated(inStr[i - 1], inStr[i]) && IsSymbolCanBeFirstInJapaneseLang(inStr[i]) && IsSymbolCanBeLastInJapaneseLang(returnStr[returnStr.Length - 1]) && i < inStr.Length - cutDiv / 4)
            {
                // The counter restarts so the new line is measured from the character appended
                // just below.
                returnStr += '\n';
                currSymbolsCount = 0;
            }
            returnStr += inStr[i];
            currSymbolsCount++;
        }
        return returnStr;
    }

    /// <summary>
    /// Returns false only when both characters are ASCII Latin letters or both are ASCII digits, so
    /// words and numbers are never split; every other pair, including a letter next to a digit, may
    /// be separated.
    /// </summary>
    public static bool IsCharactersCanBeSeparated(char symbol1, char symbol2)
    {
        string lettersStr = "QWERTYUIOPASDFGHJKLZXCVBNMqwertyuiopasdfghjklzxcvbnm";
        if (lettersStr.IndexOf(symbol1) >= 0 && lettersStr.IndexOf(symbol2) >= 0)
        {
            return false;
        }

        lettersStr = "0123456789";
        if (lettersStr.IndexOf(symbol1) >= 0 && lettersStr.IndexOf(symbol2) >= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false for any character in the list below; the line breaker then refuses to put that
    /// character at the start of a new line and waits for a later position.
    /// </summary>
    public static bool IsSymbolCanBeFirstInJapaneseLang(char symbol)
    {
        string investigatedSymbols = ")]｝〕〉》」』】〙〗〟’｠»ヽヾーァィゥェォッャュョヮヵヶぁぃぅぇぉっゃゅょゎゕゖㇰㇱㇲㇳㇴㇵㇶㇷㇸㇹㇺㇻㇼㇽㇾㇿ々〻‐゠–〜?!‼⁇⁈⁉・、:;,。.";
        if (investigatedSymbols.IndexOf(symbol) >= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Returns false for any character in the list below, so such a character is never left at the
    /// end of a line and stays attached to the text after it.
    /// </summary>
    public static bool IsSymbolCanBeLastInJapaneseLang(char symbol)
    {
        string investigatedSymbols = "([｛〔〈《「『【〘〖〝‘｟«";
        if (investigatedSymbols.IndexOf(symbol) >= 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Coins for watching a rewarded ad: always 3 when Globals.gWasStartedForceAd is set, otherwise
    /// 3 minus the user's m_adCoinsDecVal converted to int, never less than 1. Example: a decrement
    /// of 2 gives 1; a decrement of 5 gives -2, which is raised to 1.
    /// </summary>
    public static int GetAdRewardCoinsCount()
    {
        if (Globals.gWasStartedForceAd)
        {
            return 3;
        }
        int currDecVal = (int)Globals.gGameApp.User.m_adCoinsDecVal;
        int returnVal = 3 - currDecVal;
        if (returnVal < 1)
        {
            returnVal = 1;
        }
        return returnVal;
    }

    /// <summary>
    /// The adventure is identified by map background id 1000; the same value selects the adventure
    /// branch in GetLevelsInLocationCount.
    /// </summary>
    public static bool IsPlayerInAdventureNow()
    {
        if (Globals.gMapBackdId == 1000)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adventure length is the minimum count plus the user's int flag "adv_add_levels", clamped
    /// into 0..(max - min), so the result stays between the configured minimum and maximum.
    /// Example: min 5, max 9 and a flag of 7 clamp to 4 and return 9.
    /// </summary>
    public static int GetLevelsInAdventureCount()
    {
        int addLevelsValue = Globals.gGameApp.User.GetIntFlag("adv_add_levels", 0);
        addLevelsValue = CommonFunctions.Clamp(addLevelsValue, 0, Globals.gAdventureMaxLevelsCount - Globals.gAdventureMinLevelsCount);
        return Globals.gAdventureMinLevelsCount + addLevelsValue;
    }

    /// <summary>
    /// Levels per location rise in steps: ids up to 11 (including zero or negative) have 20, 12–15
    /// have 25, 16–20 have 30, and 21 and above have 35. The 1000 test must come first because 1000
    /// also passes the &gt;= 21 test, and the thresholds are checked from highest down, so
    /// reordering them would change the counts.
    /// </summary>
    public static int GetLevelsInLocationCount(int locationId)
    {
        if (locationId == 1000)
        {
            return GetLevelsInAdventureCount();
        }
        else if (locationId >= 21)
        {
            return 35;
        }
        else if (locationId >= 16)
        {
            return 30;
        }
        else if (locationId >= 12)
        {
            return 25;
        }
        return 20;
    }

    /// <summary>
    /// Cross-fades a Text to new content over changeTime seconds: one LeanTween value tween drives
    /// alpha from 1 to 0 in the first half and swaps the string when it completes, and a second
    /// tween, delayed by that same half, drives alpha from 0 back to 1. Both tweens are started now
    /// and run independently of each other. Returns at once when the text already matches, so no
    /// fade plays.
    /// </summary>
    public static void SmoothChangeTextComponentText(UnityEngine.UI.Text text, string textStr, float changeTime)
    {
        if (text.text == textStr)
        {
            return;
        }

        // RGB is captured once so only alpha changes during the fade; the fade-in always ends at
        // alpha 1, whatever alpha the text had before.
        Color oldColor = text.color;
        System.Action<float> startUpdate = (valueNow) =>
            {
                text.color = new Color(oldColor.r, oldColor.g, oldColor.b, valueNow);
            };
        System.Action startCompleteCallback = () =>
            {
                text.text = textStr;
            };
        LeanTween.value(1.0f, 0.0f, changeTime / 2.0f).setOnUpdate(startUpdate).setOnComplete(startCompleteCallback);

        System.Action<float> endingUpdate = (valueNow) =>
            {
                text.color = new Color(oldColor.r, oldColor.g, oldColor.b, valueNow);
            };
        LeanTween.value(0.0f, 1.0f, changeTime / 2.0f).setOnUpdate(endingUpdate).setDelay(changeTime / 2.0f);
    }

    /// <summary>
    /// Restarts the animator's current layer-0 state at a random normalized time in 0..1, so
    /// several copies of one object do not animate in step; a null object or one without an
    /// Animator only logs.
    /// </summary>
    public static void SetCurrentAnimRandomProgress(GameObject obj)
    {
        if (obj == null)
        {
            CommonFunctions.myassert(false);
            return;
        }
        Animator animator = obj.GetComponent<Animator>();
        if (animator != null)
        {
            int currAnimId = animator.GetCurrentAnimatorStateInfo(0).shortNameHash;
            float rndProgress = UnityEngine.Random.Range(0.0f, 1.0f);
            animator.Play(currAnimId, 0, rndProgress);
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }

    /// <summary>
    /// Returns how many of itemName an offer SKU grants; coins, hearts, boosters and items are the
    /// recognised item names. For the three largest store offers the hearts value is a duration in
    /// seconds (6, 12 or 24 hours), not a count, and WasRealPurchase tells the two apart by the
    /// value being 50 or more. An unknown SKU or item name logs and returns 0, which
    /// WasRealPurchase treats as nothing to grant.
    /// </summary>
    public static int GetItemsCountInStoreOffer(string offerSKU, string itemName)
    {
        // The three coin offers share the same hearts, boosters and items amounts and differ only
        // in coins, hence the nested coins check.
        if (offerSKU == "com.ixlera.solitaire2018coinsoffer1" || offerSKU == "com.ixlera.solitaire2018coinsoffer2" || offerSKU == "com.ixlera.solitaire2018coinsoffer3")
        {
            if (itemName == "coins")
            {
                if (offerSKU == "com.ixlera.solitaire2018coinsoffer1")
                {
                    return 200;
                }
                else if (offerSKU == "com.ixlera.solitaire2018coinsoffer2")
                {
                    return 250;
                }
                else if (offerSKU == "com.ixlera.solitaire2018coinsoffer3")
                {
                    // Kept as a sum: 300 coins in total.
                    return 200 + 100;
                }
                else
                {
                    CommonFunctions.myassert(false);
                    return 200;
                }
            }
            else if (itemName == "hearts")
            {
                return 5;
            }
            else if (itemName == "boosters")
            {
                return 2;
            }
            else if (itemName == "items")
            {
                return 2;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018starter")
        {
            if (itemName == "coins")
            {
                return 100;
            }
            else if (itemName == "hearts")
            {
                return 5;
            }
            else if (itemName == "boosters")
            {
                return 2;
            }
            else if (itemName == "items")
            {
                return 2;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer1")
        {
            if (itemName == "coins")
            {
                return 150;
            }
            else if (itemName == "hearts")
            {
                return 3;
            }
            else if (itemName == "boosters")
            {
                return 3;
            }
            else if (itemName == "items")
            {
                return 3;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer2")
        {
            if (itemName == "coins")
            {
                return 200;
            }
            else if (itemName == "hearts")
            {
                return 5;
            }
            else if (itemName == "boosters")
            {
                return 4;
            }
            else if (itemName == "items")
            {
                return 4;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer3")
        {
            if (itemName == "coins")
            {
                return 500;
            }
            else if (itemName == "hearts")
            {
                return 10;
            }
            else if (itemName == "boosters")
            {
                return 7;
            }
            else if (itemName == "items")
            {
                return 7;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer4")
        {
            if (itemName == "coins")
            {
                return 2000;
            }
            else if (itemName == "hearts")
            {
                // 6 * 3600 = 21600 seconds; WasRealPurchase divides by 3600 and grants 6 hours of
                // unlimited hearts.
                return 6 * 3600;
            }
            else if (itemName == "boosters")
            {
                return 10;
            }
            else if (itemName == "items")
            {
                return 10;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer5")
        {
            if (itemName == "coins")
            {
                return 5000;
            }
            else if (itemName == "hearts")
            {
                return 12 * 3600;
            }
            else if (itemName == "boosters")
            {
                return 15;
            }
            else if (itemName == "items")
            {
                return 15;
            }
        }
        else if (offerSKU == "com.ixlera.solitaire2018storeoffer6")
        {
            if (itemName == "coins")
            {
                return 15000;
            }
            else if (itemName == "hearts")
            {
                return 24 * 3600;
            }
            else if (itemName == "boosters")
            {
                return 25;
            }
            else if (itemName == "items")
            {
                return 25;
            }
        }
        // Reached for an unknown SKU, and for a known SKU with an unrecognised item name, since
        // every inner chain falls through to here.
        CommonFunctions.myassert(false);
        return 0;
    }

    /// <summary>
    /// Accumulates resources spent in the current level into Globals.gSpendInLevelResources for
    /// statistics, creating the entry on first use. A count of zero is ignored; a negative count
    /// logs but is still added, so it lowers the total.
    /// </summary>
    public static void AddSpendInLevelResourcesForStat(string resName, int resCount)
    {
        if (resCount == 0)
        {
            return;
        }
        if (resCount < 0)
        {
            CommonFunctions.myassert(false);
        }
        if (Globals.gSpendInLevelResources.ContainsKey(resName))
        {
            Globals.gSpendInLevelResources[resName] += resCount;
        }
        else
        {
            Globals.gSpendInLevelResources[resName] = resCount;
        }
    }

    /// <summary>
    /// Returns the cached child positions for activeBackId when present; otherwise computes them
    /// once, stores them in Globals.gMapBackObjectsInitialPositions and returns that same
    /// dictionary. For each child without a ParticleSystem, x is set to half the overflow of its
    /// scaled width over the game width; ApplayLevelButtonsShiftToBackParalax later subtracts
    /// parallax shifts from these stored positions. Example: width 1500, both scales 1 and game
    /// width 1080 give x = 210.
    /// </summary>
    public static Dictionary<string, Vector3> InitMapBackObjectsInitPosition(int activeBackId, GameObject mapBackObj)
    {
        if (Globals.gMapBackObjectsInitialPositions.ContainsKey(activeBackId))
        {
            return Globals.gMapBackObjectsInitialPositions[activeBackId];
        }
        Dictionary<string, Vector3> localInitialMap = new Dictionary<string, Vector3>();

        int backObjsCount = mapBackObj.transform.childCount;
        for (int i = 0; i < backObjsCount; i++)
        {
            Transform backObjTrans = mapBackObj.transform.GetChild(i);
            // Fallback size used when a child has no RectTransform, after the assertion logs.
            Vector3 backObjSize = new Vector3(Globals.gDefaultGameWidth, Globals.gDefaultGameHeight, 0.0f);
            RectTransform backRectTrans = backObjTrans.transform.GetComponent<RectTransform>();
            if (backRectTrans)
            {
                backObjSize = backRectTrans.sizeDelta;
            }
            else
            {
                CommonFunctions.myassert(false);
            }
            Vector3 localPos = backObjTrans.transform.localPosition;
            ParticleSystem ps = backObjTrans.GetComponent<ParticleSystem>();
            if (ps == null)
            {
                localPos.x = ((backObjSize.x * Globals.gLowResolutionScale  * Globals.gNeedBackScale) - Globals.gGameWidth) / 2.0f;
                // The child is moved as well as recorded, so this call repositions the scene, not
                // just the cache; particle-system children keep their authored position.
                backObjTrans.transform.localPosition = localPos;
            }
            // Entries are keyed by child name, so two children with the same name share one entry
            // and the later child overwrites it.
            localInitialMap[backObjTrans.gameObject.name] = localPos;
        }

        Globals.gMapBackObjectsInitialPositions[activeBackId] = localInitialMap;
        return localInitialMap;
    }

    /// <summary>
    /// Builds a sprite from image bytes stored as a TextAsset under Resources at path. haveAlpha
    /// picks ARGB32 rather than RGB24 for the placeholder 2x2 texture, which LoadImage resizes to
    /// the real image. Only when canBeAddedToCache is true is the texture looked up in and stored
    /// to Globals.gCachedTexuresFromBytes; otherwise each call decodes into a new texture. A new
    /// Sprite with a centred pivot is created on every call, even on a cache hit.
    /// </summary>
    public static Sprite LoadSpriteFromBytes(string path, bool haveAlpha = false, bool canBeAddedToCache = false)
    {
        Texture2D texture = null;
        if (canBeAddedToCache == true && Globals.gCachedTexuresFromBytes.ContainsKey(path))
        {
            texture = Globals.gCachedTexuresFromBytes[path];
        }
        else
        {
            // When nothing at path loads as a TextAsset, textAsset is null and reading its bytes
            // below throws.
            TextAsset textAsset = Resources.Load(path) as TextAsset;
            if (haveAlpha == true)
            {
                texture = new Texture2D(2, 2, TextureFormat.ARGB32, false);
            }
            else
            {
                texture = new Texture2D(2, 2, TextureFormat.RGB24, false);
            }
            texture.LoadImage(textAsset.bytes);
            texture.wrapMode = TextureWrapMode.Clamp;

            if (canBeAddedToCache == true)
            {
                Globals.gCachedTexuresFromBytes[path] = texture;
            }
        }

        Rect rect = new Rect(0, 0, texture.width, texture.height);
        Vector2 pivot = new Vector2(0.5f, 0.5f);
        Sprite sprite = Sprite.Create(texture, rect, pivot);

        return sprite;
    }

    /// <summary>
    /// Maps tip ids 100–112 to a local position and, through angle, a rotation in degrees; angle
    /// stays 0 unless the branch sets it. Unknown ids log and return the origin with angle 0.
    /// Offsets such as 50 - 4 are written as sums, 46 in that case.
    /// </summary>
    public static Vector3 GetTipsImagePosByTipsId(int tipsId, out float angle)
    {
        angle = 0.0f;
        if (tipsId == 100)
        {
            angle = -40.0f;
            return new Vector3(-70.0f, 268.0f, 0.0f);
        }
        else if (tipsId == 101)
        {
            return new Vector3(0.0f, 285.0f, 0.0f);
        }
        else if (tipsId == 102)
        {
            angle = 90.0f;
            return new Vector3(0.0f, 285.0f, 0.0f);
        }
        else if (tipsId == 103)
        {
            return new Vector3(0.0f, 285.0f, 0.0f);
        }
        else if (tipsId == 104)
        {
            return new Vector3(0.0f, 262.0f, 0.0f);
        }
        else if (tipsId == 105)
        {
            angle = 30.0f;
            return new Vector3(50.0f - 4.0f, 272.0f, 0.0f);
        }
        else if (tipsId == 106)
        {
            return new Vector3(2.0f, 224.0f, 0.0f);
        }
        else if (tipsId == 107)
        {
            return new Vector3(0.0f - 20.0f, 232.0f, 0.0f);
        }
        else if (tipsId == 108)
        {
            return new Vector3(0.0f - 10.0f, 270.0f, 0.0f);
        }
        else if (tipsId == 109)
        {
            angle = 43.0f;
            return new Vector3(50.0f - 1.0f, 273.0f, 0.0f);
        }
        else if (tipsId == 110)
        {
            return new Vector3(0.0f - 3.0f, 290.0f, 0.0f);
        }
        else if (tipsId == 111)
        {
            return new Vector3(0.0f, 286.0f, 0.0f);
        }
        else if (tipsId == 112)
        {
            return new Vector3(4.0f, 280.0f, 0.0f);
        }
        CommonFunctions.myassert(false);
        return new Vector3(0.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// Shows at most one of three crown images on the fairy's rig, reached by the fixed path
    /// BoneMain/BoneBody/crone_root. All three are hidden first, so a crownValue outside 1..3
    /// leaves none visible. If any node on the path is absent, Find returns null and the
    /// .gameObject access throws.
    /// </summary>
    public static void EnableNeedCrownImageOnLoseExitFairy(GameObject fairy, int crownValue)
    {
        GameObject croneRoot = fairy.transform.Find("BoneMain").Find("BoneBody").Find("crone_root").gameObject;

        GameObject crone1 = croneRoot.transform.Find("crone_1").gameObject;
        GameObject crone2 = croneRoot.transform.Find("crone_2").gameObject;
        GameObject crone3 = croneRoot.transform.Find("crone_3").gameObject;
        crone1.SetActive(false);
        crone2.SetActive(false);
        crone3.SetActive(false);

        if (crownValue == 1)
        {
            crone1.SetActive(true);
        }
        else if (crownValue == 2)
        {
            crone2.SetActive(true);
        }
        else if (crownValue == 3)
        {
            crone3.SetActive(true);
        }
    }

    /// <summary>
    /// Reads m_crownValueOnStartLevel from the current board when it is a GameBoard; on any other
    /// board type, or when the cast fails, it logs and returns 0.
    /// </summary>
    public static int GetCrownValueOnStartLevel()
    {
        int returnValue = 0;
        if (Globals.gGameApp.m_board.GetBoardType() == BoardType.GAME_BOARD)
        {
            GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
            if (gameBoard)
            {
                returnValue = gameBoard.m_crownValueOnStartLevel;
            }
            else
            {
                CommonFunctions.myassert(false);
            }
        }
        else
        {
            CommonFunctions.myassert(false);
        }

        return returnValue;
    }

    /// <summary>
    /// Maps the last purchased SKU to the store offer of the same tier: each storeofferN and its
    /// paired coins pack give storeofferN, storeoffer6 gives itself, and anything else, including
    /// null, falls back to storeoffer1.
    /// </summary>
    public static string GetOfferSkuForAddCoinsFromLastPurchase(string lastPurchaseSku)
    {
        if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer1" || lastPurchaseSku == "com.ixlera.solitaire2018coins200")
        {
            return "com.ixlera.solitaire2018storeoffer1";
        }
        else if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer2" || lastPurchaseSku == "com.ixlera.solitaire2018coins450")
        {
            return "com.ixlera.solitaire2018storeoffer2";
        }
        else if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer3" || lastPurchaseSku == "com.ixlera.solitaire2018coins850")
        {
            return "com.ixlera.solitaire2018storeoffer3";
        }
        else if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer4" || lastPurchaseSku == "com.ixlera.solitaire2018coins2500")
        {
            return "com.ixlera.solitaire2018storeoffer4";
        }
        else if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer5" || lastPurchaseSku == "com.ixlera.solitaire2018coins6000")
        {
            return "com.ixlera.solitaire2018storeoffer5";
        }
        else if (lastPurchaseSku == "com.ixlera.solitaire2018storeoffer6")
        {
            return "com.ixlera.solitaire2018storeoffer6";
        }
        return "com.ixlera.solitaire2018storeoffer1";
    }

    /// <summary>
    /// Creates and activates the global offer only when none is active; a call while one is set
    /// logs and leaves the existing offer in place. WasRealPurchase clears Globals.gActiveOffer
    /// when an offer is bought, which lets a later call here succeed.
    /// </summary>
    public static void EnableOffer(string offerSku)
    {
        if (Globals.gActiveOffer != null)
        {
            CommonFunctions.myassert(false);
            return;
        }
        Globals.gActiveOffer = new OfferInfo();
        Globals.gActiveOffer.m_sku = offerSku;
        Globals.gActiveOffer.Init();
        Globals.gActiveOffer.WasEnabled();
    }

    /// <summary>
    /// Formats seconds as MM:SS, or H:MM:SS once a full hour is reached, with hours unpadded.
    /// Example: 3725 gives hours 1, minutes 62 - 60 = 2 and seconds 3725 - 120 - 3600 = 5, so
    /// "1:02:05"; 65 gives "01:05".
    /// </summary>
    public static string ConvertSecondsToTimeStr(int timeSec)
    {
        int hours = timeSec / 60 / 60;
        int minutes = (timeSec / 60) - hours * 60;
        int seconds = timeSec - minutes * 60 - hours * 60 * 60;
        string minutesStr = minutes.ToString();
        string secondsStr = seconds.ToString();
        if (minutes < 10)
        {
            minutesStr = "0" + minutes.ToString();
        }
        if (seconds < 10)
        {
            secondsStr = "0" + seconds.ToString();
        }
        if (hours == 0)
        {
            return minutesStr + ":" + secondsStr;
        }
        else
        {
            return hours.ToString() + ":" + minutesStr + ":" + secondsStr;
        }
    }

    /// <summary>
    /// Grants the contents of a completed real-money purchase. The SKU is resolved through
    /// Globals.gRealPurchases; coins and unlimited_hearts entries grant m_count directly, while
    /// store_offer and offer entries take their contents from GetItemsCountInStoreOffer and add
    /// additionalCoinsOffer on top of the coins. Open dialogs and the game board are then refreshed
    /// so on-screen counts match. AddRealPurchaseInfo runs at the end even when the SKU is unknown.
    /// </summary>
    public static void WasRealPurchase(string purchaseName, string transactionId, int additionalCoinsOffer)
    {
        bool needClosePurchase = true;
        RealPurchase realPurchase = CommonFunctions.GetRealPurchaseBySKU(purchaseName);
        if (realPurchase != null)
        {
            if (realPurchase.m_name == "coins")
            {
                Globals.gGameApp.User.AddCoins(realPurchase.m_count);
            }
            else if (realPurchase.m_name == "unlimited_hearts")
            {
                // m_count is in days for this entry and is converted to hours.
                Globals.gGameApp.User.AddUnlimitedHeartsHours(realPurchase.m_count * 24);
            }
            else if (realPurchase.m_name == "store_offer" || realPurchase.m_name == "offer")
            {
                int sumAdditionalCoinsOffer = additionalCoinsOffer;
                    if (realPurchase.m_name == "offer")
                {
                    // An "offer" purchase clears the active offer, and so does any purchase with
                    // extra coins passed in, which lets EnableOffer start a new one.
                    Globals.gActiveOffer = null;
                }
                if (additionalCoinsOffer > 0)
                {
                    Globals.gActiveOffer = null;
                }
                int heartsCount = CommonFunctions.GetItemsCountInStoreOffer(purchaseName, "hearts");
                // Values of 50 or more are durations in seconds, not counts, and become whole
                // hours of unlimited hearts: 43200 / 3600 = 12 hours. Smaller positive values are
                // added as single hearts.
                if (heartsCount > 0 && heartsCount < 50)
                {
                    Globals.gGameApp.User.AddHearts(heartsCount);
                }
                else if (heartsCount >= 50)
                {
                    Globals.gGameApp.User.AddUnlimitedHeartsHours(heartsCount / 3600);
                }

                int coinsCount = CommonFunctions.GetItemsCountInStoreOffer(purchaseName, "coins") + sumAdditionalCoinsOffer;
                if (coinsCount > 0)
                {
                    Globals.gGameApp.User.AddCoins(coinsCount);
                }

                // One items value is granted to each of the four card abilities, and one boosters
                // value to each of the three boosters, so an offer listing 2 items adds 2 of every
                // card ability.
                int itemsCount = CommonFunctions.GetItemsCountInStoreOffer(purchaseName, "items");
                if(itemsCount > 0)
                {
                    Globals.gGameApp.User.ChangeAbilitiesCount("show_cards", itemsCount);
                    Globals.gGameApp.User.ChangeAbilitiesCount("replace_cards", itemsCount);
                    Globals.gGameApp.User.ChangeAbilitiesCount("remove_cards", itemsCount);
                    Globals.gGameApp.User.ChangeAbilitiesCount("mix_cards", itemsCount);
                }

                int boostersCount = CommonFunctions.GetItemsCountInStoreOffer(purchaseName, "boosters");
                if (boostersCount > 0)
                {
                    Globals.gGameApp.User.ChangeAbilitiesCount("booster_jokers", boostersCount);
                    Globals.gGameApp.User.ChangeAbilitiesCount("booster_bomb", boostersCount);
                    Globals.gGameApp.User.ChangeAbilitiesCount("booster_rocket", boostersCount);
                }

                Dialog dlg = Globals.gGameApp.GetDialog(DialogTypes.BUY_CARDS_DIALOG);
                if (dlg != null)
                {
                    // The as cast is used without a null check, so the dialog registered under
                    // BUY_CARDS_DIALOG is taken to be a BuyCardsDialog.
                    BuyCardsDialog buyCardsDialog = dlg as BuyCardsDialog;
                    buyCardsDialog.UpdateBoostersCountText();
                }

                if (Globals.gGameApp.m_board != null && Globals.gGameApp.m_board.GetBoardType() == BoardType.GAME_BOARD)
                {
                    GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
                    gameBoard.UpdateAbilitiesCountText();
                }

                Dialog dlgItem = Globals.gGameApp.GetDialog(DialogTypes.BUY_ITEM_DIALOG);
                if (dlgItem != null)
                {
                    // Any open buy-item dialog is removed after an offer purchase.
                    Globals.gGameApp.RemoveDialog(dlgItem, false);
                }
            }
            else
            {
                CommonFunctions.myassert(false);
            }

            // Runs for every recognised SKU: the store dialog, if open, refreshes its coin count
            // and is then closed.
            Dialog dlgStore = Globals.gGameApp.GetDialog(DialogTypes.STORE_DIALOG);
            if (dlgStore != null)
            {
                StoreDialog storeDlg = dlgStore as StoreDialog;
                storeDlg.UpdateCoinsCountText();
                if (needClosePurchase)
                {
                    storeDlg.Close(0.25f, 0.0f);
                }
            }
        }
        else
        {
            CommonFunctions.myassert(false);
        }
        // Recorded even when the SKU was not found, after the assertion has logged.
        Globals.gGameApp.User.AddRealPurchaseInfo(purchaseName);
    }

    /// <summary>
    /// Linear search for the first real purchase with the same name and count; logs and returns
    /// null when none matches.
    /// </summary>
    public static RealPurchase GetRealPurchaseByNameAndCount(string itemName, int itemCount)
    {
        for (int i = 0; i < Globals.gRealPurchases.Count; i++)
        {
            if (Globals.gRealPurchases[i].m_name == itemName && Globals.gRealPurchases[i].m_count == itemCount)
            {
                return Globals.gRealPurchases[i];
            }
        }
        CommonFunctions.myassert(false);
        return null;
    }

    /// <summary>
    /// Linear search by SKU where the first match wins; logs and returns null on no match, which
    /// WasRealPurchase handles by skipping the grant.
    /// </summary>
    public static RealPurchase GetRealPurchaseBySKU(string skuName)
    {
        for (int i = 0; i < Globals.gRealPurchases.Count; i++)
        {
            if (Globals.gRealPurchases[i].m_sku == skuName)
            {
                return Globals.gRealPurchases[i];
            }
        }
        CommonFunctions.myassert(false);
        return null;
    }

    /// <summary>
    /// Builds a four-point path: start, the bent centre point twice, and end. The centre starts at
    /// distance / centerPointDivider along the line from start (the midpoint by default), then is
    /// pushed along the direction rotated curveAngle degrees about Z by distance ×
    /// curveProcentsFromLength. Example: start (0,0), end (100,0), angle 90 and factor 0.2 give
    /// centre (50,20). Equal start and end give zero distance, so every point equals start.
    /// </summary>
    public static Vector3[] BuildFlyCurve(Vector3 startPoint, Vector3 endPoint, float curveAngle, float curveProcentsFromLength, float centerPointDivider = 2.0f)
    {
        Vector3 dirs = endPoint - startPoint;
        float distanceBetweenPoints = dirs.magnitude;
        dirs = dirs.normalized;
        Vector3 centerPoint = startPoint + dirs * distanceBetweenPoints / centerPointDivider;
        dirs = Quaternion.Euler(0, 0, curveAngle) * dirs;

        centerPoint += dirs * distanceBetweenPoints * curveProcentsFromLength;

        Vector3[] path =
        {
            startPoint,
            centerPoint,
            centerPoint,
            endPoint
        };
        return path;
    }

    /// <summary>
    /// Groups characters in threes from the right with spaces: "1234567" becomes "1 234 567". The i
    /// &gt; 0 test stops a leading space when the length is a multiple of three, so "123456" gives
    /// "123 456". Every character counts, so "-123" gives "- 123".
    /// </summary>
    public static string SeparateDigits(string inStr)
    {
        string returnStr = string.Empty;
        int currSymbolsCount = 0;
        for (int i = inStr.Length - 1; i >= 0; i--)
        {
            returnStr = inStr[i] + returnStr;
            currSymbolsCount++;
            if (i > 0 && currSymbolsCount == 3)
            {
                returnStr = " " + returnStr;
                currSymbolsCount = 0;
            }
        }
        return returnStr;
    }

    /// <summary>
    /// Loads the grayscale material once into Globals.gGrayScaleMaterial and assigns that shared
    /// instance to the object's Image; objects without an Image are left unchanged.
    /// </summary>
    public static void SetGameObjectGrayScaleMaterial(GameObject obj)
    {
        if (Globals.gGrayScaleMaterial == null)
        {
            Globals.gGrayScaleMaterial = Resources.Load<Material>("materials/grayscale_material");
        }

        Image img = obj.GetComponent<Image>();
        if (img != null)
        {
            img.material = Globals.gGrayScaleMaterial;
        }
    }

    /// <summary>
    /// The crown becomes available once level 10 + addLevelsCount on location 1 has a positive
    /// result.
    /// </summary>
    public static bool IsCrownCanBeEnabled(int addLevelsCount = 0)
    {
        if (Globals.gGameApp.User.GetLevelResult(1, 10 + addLevelsCount) <= 0)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Does nothing when the scale is exactly 0; otherwise gives every active object tagged
    /// "dlg_particle_obj" in the scene a uniform scale, not only those under one dialog.
    /// </summary>
    public static void ApplayDlgLayerScaleToAttachedDialog()
    {
        if (Globals.gNeedDlgLayerScale == 0.0f)
        {
            return;
        }
        GameObject[] particleSystemsRoots = GameObject.FindGameObjectsWithTag("dlg_particle_obj");
        for (int j = 0; j < particleSystemsRoots.Length; j++)
        {
            particleSystemsRoots[j].transform.localScale = new Vector3(Globals.gNeedDlgLayerScale, Globals.gNeedDlgLayerScale, Globals.gNeedDlgLayerScale);
        }
    }

    /// <summary>
    /// Each of the three boosters has its tutorial on one fixed level of location 1 (jokers on 4,
    /// bomb on 6, rocket on 8), due only while its "was_*_tutor" flag is not "yes" and that level
    /// has no positive result yet. Any other name returns false. CheckAbName is called first for
    /// every name.
    /// </summary>
    public static bool IsNeedBoosterTutorialOnLevelStartDialog(string boosterName, int mapBack, int levelId)
    {
        Globals.gGameApp.User.CheckAbName(boosterName);
        if (boosterName == "booster_jokers")
        {
            if (Globals.gGameApp.User.GetFlag("was_joker_tutor") == "yes")
            {
                return false;
            }
            else if (mapBack == 1 && levelId == 4 && Globals.gGameApp.User.GetLevelResult(mapBack, levelId) <= 0)
            {
                return true;
            }
        }
        else if (boosterName == "booster_bomb")
        {
            if (Globals.gGameApp.User.GetFlag("was_bomb_tutor") == "yes")
            {
                return false;
            }
            else if (mapBack == 1 && levelId == 6 && Globals.gGameApp.User.GetLevelResult(mapBack, levelId) <= 0)
            {
                return true;
            }
        }
        else if (boosterName == "booster_rocket")
        {
            if (Globals.gGameApp.User.GetFlag("was_rocket_tutor") == "yes")
            {
                return false;
            }
            else if (mapBack == 1 && levelId == 8 && Globals.gGameApp.User.GetLevelResult(mapBack, levelId) <= 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A booster is offered when its tutorial is due, when its tutorial flag is "yes", or, for the
    /// three boosters, once its tutorial level on location 1 has a positive result; the four card
    /// abilities depend on their flag alone. mapBack and levelId matter only through the tutorial
    /// check.
    /// </summary>
    public static bool IsBoosterAvailableOnLevelStartDialog(string boosterName, int mapBack, int levelId)
    {
        Globals.gGameApp.User.CheckAbName(boosterName);
        if (IsNeedBoosterTutorialOnLevelStartDialog(boosterName, mapBack, levelId) == true)
        {
            return true;
        }
        else if (boosterName == "booster_jokers")
        {
            if (Globals.gGameApp.User.GetFlag("was_joker_tutor") == "yes")
            {
                return true;
            }
            else if (Globals.gGameApp.User.GetLevelResult(1, 4) > 0)
            {
                return true;
            }
        }
        else if (boosterName == "booster_bomb")
        {
            if (Globals.gGameApp.User.GetFlag("was_bomb_tutor") == "yes")
            {
                return true;
            }
            else if (Globals.gGameApp.User.GetLevelResult(1, 6) > 0)
            {
                return true;
            }
        }
        else if (boosterName == "booster_rocket")
        {
            if (Globals.gGameApp.User.GetFlag("was_rocket_tutor") == "yes")
            {
                return true;
            }
            else if (Globals.gGameApp.User.GetLevelResult(1, 8) > 0)
            {
                return true;
            }
        }
        else if (boosterName == "show_cards")
        {
            if (Globals.gGameApp.User.GetFlag("was_show_cards_tutor") == "yes")
            {
                return true;
            }
        }
        else if (boosterName == "replace_cards")
        {
            if (Globals.gGameApp.User.GetFlag("was_replace_cards_tutor") == "yes")
            {
                return true;
            }
        }
        else if (boosterName == "remove_cards")
        {
            if (Globals.gGameApp.User.GetFlag("was_remove_cards_tutor") == "yes")
            {
                return true;
            }
        }
        else if (boosterName == "mix_cards")
        {
            if (Globals.gGameApp.User.GetFlag("was_mix_cards_tutor") == "yes")
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Turns progress into one level number: the highest reachable level on the current location
    /// plus the level counts of all earlier locations. Example: on location 3 with level 7 reached,
    /// 20 + 20 + 7 = 47.
    /// </summary>
    public static int GetUserLinearLevel()
    {
        int activeBackId = GetMaxAvailableBackId();
        int returnVal = GetMaxAvailableLevelOnBack(activeBackId);

        for (int i = 1; i < activeBackId; i++)
        {
            returnVal += GetLevelsInLocationCount(i);
        }

        return returnVal;
    }

    /// <summary>
    /// Counts uses of each booster in Globals.gUsedBoostersInGameForStat, starting at 1 on first
    /// use; ClearUsedBoostersInGameForStat resets all counts.
    /// </summary>
    public static void AddUsedInGameBoosterForStat(string boosterName)
    {
        if (!Globals.gUsedBoostersInGameForStat.ContainsKey(boosterName))
        {
            Globals.gUsedBoostersInGameForStat.Add(boosterName, 1);
        }
        else
        {
            int currVal = Globals.gUsedBoostersInGameForStat[boosterName];
            Globals.gUsedBoostersInGameForStat[boosterName] = (currVal + 1);
        }
    }

    public static void ClearUsedBoostersInGameForStat()
    {
        Globals.gUsedBoostersInGameForStat.Clear();
    }

    /// <summary>
    /// Scans levels from 1 and returns the one before the first level without a positive result,
    /// that is, the end of an unbroken run of wins, but never less than 1; with every level won it
    /// returns the location's level count. Example: levels 1–4 won and 5 not gives 4; nothing won
    /// gives 1.
    /// </summary>
    public static int GetMaxAvailableLevelOnBack(int backId)
    {
        User user = Globals.gGameApp.User;
        int locationLevelsCount = GetLevelsInLocationCount(backId);
        for (int i = 1; i <= locationLevelsCount; i++)
        {
            if (user.GetLevelResult(backId, i) <= 0)
            {
                if (i == 1)
                {
                    return 1;
                }
                return i - 1;
            }
        }
        return locationLevelsCount;
    }

    /// <summary>
    /// Walks locations from 1 while the last level of location i has a result of at least 0. It
    /// returns i when location i + 1 has no positive first-level result, unless the "level_chest"
    /// flag equals i, in which case it moves on to i + 1. Passing Globals.gMapBacksCount returns
    /// that count, and a negative result on a last level ends the loop and returns the current i.
    /// </summary>
    public static int GetMaxAvailableBackId()
    {
        User user = Globals.gGameApp.User;
        int i = 1;
        while (user.GetLevelResult(i, GetLevelsInLocationCount(i)) >= 0)
        {
            if (user.GetLevelResult((i + 1), 1) <= 0 && user.GetIntFlag("level_chest", 0) != i)
            {
                return i;
            }
            i++;
            if (i > Globals.gMapBacksCount)
            {
                return Globals.gMapBacksCount;
            }
        }
        return i;
    }

    /// <summary>
    /// Returns a new shuffled list and leaves the input untouched: elements are drawn one at a
    /// time, at a random index, from a working copy until it is empty. An empty input gives an
    /// empty list.
    /// </summary>
    public static List<T> ShuffleList<T>(List<T> inputList)
    {
        List<T> origList = new List<T>();
        for (int i = 0; i < inputList.Count; i++)
        {
            origList.Add(inputList[i]);
        }
        List<T> newList = new List<T>();
        int rndIndex = 0;
        while (origList.Count != 0)
        {
            rndIndex = UnityEngine.Random.Range(0, origList.Count);
            newList.Add(origList[rndIndex]);
            origList.RemoveAt(rndIndex);
        }
        return newList;
    }

    /// <summary>
    /// Gives back one heart after a win, unless unlimited-hearts time is still running.
    /// </summary>
    public static void ReturnHeartAfterWinLevel()
    {
        if (Globals.gGameApp.User.m_unlimitedHeartsTimeLeft <= 0)
        {
            Globals.gGameApp.User.AddHearts(1);
        }
    }

    /// <summary>
    /// Builds a prize string of space-separated name/count pairs, always starting with coins: 10 or
    /// 15 for a normal chest, 20 or 25 for an adventure chest. Range(0, 100) &gt; 50 holds for
    /// 51..99, so the smaller amount comes up 49 times in 100. Up to two distinct abilities follow,
    /// checked against the user's current location and level. Example result: "coins 15 mix_cards 2
    /// booster_bomb 1".
    /// </summary>
    public static string GenerateChestPrizeStr(bool adventureChest = false)
    {
        int backIdToCheck = GetMaxAvailableBackId();
        int levelIdToCheck = GetMaxAvailableLevelOnBack(backIdToCheck);

        string returnStr;
        if (!adventureChest)
        {
            if (UnityEngine.Random.Range(0, 100) > 50)
            {
                returnStr = "coins 10";
            }
            else
            {
                returnStr = "coins 15";
            }
        }
        else
        {
            if (UnityEngine.Random.Range(0, 100) > 50)
            {
                returnStr = "coins 20";
            }
            else
            {
                returnStr = "coins 25";
            }
        }
        List<string> possibleAddedAbNames = new List<string>
        {
            "show_cards",
            "replace_cards",
            "remove_cards",
            "mix_cards",
            "booster_jokers",
            "booster_bomb",
            "booster_rocket"
        };

        int abilitiesToAddCount = 2;
        while (abilitiesToAddCount > 0)
        {
            abilitiesToAddCount--;

            int rndAbId = UnityEngine.Random.Range(0, possibleAddedAbNames.Count);
            // Integer Range excludes its upper bound: counts are 1..2, or 2..3 for adventure
            // chests.
            int rndAbCount = UnityEngine.Random.Range(1, 3);
            if (adventureChest)
            {
                rndAbCount = UnityEngine.Random.Range(2, 4);
            }

            // A drawn ability leaves the pool whether or not it is available; an unavailable one
            // restores the counter so another draw takes its place. When the pool empties the loop
            // stops, so fewer than two abilities are added if too few are available.
            if (IsBoosterAvailableOnLevelStartDialog(possibleAddedAbNames[rndAbId], backIdToCheck, levelIdToCheck))
            {
                returnStr += " " + possibleAddedAbNames[rndAbId] + " " + rndAbCount.ToString();
            }
            else
            {
                abilitiesToAddCount++;
            }
            possibleAddedAbNames.RemoveAt(rndAbId);
            if (possibleAddedAbNames.Count == 0)
            {
                abilitiesToAddCount = 0;
            }
        }
        return returnStr;
    }

    public static int GetSkipTaskCost(int taskLength)
    {
        
        return 50;
    }

    /// <summary>
    /// Extra cards are free until the "was_buy_5_card_tutor" flag is "yes"; after that the cost
    /// comes from Globals.gBuyCardsOnEndCost by use index, and indices past the end reuse the last
    /// entry. Example: costs {10, 20, 40} with useId 5 give 40.
    /// </summary>
    public static int GetBuyCardsCostByUseId(int useId)
    {
        if (Globals.gGameApp.User.GetFlag("was_buy_5_card_tutor") != "yes")
        {
            return 0;
        }
        if (useId >= Globals.gBuyCardsOnEndCost.Count)
        {
            return Globals.gBuyCardsOnEndCost[Globals.gBuyCardsOnEndCost.Count - 1];
        }
        return Globals.gBuyCardsOnEndCost[useId];
    }

    /// <summary>
    /// Same indexing as GetBuyCardsCostByUseId without the tutorial gate: past the end the last
    /// cost repeats.
    /// </summary>
    public static int GetUndoCostByUseId(int useId)
    {
        if (useId >= Globals.gUndoCoinCost.Count)
        {
            return Globals.gUndoCoinCost[Globals.gUndoCoinCost.Count - 1];
        }
        return Globals.gUndoCoinCost[useId];
    }

    public static float ClampUp(float value, float upLimit)
    {
        if (value > upLimit)
        {
            value = upLimit;
        }
        return value;
    }

    public static float ClampDown(float value, float downLimit)
    {
        if (value < downLimit)
        {
            value = downLimit;
        }
        return value;
    }

    public static int Clamp(int value, int min, int max)
    {
        if (value < min)
        {
            value = min;
        }
        else if (value > max)
        {
            value = max;
        }
        return value;
    }

    /// <summary>
    /// Float overload; the parallax code uses it to keep its shift coefficient in 0..1.
    /// </summary>
    public static float Clamp(float value, float min, float max)
    {
        if (value < min)
        {
            value = min;
        }
        else if (value > max)
        {
            value = max;
        }
        return value;
    }

    /// <summary>
    /// Sets highlighted, pressed and disabled tints to white, so the Button's colour transition
    /// leaves the graphic's colour as it is in those states; ColorBlock is a struct, so the changed
    /// copy has to be assigned back.
    /// </summary>
    public static void DisableButtonOverDownColors(UnityEngine.UI.Button button)
    {
        ColorBlock colorBlock = button.colors;
        colorBlock.highlightedColor = new Color(1.0f, 1.0f, 1.0f);
        colorBlock.pressedColor = new Color(1.0f, 1.0f, 1.0f);
        colorBlock.disabledColor = new Color(1.0f, 1.0f, 1.0f);
        button.colors = colorBlock;
    }

    /// <summary>
    /// Squeezes the button to 90% over 0.1 s, then scales it back to its remembered scale over 0.1
    /// s; a child named "obj_for_button_anim" is animated instead when present. The first scale
    /// seen for an object is cached in Globals.gButtonInitialScale and reused, so rapid repeated
    /// presses return to the true size rather than a half-squeezed one. z is set to 1 in both
    /// tweens.
    /// </summary>
    public static void PlayButtonPressAnim(GameObject buttonObj)
    {
        if (buttonObj == null)
        {
            CommonFunctions.myassert(false);
            return;
        }
        GameObject objForPlayAnim = buttonObj;
        Transform objForPlayAnimTrans = buttonObj.transform.Find("obj_for_button_anim");
        if (objForPlayAnimTrans != null)
        {
            objForPlayAnim = objForPlayAnimTrans.gameObject;
        }
        Vector3 initialScale;
        if (Globals.gButtonInitialScale.ContainsKey(objForPlayAnim))
        {
            initialScale = Globals.gButtonInitialScale[objForPlayAnim];
        }
        else
        {
            initialScale = objForPlayAnim.transform.localScale;
            Globals.gButtonInitialScale[objForPlayAnim] = initialScale;
        }
        System.Action startAnimCompleteCallback = () =>
            {
                // The object can be destroyed during the first tween; Unity's overloaded null
                // check then skips the return tween.
                if (objForPlayAnim != null)
                {
                    LeanTween.scale(objForPlayAnim, new Vector3(initialScale.x, initialScale.y, 1.0f), 0.1f);
                }
            };
        LeanTween.scale(objForPlayAnim, new Vector3(initialScale.x * 0.9f, initialScale.y * 0.9f, 1.0f), 0.1f).setOnComplete(startAnimCompleteCallback);
    }

    /// <summary>
    /// Parses the number after the last underscore: "map_back_12" gives 12. A name with no
    /// underscore parses the whole name, and a failed parse logs and returns 0.
    /// </summary>
    public static int GetMapBackIdByName(string name)
    {
        int lastLettersPos = name.LastIndexOf('_');
        string tryToParseValue = name.Substring(lastLettersPos + 1, name.Length - (lastLettersPos + 1));
        int returnVal = 0;
        CommonFunctions.myassert(int.TryParse(tryToParseValue, out returnVal));
        return returnVal;
    }

    /// <summary>
    /// Doubles the sibling index, leaving a free order value between neighbours: sibling 3 gets 6.
    /// </summary>
    public static int GetSortingOrderFromSybling(int sybling)
    {
        return (sybling * 2);
    }

    /// <summary>
    /// Recursively visits rootObj and every descendant; each object with a ParticleSystem gets a
    /// uniform local scale of needScale, and its gravity modifier and renderer length and velocity
    /// scales are multiplied by it. Because those are multiplied while the transform scale is set,
    /// a second call on the same hierarchy scales the particle properties again but leaves the
    /// transform scale unchanged.
    /// </summary>
    public static void ApplayScaleToPSObjects(GameObject rootObj, float needScale)
    {
        ParticleSystem ps = rootObj.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            rootObj.transform.localScale = new Vector3(needScale, needScale, needScale);
            ps.gravityModifier *= needScale;
            ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
            if (psr)
            {
                psr.lengthScale *= needScale;
                psr.velocityScale *= needScale;
            }
        }

        int childCount = rootObj.transform.childCount;
        for (int i = 0; i < childCount; i++)
        {
            Transform child = rootObj.transform.GetChild(i);
            CommonFunctions.ApplayScaleToPSObjects(child.gameObject, needScale);
        }
    }

    /// <summary>
    /// Multiplies the alpha of every CanvasGroup from obj up to the scene root, giving the combined
    /// alpha; with no CanvasGroup the result is 1. Example: 0.5 on obj and 0.4 on an ancestor give
    /// 0.2.
    /// </summary>
    public static float GetObjectLossyAlphaFromCanvasGroup(GameObject obj)
    {
        float returnLossyAlpha = 1.0f;
        GameObject upperObj = obj;
        while (upperObj != null)
        {
            CanvasGroup canvasGroup = upperObj.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                returnLossyAlpha *= canvasGroup.alpha;
            }
            if (upperObj.transform.parent != null)
            {
                upperObj = upperObj.transform.parent.gameObject;
            }
            else
            {
                upperObj = null;
            }
        }
        return returnLossyAlpha;
    }

    /// <summary>
    /// Shifts each background layer for parallax from its stored initial position. The initial
    /// positions must already be cached by InitMapBackObjectsInitPosition for backId, or the
    /// dictionary lookup throws. Each child moves left by its own overflow width times the
    /// coefficient, so wider layers move further, and down by its overflow times the gyro y term.
    /// </summary>
    public static void ApplayLevelButtonsShiftToBackParalax(GameObject backObj, int backId, float parralaxShift, float buttonsMinShift, float buttonsMaxShift)
    {
        Dictionary<string, Vector3> initialPosMap = Globals.gMapBackObjectsInitialPositions[backId];
        // Maps parralaxShift from [buttonsMinShift, buttonsMaxShift] onto 1..0: min 0, max 100 and
        // shift 25 give 1 - 0.25 = 0.75, before the gyro term and the clamp.
        float shiftCoef = 1.0f - ((parralaxShift - buttonsMinShift) / (buttonsMaxShift - buttonsMinShift));
        if (backId == 1001)
        {
            shiftCoef = 0.5f;
        }

        // A gyro x of 50 adds 0.35 to the coefficient; the clamp below keeps the sum in 0..1.
        float gyroXShift = 0.35f * Globals.gGyroVector.x / 50.0f;
        shiftCoef += gyroXShift;
        shiftCoef = CommonFunctions.Clamp(shiftCoef, 0.0f, 1.0f);

        float gyroYshift = 0.35f * Globals.gGyroVector.y / 50.0f;

        int backObjsCount = backObj.transform.childCount;
        for (int i = 0; i < backObjsCount; i++)
        {
            Transform backObjTrans = backObj.transform.GetChild(i);
            // The dark fade overlay is skipped and keeps its position.
            if (backObjTrans.gameObject.name == "map_dark_fade")
            {
                continue;
            }
            Vector3 backObjSize = new Vector3(Globals.gDefaultGameWidth, Globals.gDefaultGameHeight, 0.0f);
            RectTransform backRectTrans = backObjTrans.transform.GetComponent<RectTransform>();
            if (backRectTrans)
            {
                backObjSize = backRectTrans.sizeDelta;
            }
            else
            {
                CommonFunctions.myassert(false);
            }
            // Overflow in whole pixels: scaled layer width minus game width; half of it is the
            // initial x set in InitMapBackObjectsInitPosition. A layer narrower than the screen
            // gives a negative overflow and moves the other way.
            int maxParralaxShift = (int)(backObjSize.x * Globals.gLowResolutionScale * Globals.gNeedBackScale) - Globals.gGameWidth;
            float needParralaxPointShift = maxParralaxShift * shiftCoef;

            float needParralaxPointShiftYGyro = maxParralaxShift * gyroYshift;
            if (initialPosMap.ContainsKey(backObjTrans.gameObject.name))
            {
                Vector3 initalLocalPosition = initialPosMap[backObjTrans.gameObject.name];
                backObjTrans.transform.localPosition = new Vector3(initalLocalPosition.x - needParralaxPointShift, initalLocalPosition.y - needParralaxPointShiftYGyro, initalLocalPosition.z);
            }
            else
            {
                CommonFunctions.myassert(false);
            }
        }
    }

    /// <summary>
    /// Detaches the whole hierarchy under root so each descendant becomes a scene root. Child 0 is
    /// taken each time because SetParent(null) removes it from root's list; recursion then detaches
    /// that child's own children. root itself keeps its parent.
    /// </summary>
    public static void SetAllChidrensParentNull(GameObject root)
    {
        while (root.transform.childCount > 0)
        {
            Transform child = root.transform.GetChild(0);
            child.SetParent(null);
            CommonFunctions.SetAllChidrensParentNull(child.gameObject);
        }
    }

    /// <summary>
    /// Formats seconds as H:MM:SS with hours unpadded and fractions truncated: 3725.9 gives
    /// "1:02:05".
    /// </summary>
    public static string ConvertFloatToTimeHourMinitsSecondsStr(float time)
    {
        int hours = (int)(time / 3600.0f);
        int minits = (int)(time / 60.0f) - hours * 60; ;
        int seconds = (int)time - hours * 60 * 60 - minits * 60;

        return hours.ToString() + ":" + minits.ToString("D2") + ":" + seconds.ToString("D2");
    }

    /// <summary>
    /// Same as above without seconds: 3725 gives "1:02".
    /// </summary>
    public static string ConvertFloatToTimeHourMinitsStr(float time)
    {
        int hours = (int)(time / 3600.0f);
        int minits = (int)(time / 60.0f) - hours * 60;

        return hours.ToString() + ":" + minits.ToString("D2");
    }

    /// <summary>
    /// Minutes do not roll over into hours: 3725 gives "62:05".
    /// </summary>
    public static string ConvertFloatToTimeStr(float time)
    {
        int minits = (int)(time / 60.0f);
        int seconds = (int)time - minits * 60;

        return minits.ToString("D2") + ":" + seconds.ToString("D2");
    }

    /// <summary>
    /// Recursively restarts every descendant ParticleSystem from time zero and plays it; only
    /// children are checked, so obj's own system is not touched.
    /// </summary>
    public static void PlayAllParticleSystems(GameObject obj)
    {
        foreach (Transform child in obj.transform)
        {
            ParticleSystem ps = child.gameObject.GetComponent<ParticleSystem>();
            if (ps)
            {
                ps.Simulate(0.0f, true, true);
                ps.Play();
            }
            CommonFunctions.PlayAllParticleSystems(child.gameObject);
        }
    }

    /// <summary>
    /// Location name texts start at id 50 for location 1, so location 3 reads text 52; ids above
    /// Globals.gMapBacksCount, such as the adventure id 1000, return an empty string.
    /// </summary>
    public static string GetMapBackDrawNameById(int id)
    {
        if (id > Globals.gMapBacksCount)
        {
            return string.Empty;
        }

        return Globals.gGameApp.GetGameText(49 + id);
    }

    /// <summary>
    /// Stops emission and, when setLifeTime is positive, cuts every live particle's remaining
    /// lifetime to at most setLifeTime so they fade out within that time. With simulateOnLifeTime
    /// the system is fast-forwarded by twice that time without restarting, which lets the shortened
    /// particles finish at once. A null system is ignored.
    /// </summary>
    public static void StopParticleSystems(ParticleSystem ps, float setLifeTime = 1.0f, bool simulateOnLifeTime = false)
    {
        if (ps)
        {
            ps.Stop();
            if (setLifeTime > 0.0f)
            {
                ParticleSystem.Particle[] particles =
                    new ParticleSystem.Particle[ps.particleCount];
                // GetParticles returns how many particles were copied, and only that many are
                // written back.
                int size = ps.GetParticles(particles);
                for (int i = 0; i < size; i++)
                {
                    if (particles[i].remainingLifetime > setLifeTime)
                    {
                        particles[i].remainingLifetime = setLifeTime;
                    }
                }
                ps.SetParticles(particles, size);
            }

            if (simulateOnLifeTime)
            {
                ps.Simulate(setLifeTime * 2.0f, true, false);
            }
        }
    }

    /// <summary>
    /// Stops obj's own system first, then each child's system, recursing into every child so the
    /// whole hierarchy is covered with the same settings.
    /// </summary>
    public static void StopAllParticleSystems(GameObject obj, float setLifeTime = 1.0f, bool simulateOnLifeTime = false)
    {
        ParticleSystem ps = obj.GetComponent<ParticleSystem>();
        if (ps)
        {
            CommonFunctions.StopParticleSystems(ps, setLifeTime, simulateOnLifeTime);
        }
        foreach (Transform child in obj.transform)
        {
            ps = child.gameObject.GetComponent<ParticleSystem>();
            if (ps)
            {
                CommonFunctions.StopParticleSystems(ps, setLifeTime, simulateOnLifeTime);
            }
            CommonFunctions.StopAllParticleSystems(child.gameObject, setLifeTime, simulateOnLifeTime);
        }
    }

    /// <summary>
    /// Recursively sets each descendant Image to grey level color on all three channels with alpha
    /// 1; obj's own Image is not changed.
    /// </summary>
    public static void SetAllChildsColor(float color, GameObject obj)
    {
        foreach (Transform child in obj.transform)
        {
            Image image = child.gameObject.GetComponent<Image>();
            if (image)
            {
                image.color = new Color(color, color, color);
            }
            CommonFunctions.SetAllChildsColor(color, child.gameObject);
        }
    }

    /// <summary>
    /// Recursively applies the sorting layer to each descendant Canvas and ParticleSystemRenderer,
    /// but not to obj itself.
    /// </summary>
    public static void SetAllChildsSortingLayer(string layerName, GameObject obj)
    {
        foreach (Transform child in obj.transform)
        {
            Canvas canvas = child.gameObject.GetComponent<Canvas>();
            if (canvas)
            {
                canvas.sortingLayerName = layerName;
            }
            ParticleSystemRenderer psR = child.gameObject.GetComponent<ParticleSystemRenderer>();
            if (psR)
            {
                psR.sortingLayerName = layerName;
            }
            CommonFunctions.SetAllChildsSortingLayer(layerName, child.gameObject);
        }
    }

    /// <summary>
    /// Locked buttons hide the count badge and label and show the lock; unlocked ones do the
    /// opposite. All three children must exist, or Find returns null and the call throws.
    /// </summary>
    public static void SetButtonBoosterLockedState(GameObject buttonObj, bool lockedState)
    {
        if (lockedState)
        {
            buttonObj.transform.Find("count_back").gameObject.SetActive(false);
            buttonObj.transform.Find("text_label").gameObject.SetActive(false);
            buttonObj.transform.Find("lock").gameObject.SetActive(true);
        }
        else
        {
            buttonObj.transform.Find("count_back").gameObject.SetActive(true);
            buttonObj.transform.Find("text_label").gameObject.SetActive(true);
            buttonObj.transform.Find("lock").gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets the text of the child "text_label" and hides that child when the text is empty, showing
    /// it otherwise; fontSize changes the size only when positive. Null text, a null button, a
    /// missing label or a label without a Text component log and return.
    /// </summary>
    public static void SetButtonText(GameObject buttonObj, string text, int fontSize = 0)
    {
        if (text == null)
        {
            CommonFunctions.myassert(false);
            return;
        }

        if (buttonObj == null)
        {
            CommonFunctions.myassert(false);
            return;
        }
        Transform buttonLabelObjTrans = buttonObj.transform.Find("text_label");
        if (buttonLabelObjTrans != null)
        {
            Text buttonLabelComponent = buttonLabelObjTrans.gameObject.GetComponent<Text>();
            if (buttonLabelComponent == null)
            {
                CommonFunctions.myassert(false);
                return;
            }
            if (fontSize > 0)
            {
                buttonLabelComponent.fontSize = fontSize;
            }
            buttonLabelComponent.text = text;
            if (text.Length == 0)
            {
                buttonLabelObjTrans.gameObject.SetActive(false);
            }
            else
            {
                buttonLabelObjTrans.gameObject.SetActive(true);
            }
        }
        else
        {
            CommonFunctions.myassert(false);
        }
    }

    /// <summary>
    /// Steps from toward to by frameDelta and snaps to to when the step would overshoot: from 0 to
    /// 1 with step 0.3 gives 0.3, and from 0.9 gives 1. frameDelta is expected to be non-negative.
    /// </summary>
    public static float MoveFloat(float from, float to, float frameDelta)
    {
        float delta = to - from;
        if (frameDelta > Mathf.Abs(delta))
        {
            return to;
        }
        if (delta > 0.0f)
        {
            return from + frameDelta;
        }
        else
        {
            return from - frameDelta;
        }
    }

    /// <summary>
    /// Next rank upward, wrapping from ace back to 2; unknown names, including "joker", log and
    /// return "2".
    /// </summary>
    public static string GetForceNearCard(string cardName)
    {
        if (cardName == "2")
        {
            return "3";
        }
        else if (cardName == "3")
        {
            return "4";
        }
        else if (cardName == "4")
        {
            return "5";
        }
        else if (cardName == "5")
        {
            return "6";
        }
        else if (cardName == "6")
        {
            return "7";
        }
        else if (cardName == "7")
        {
            return "8";
        }
        else if (cardName == "8")
        {
            return "9";
        }
        else if (cardName == "9")
        {
            return "10";
        }
        else if (cardName == "10")
        {
            return "jack";
        }
        else if (cardName == "jack")
        {
            return "queen";
        }
        else if (cardName == "queen")
        {
            return "king";
        }
        else if (cardName == "king")
        {
            return "ace";
        }
        else if (cardName == "ace")
        {
            return "2";

        }
        CommonFunctions.myassert(false);
        return "2";
    }

    /// <summary>
    /// Two cards are neighbours when their ranks differ by one in the cycle 2..10, jack, queen,
    /// king, ace, with ace also next to 2. A joker matches anything, and with
    /// Globals.gGameBoardCheatsEnabled every pair matches. Equal ranks are not neighbours.
    /// </summary>
    public static bool IsNearCardsNames(string cardName1, string cardName2)
    {

        if (Globals.gGameBoardCheatsEnabled == true)
        {
            return true;
        }
        if (cardName1 == "joker" || cardName2 == "joker")
        {
            return true;
        }
        if ((cardName1 == "2" && cardName2 == "3") || (cardName2 == "2" && cardName1 == "3"))
        {
            return true;
        }
        if ((cardName1 == "3" && cardName2 == "4") || (cardName2 == "3" && cardName1 == "4"))
        {
            return true;
        }
        if ((cardName1 == "4" && cardName2 == "5") || (cardName2 == "4" && cardName1 == "5"))
        {
            return true;
        }
        if ((cardName1 == "5" && cardName2 == "6") || (cardName2 == "5" && cardName1 == "6"))
        {
            return true;
        }
        if ((cardName1 == "6" && cardName2 == "7") || (cardName2 == "6" && cardName1 == "7"))
        {
            return true;
        }
        if ((cardName1 == "7" && cardName2 == "8") || (cardName2 == "7" && cardName1 == "8"))
        {
            return true;
        }
        if ((cardName1 == "8" && cardName2 == "9") || (cardName2 == "8" && cardName1 == "9"))
        {
            return true;
        }
        if ((cardName1 == "9" && cardName2 == "10") || (cardName2 == "9" && cardName1 == "10"))
        {
            return true;
        }
        if ((cardName1 == "10" && cardName2 == "jack") || (cardName2 == "10" && cardName1 == "jack"))
        {
            return true;
        }
        if ((cardName1 == "jack" && cardName2 == "queen") || (cardName2 == "jack" && cardName1 == "queen"))
        {
            return true;
        }
        if ((cardName1 == "queen" && cardName2 == "king") || (cardName2 == "queen" && cardName1 == "king"))
        {
            return true;
        }
        if ((cardName1 == "king" && cardName2 == "ace") || (cardName2 == "king" && cardName1 == "ace"))
        {
            return true;
        }
        if ((cardName1 == "ace" && cardName2 == "2") || (cardName2 == "ace" && cardName1 == "2"))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Suit is the text after the last underscore: "queen_hearts" gives "hearts"; a name without an
    /// underscore logs and is returned whole.
    /// </summary>
    public static string GetCardSuitByNameAndSuit(string nameAndSuit)
    {
        int lastLettersPos = nameAndSuit.LastIndexOf("_");
        if (lastLettersPos < 0)
        {
            CommonFunctions.myassert(false);
            return nameAndSuit;
        }

        string suitStr = nameAndSuit.Substring(lastLettersPos + 1, nameAndSuit.Length - (lastLettersPos + 1));

        return suitStr;
    }

    /// <summary>
    /// A chest is due on location backId until the next location's first level has a positive
    /// result, and not once the "level_chest" flag equals backId.
    /// </summary>
    public static bool IsNeedLastLevelChestOnLocation(int backId)
    {
        User user = Globals.gGameApp.User;
        if (user.GetLevelResult(backId + 1, 1) > 0)
        {
            return false;
        }
        if (user.GetIntFlag("level_chest", 0) == backId)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Shows the adventure button when an adventure is available now or, even during its cooldown,
    /// once level 5 of location 2 has a positive result.
    /// </summary>
    public static bool IsAdventureButtonShouldBeShown()
    {
        bool unavailableForTime = false;
        if (IsAdventureAvailable(out unavailableForTime))
        {
            return true;
        }
        int adventureRes = Globals.gGameApp.User.GetLevelResult(2, 5);
        if (adventureRes > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// True only on the last location, once its chest is no longer due and its final level has a
    /// positive result.
    /// </summary>
    public static bool IsAllLevelsCompleted()
    {
        int backIdToCheck = GetMaxAvailableBackId();
        if (backIdToCheck == Globals.gMapBacksCount)
        {
            bool lastChestOnLocation = IsNeedLastLevelChestOnLocation(backIdToCheck);
            if (lastChestOnLocation)
            {
                return false;
            }
            int lastLevelResult = Globals.gGameApp.User.GetLevelResult(backIdToCheck, GetLevelsInLocationCount(backIdToCheck));
            if (lastLevelResult > 0)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// An active adventure or a non-empty "adventure_levels" flag makes it available at once.
    /// Otherwise the player must be on location 5 or later, or on location 4 with level 10 reached,
    /// and more than 1800 seconds must have passed since the last adventure. Only that last failing
    /// check sets unavailableForTime, so callers can tell a cooldown from missing progress.
    /// </summary>
    public static bool IsAdventureAvailable(out bool unavailableForTime)
    {
        unavailableForTime = false;
        if (Globals.gActiveAdventure != null)
        {
            return true;
        }
        User user = Globals.gGameApp.User;
        if (user.GetFlag("adventure_levels").Length > 0)
        {
            return true;
        }
        int backIdToCheck = GetMaxAvailableBackId();
        if (backIdToCheck < 4)
        {
            return false;
        }
        if (backIdToCheck == 4)
        {
            int levelIdToCheck = GetMaxAvailableLevelOnBack(4);
            if (levelIdToCheck < 10)
            {
                return false;
            }
        }

        if (user.m_timeFromLastAdventure > 30 * 60)
        {
            return true;
        }
        else
        {
            unavailableForTime = true;
        }
        return false;
    }

    //Ниче не надо проверять вроде , всегда доступно
    public static bool IsRouletteAvailable()
    {
        return true;
    }

    /// <summary>
    /// Rank is the text before the last underscore: "10_spades" gives "10"; without an underscore
    /// the name logs and is returned whole.
    /// </summary>
    public static string GetCardNameByNameAndSuit(string nameAndSuit)
    {
        int lastLettersPos = nameAndSuit.LastIndexOf("_");
        if (lastLettersPos < 0)
        {
            CommonFunctions.myassert(false);
            return nameAndSuit;
        }

        string cardName = nameAndSuit.Substring(0, lastLettersPos);

        return cardName;
    }

    /// <summary>
    /// Removes the directory (either slash kind) and the last extension: "a/b\c.tar.gz" gives
    /// "c.tar".
    /// </summary>
    public static string GetFileNameFromPath(string filePath)
    {
        string returnFileName = filePath;

        int pos = returnFileName.LastIndexOfAny("/\\".ToCharArray());
        if (pos >= 0)
            returnFileName = returnFileName.Substring(pos + 1, returnFileName.Length - pos - 1);

        pos = returnFileName.LastIndexOf(".");
        if (pos >= 0)
            returnFileName = returnFileName.Substring(0, pos);
        return returnFileName;
    }

    /// <summary>
    /// Stable bucket sort by m_renderQueue: it finds the smallest and largest values, with 0 always
    /// inside that range, then for each value in between appends the cards that have it, in input
    /// order. Example: queues 3, -1, 3, 0 come out as -1, 0, 3, 3.
    /// </summary>
    public static List<CardFromXmlInfo> SortCardsFromXmlInfo(List<CardFromXmlInfo> cardsFromXml)
    {
        int minOrderVal = 0;
        int maxOrderVal = 0;
        for (int i = 0; i < cardsFromXml.Count; i++)
        {
            if (cardsFromXml[i].m_renderQueue > maxOrderVal)
            {
                maxOrderVal = cardsFromXml[i].m_renderQueue;
            }
            else if (cardsFromXml[i].m_renderQueue < minOrderVal)
            {
                minOrderVal = cardsFromXml[i].m_renderQueue;
            }
        }
        List<CardFromXmlInfo> returnList = new List<CardFromXmlInfo>();
        for (int i = minOrderVal; i <= maxOrderVal; i++)
        {
            for (int j = 0; j < cardsFromXml.Count; j++)
            {
                if (cardsFromXml[j].m_renderQueue == i)
                {
                    returnList.Add(cardsFromXml[j]);
                }
            }
        }

        return returnList;
    }




	/// <summary>
	/// The four push-notification callbacks below have empty bodies, so received, opened and token
	/// events cause no action here.
	/// </summary>
	public static void PushReceived(IDictionary<string, string> pushAdditionalData) {
	}

	public static void PushOpened(DevToDev.PushMessage pushMessage, DevToDev.ActionButton actionButton) {
	}

	public static void PushTokenFailed(string error) {
	}

	public static void PushTokenReceived(string pushToken) {
	}


}
