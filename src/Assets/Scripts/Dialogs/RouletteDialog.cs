/*
 * Runs a prize wheel dialog: Init binds eight wheel slots to their labels and win-sector
 * highlights, and a press on the spin button either uses a free spin or charges coins before
 * calling Spin. Spin picks the winning slot, turns the wheel toward it and schedules
 * RouletteRotateComplete, which grants the prize and plays the win effects. Timed callbacks drive
 * the sequence: the wheel starts turning after 2 s, the prize arrives at 6.5 s and the button
 * label refreshes at 8.5 s. While the 6.6 s input lock that Update counts down is positive, both
 * button handlers ignore presses. The slot lists are all indexed by slot id, so they must keep the
 * same length and order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RouletteDialog : Dialog {
    /// <summary>
    /// Seconds left during which button presses are ignored. Spin sets it to 6.6, just past the 6.5
    /// s prize callback, and Update counts it down.
    /// </summary>
    private float m_lockMouseInputTime;
    private GameObject m_closeButton;

    private GameObject m_spinButton;

    private GameObject m_rouletteRootObj;
    private GameObject m_rouletteObj;
    /// <summary>
    /// Slot names in wheel order; the index is the slot id. Init tells the repeated "heart" entries
    /// apart with a running suffix, so they map to heart_1 to heart_4. Non-heart names are also the
    /// key passed to ChangeAbilitiesCount when that slot wins.
    /// </summary>
    private List<string> m_itemNames = new List<string> { "heart", "show_cards",
                                                  "heart", "mix_cards",
                                                  "heart", "remove_cards",
                                                  "heart", "replace_cards"};
    private List<GameObject> m_itemGameObjects = new List<GameObject>();
    /// <summary>
    /// Prize amount per slot, parallel to m_itemNames. A heart amount above 50 is divided by 60 for
    /// its label and by 3600 for the grant: 600 shows "10" and passes 600/3600 ≈ 0.167 to
    /// AddUnlimitedHeartsHours. A heart amount of 50 or less is added as plain hearts.
    /// </summary>
    private List<int> m_itemsCount = new List<int> { 600, 1, 1200, 1, 1800, 1, 2400, 1 };

    private GameObject m_winSectorsRoot;
    /// <summary>
    /// Highlight of the last won slot. It is null until the first prize, and Spin fades it out
    /// before the next turn.
    /// </summary>
    private GameObject m_activeWinSector;
    private List<GameObject> m_winSectors = new List<GameObject>();
    
    /// <summary>
    /// Must run before any spin, because it fills m_itemGameObjects and m_winSectors, which Spin
    /// and RouletteRotateComplete index by slot id. InitButtons comes first because
    /// UpdateSpinButtonText reads m_spinButton.
    /// </summary>
    public void Init()
    {
        InitButtons();
        
        UpdateSpinButtonText(false);

        Text titleText = transform.Find("ribbon").Find("header").GetComponent<Text>();
        titleText.text = Globals.gGameApp.GetGameText(593);
                
        m_rouletteRootObj = transform.Find("circle_root").gameObject;

        m_rouletteObj = m_rouletteRootObj.transform.Find("circle").gameObject;

        m_winSectorsRoot = m_rouletteObj.transform.Find("win_sectors").gameObject;

        // Counts the hearts seen so far. Slot 0 finds heart_1, slot 2 finds heart_2, and so on.
        int heartsCounter = 0;
        for (int i = 0; i < m_itemNames.Count; ++i)
        {
            string itemObjName = m_itemNames[i];
            if (m_itemNames[i] == "heart")
            {
                ++heartsCounter;
                itemObjName = m_itemNames[i] + "_" + heartsCounter.ToString();
            }

            GameObject itemGameObj = m_rouletteObj.transform.Find(itemObjName).gameObject;
            m_itemGameObjects.Add(itemGameObj);

            // Example: 1200 becomes 1200/60 = 20, printed as "20" followed by game text 724. The
            // D2 format pads single digits, so 540 would show "09". Non-heart counts print as they
            // are.
            if (m_itemNames[i] == "heart" && m_itemsCount[i] > 50)
            {
                int itemCount = m_itemsCount[i] / 60;
                itemGameObj.transform.Find("count_back").Find("text_label").GetComponent<Text>().text = itemCount.ToString("D2") + " " + Globals.gGameApp.GetGameText(724);  
            }
            else
            {
                itemGameObj.transform.Find("count_back").Find("text_label").GetComponent<Text>().text = m_itemsCount[i].ToString();   
            }
            
            // Each slot i has a highlight image named win_sector_i. It starts fully transparent,
            // and only the win animation fades it in.
            GameObject winSectorImageObj = m_winSectorsRoot.transform.Find("win_sector_" + i.ToString()).Find("image").gameObject;
            winSectorImageObj.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0f);
            m_winSectors.Add(winSectorImageObj);
        }

        m_winSectorsRoot.SetActive(false);
                
        // Starting pose of the wheel. Spin later tweens the local z angle to slot id × 45 degrees.
        m_rouletteObj.transform.eulerAngles = new Vector3(0f, 0f, -90f);
    }

    /// <summary>
    /// Shows either the free-spin text with the coin icon hidden or the coin cost with the coin
    /// shown, and moves the label to leave room for the coin. The text is rewritten only when it
    /// differs. With smooth set, a copy of the old label is left on top, faded out over 0.4 s and
    /// then destroyed, which gives a cross-fade.
    /// </summary>
    private void UpdateSpinButtonText(bool smooth)
    {
        // Unity's overloaded == treats a destroyed component as null. A call that arrives after
        // the dialog is gone stops here.
        if (this == null)
        {
            return;
        }

        CommonFunctions.SetButtonText(m_spinButton, Globals.gGameApp.GetGameText(590), 0);

        GameObject oldTextObj = null;
        
        // A free spin is available once the user's countdown has reached zero or gone below it.
        if (Globals.gGameApp.User.m_timeToFreeSpin <= 0f)
        {
            Transform textTrans = m_spinButton.transform.Find("text_label_2");
            string freeSpinText = Globals.gGameApp.GetGameText(591);
            if (freeSpinText != textTrans.GetComponent<Text>().text)
            {
                if (smooth)
                {
                    oldTextObj = Instantiate(textTrans.gameObject);

                    oldTextObj.transform.SetParent(textTrans.parent);
                    oldTextObj.transform.localPosition = textTrans.localPosition;
                    oldTextObj.transform.localScale = textTrans.localScale;
                }

                textTrans.GetComponent<Text>().text = freeSpinText;
            }

            textTrans.localPosition = new Vector3(4f, -31f, 0);

            Transform coinTrans = m_spinButton.transform.Find("coin");
            coinTrans.gameObject.SetActive(false);
        }
        else
        {
            Transform textTrans = m_spinButton.transform.Find("text_label_2");
            textTrans.localPosition = new Vector3(-30f, -31f, 0);
            string spinCostText = "" + Globals.gRouletteSpinCost;
            
            if (spinCostText != textTrans.GetComponent<Text>().text)
            {
                if (smooth)
                {
                    oldTextObj = Instantiate(textTrans.gameObject);

                    oldTextObj.transform.SetParent(textTrans.parent);
                    oldTextObj.transform.localPosition = textTrans.localPosition;
                    oldTextObj.transform.localScale = textTrans.localScale;
                }

                textTrans.GetComponent<Text>().text = spinCostText;
            }

            Transform coinTrans = m_spinButton.transform.Find("coin");
            coinTrans.gameObject.SetActive(true);
        }

        // oldTextObj exists only in smooth mode, and only when the text actually changed.
        if (oldTextObj != null)
        {
            CanvasGroup cg = oldTextObj.GetComponent<CanvasGroup>();
            if (cg == null)
            {
                cg = oldTextObj.AddComponent<CanvasGroup>();
            }

            cg.alpha = 1f;
            LeanTween.alphaCanvas(cg, 0f, 0.4f).setOnComplete(() =>
            {
                Destroy(oldTextObj);
            });    
        }        
    }

    void Awake()
    {
        m_dialogType = DialogTypes.ROULETTE_DIALOG;
    }

    /// <summary>
    /// Marks the dialog as closing at once but waits 0.2 s before the base close.
    /// </summary>
    public override void Close(float time = 1f, float delay = 0f)
    {
        m_onClose = true;
        LeanTween.delayedCall(0.2f, () => {
            base.Close(time, delay);
        });
    }

    public override void Show(float time = 1f, float delay = 0f, string specialMarker = "")
    {
        base.Show(time, delay);
    }

    private void InitButtons() {
        m_closeButton = transform.Find("button_close").gameObject;
        Button closeButton = m_closeButton.GetComponent<Button>();
		closeButton.onClick.AddListener (ButtonPress);
		CommonFunctions.DisableButtonOverDownColors (closeButton);

        m_spinButton = transform.Find("button_spin").gameObject;
        Button spinButton = m_spinButton.GetComponent<Button>();
		spinButton.onClick.AddListener (ButtonPress);
		CommonFunctions.DisableButtonOverDownColors (spinButton);
    }

    public override void Update()
    {
        base.Update();
        
        // The lock can end slightly below zero, which the > 0 checks treat as unlocked.
        if (m_lockMouseInputTime > 0)
        {
            m_lockMouseInputTime -= Time.deltaTime;
        }
    }

    /// <summary>
    /// Called 6.5 s into Spin, after the wheel has stopped. Hearts of 50 or less add hearts, larger
    /// heart amounts add unlimited-heart time, and any other slot changes the ability named by the
    /// slot.
    /// </summary>
    private void RouletteRotateComplete(int itemId)
    {
        SoundsManager.Instance.PlaySound("roulette_win");

        // Clears every highlight, so no earlier fade is left partly visible.
        for (int i = 0; i < m_winSectors.Count; ++i)
        {
            Image image = m_winSectors[i].GetComponent<Image>();
            image.color = new Color(1f, 1f, 1f, 0f);
        }

        string itemName = m_itemNames[itemId];
        if (itemName == "heart")
        {
            if (m_itemsCount[itemId] <= 50)
            {
                Globals.gGameApp.User.AddHearts(m_itemsCount[itemId]);
            }
            else
            {
                Globals.gGameApp.User.AddUnlimitedHeartsHours(m_itemsCount[itemId] / 3600f);
            }
        }
        else
        {
            Globals.gGameApp.User.ChangeAbilitiesCount(itemName, m_itemsCount[itemId]);
        }

        m_winSectorsRoot.SetActive(true);
        m_activeWinSector = m_winSectors[itemId];

        Image winSectorImage = m_activeWinSector.GetComponent<Image>();

        // Six blinks, starting 0.3 s apart (at 0, 0.3 … 1.5 s). Each fades in over 0.15 s and then
        // out over 0.15 s. The tween at 1.8 s fades the sector in and leaves it lit until the next
        // spin.
        for (int i = 0; i < 6; i++)
        {
            LeanTween.value(0f, 1f, 0.15f).setOnUpdate(
            (float val) => 
            {
                winSectorImage.color = new Color(1f, 1f, 1f, val);
            }).setOnComplete(() =>
            {
                LeanTween.value(1f, 0f, 0.15f).setOnUpdate(
                (float val) => 
                {
                    // Skips the update if the image was destroyed while blinks were still queued,
                    // for example when the dialog closed.
                    if (winSectorImage != null)
                    {
                        winSectorImage.color = new Color(1f, 1f, 1f, val);
                    }
                });
            }).setDelay(i * 0.3f);
        }

        LeanTween.value(0f, 1f, 0.15f).setOnUpdate(
        (float val) => 
        {
            if (winSectorImage != null)
            {
                winSectorImage.color = new Color(1f, 1f, 1f, val);
            }
        })
        .setDelay(1.8f);

        GameObject objToVibrate = m_itemGameObjects[itemId];
        
        // Pulses the slot to 1.3× over 0.25 s, then returns it to its saved scale starting at 0.6
        // s.
        Vector3 objScale = objToVibrate.transform.localScale;
        LeanTween.scale(objToVibrate, new Vector3(1.3f, 1.3f, 1.0f), 0.25f);
        LeanTween.scale(objToVibrate, new Vector3(objScale.x, objScale.y, 1.0f), 0.25f).setDelay(0.6f);

        Vector3 objPos = objToVibrate.transform.position;

        // The floating text shows "+count", or for timed hearts the same minutes-style label as
        // Init. It spawns at 0.8 s at the slot's world position, which is captured now.
        string addInfoStr = "+" + m_itemsCount[itemId];
        if (itemName == "heart" && m_itemsCount[itemId] > 50)
        {
            int itemCount = m_itemsCount[itemId] / 60;
            addInfoStr = itemCount.ToString("D2") + " " + Globals.gGameApp.GetGameText(724);  
        }
        LeanTween.delayedCall(0.8f, ()=>
        {
            Globals.gGameApp.SpawnNotEnoughtText(1, objPos.x, objPos.y, addInfoStr);
        });

        DevToDevRealization.CustomEventWithParams("end_roulette_spin", "prize", itemName + "_" + m_itemsCount[itemId]);
    }
    
    /// <summary>
    /// Runs 8.5 s after a spin. Only a free spin (cost 0) restarted the countdown, so only then is
    /// the label refreshed and the next-free-spin hint spawned 150 scaled units below the button.
    /// </summary>
    void UpdateButtonTextCostAfterRotation(int wasSpinCost)
    {
        if (this == null)
        {
            return;
        }

        if (wasSpinCost == 0f)
        {
            UpdateSpinButtonText(false);

            Vector3 pos = m_spinButton.transform.position;
            pos.z = 0f;
            pos.y -= 150f * Globals.gNeedDlgLayerScale;
            Globals.gGameApp.SpawnNextFreeSpinText(pos);
        }
    }

    /// <summary>
    /// A spinCost of 0 means a free spin. From the call: the wheel turns from 2 s to 5 s, the prize
    /// is granted at 6.5 s, input unlocks after 6.6 s and the label updates at 8.5 s.
    /// </summary>
    private void Spin(int spinCost)
    {
        LeanTween.delayedCall(8.5f, () =>
        {
            UpdateButtonTextCostAfterRotation(spinCost);
        });

        SoundsManager.Instance.PlaySound("roulette", 0.8f);

        DevToDevRealization.CustomEventWithParams("start_roulette_spin", "cost", spinCost.ToString());

        // Fades the previous highlight out over 0.5 s, then hides the whole sector root.
        if (m_activeWinSector != null)
        {    
            Image winSectorImage = m_activeWinSector.GetComponent<Image>();
         
            LeanTween.value(1f, 0f, 0.5f).setOnUpdate(
            (float val) => 
            {
                winSectorImage.color = new Color(1f, 1f, 1f, val);
            })
            .setOnComplete(() => 
            {
                m_winSectorsRoot.SetActive(false);
            });
        }

        // Slots whose names land in this list are not picked. Hearts are excluded when the user
        // already holds 15 or more, and boosters are excluded when they are not available at the
        // furthest unlocked level. Booster names that match no slot have no effect.
        List<string> exceptList = new List<string>();

        if (Globals.gGameApp.User.m_hearts >= 15)
        {
            exceptList.Add("heart");
        }

        int maxBackId = CommonFunctions.GetMaxAvailableBackId();
        int maxLevelOnBackId = CommonFunctions.GetMaxAvailableLevelOnBack(maxBackId);   

        string[] boosterNames = new string[] {"show_cards", "replace_cards", "remove_cards", "mix_cards", "booster_jokers", "booster_bomb", "booster_rocket"};
        for (int i = 0; i < boosterNames.Length; ++i)
        {
            if (!CommonFunctions.IsBoosterAvailableOnLevelStartDialog(boosterNames[i], maxBackId, maxLevelOnBackId))
            {
                exceptList.Add(boosterNames[i]);
            }
        }

        // Makes up to 100 random draws over all slots and rejects excluded names. If every draw is
        // rejected, slot 0 is used anyway.
        int needItemId = -1;
        int cycle = 0;
        while (needItemId == -1 && cycle++ < 100)
        {
            needItemId = UnityEngine.Random.Range(0, m_itemNames.Count);
            string itemToWinName = m_itemNames[needItemId];
            if (exceptList.Contains(itemToWinName))
            {
                needItemId = -1;
            }
        }
        if (needItemId == -1)
        {
            needItemId = 0;
        }

        // One-time override: a user with at most one heart and no unlimited time gets slot 6, the
        // 2400 heart entry. The roulette_unlim flag records that it has been given.
        if (Globals.gGameApp.User.m_hearts <= 1 &&
            Globals.gGameApp.User.m_unlimitedHeartsTimeLeft <= 0 &&
            Globals.gGameApp.User.GetFlag("roulette_unlim") != "yes")
        {
            Globals.gGameApp.User.SetFlag("roulette_unlim", "yes");
            needItemId = 6;
        }

        // Integer math at 360/8 = 45 degrees per slot, so slot 6 gives 270. The tween goes to this
        // local angle and does not add a turn.
        int dstAngle = needItemId * 360 / m_itemNames.Count;

        gameObject.GetComponent<Animator>().SetTrigger("start_all_in_one"); 
        LeanTween.rotateLocal(m_rouletteObj, new Vector3(0,0,dstAngle), 3.0f).setEase(LeanTweenType.easeInOutSine).setDelay(2f);
        LeanTween.delayedCall(6.5f, ()=>{
            RouletteRotateComplete(needItemId);
        });

        m_lockMouseInputTime = 6.6f;

        // The recharge restarts only when it has run out, so a paid spin leaves a running
        // countdown as it is. Save(true) stores the new value.
        if (Globals.gGameApp.User.m_timeToFreeSpin <= 0)
        {
            Globals.gGameApp.User.m_timeToFreeSpin = Globals.gFreeSpinChargeTime;
            
            Globals.gGameApp.User.Save(true);
        }       
    }

    /// <summary>
    /// Drops clicks during the spin lock before the base handler sees them.
    /// </summary>
    protected override void ButtonPress()
    {
        if (m_lockMouseInputTime > 0)
        {
            return;
        }
        
        base.ButtonPress();
    }

    /// <summary>
    /// The close button closes the dialog. The spin button spins for free once the countdown is
    /// over; otherwise it charges gRouletteSpinCost coins if the user has them, and does nothing if
    /// not.
    /// </summary>
    public override void HandleButtonPress(GameObject gameObj)
    {
        if (m_lockMouseInputTime > 0)
        {
            return;
        }

        if (gameObj == m_closeButton)
        {
            Close();
        }
        else if (gameObj == m_spinButton)
        {
            if (Globals.gGameApp.User.m_timeToFreeSpin <= 0f)
            {
                Spin(0);
            }
            else if (Globals.gGameApp.User.IsHaveCoins(Globals.gRouletteSpinCost))
            {
                Globals.gGameApp.User.DecCoins(Globals.gRouletteSpinCost, "roulette_spin");
                
                Spin(Globals.gRouletteSpinCost);
            }
        }
    }    
}
