/*
 * Runs the draw pile and the open upper card beside it: it builds the pile's card objects and a
 * parallel list of card names, animates the deal-in, opens the next card on request, and takes
 * cards back through undo, extra-card rewards, star cards and board cards that fly onto the upper
 * card. m_deckCardObjects and m_deckCardNames move in step, with index 0 being the next card to
 * open, while m_removedDeckCardObjects is a pool of hidden objects that AddCards and undo reuse
 * from its end. m_underUpperCardNames keeps the previous upper cards, so a card that leaves for a
 * locker can restore the one beneath it. Init must run first because every other method uses the
 * child objects it looks up.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class GameDeck : MonoBehaviour
{
	GameBoard					m_gameBoard; 
	public GameObject			m_endComboObj;
	public GameObject			m_undoObj;
	Image						m_undoImage;
	GameObject					m_undoCostBack;
	Text						m_undoCostText;
    /// <summary>
    /// Number of undos made so far; it keys the cost label, and the first increment reveals the
    /// cost panel.
    /// </summary>
    public int					m_undoMakedCount;
	public GameObject			m_endHandObj;
    /// <summary>
    /// Tween handles kept so a later show or hide can cancel a fade that is still running before it
    /// deactivates the object.
    /// </summary>
    LTDescr                     m_endHandAlphaImageTweenDesc;
    LTDescr                     m_undoHideTweenDesc;
    LTDescr                     m_endComboHideTweenDesc;
	public BoxCollider2D		m_boxColliderUndo;
	public BoxCollider2D		m_boxColliderDeck;
	Canvas						m_canvas;
	public GameObject			m_upperCardObj;
	private Image				m_upperCardImage;
	/// <summary>
	/// Starts true to match Init, which leaves the undo button transparent and inactive.
	/// </summary>
	bool                        m_undoButtonHided = true;
    /// <summary>
    /// Queue of star ids; Update consumes one per frame, front first, once no deck card is opening.
    /// </summary>
    List<int>                   m_needAddFlyedFromStarCardIds = new List<int>();
	/// <summary>
	/// True from MakeUndoTakeCardFromDeck until UndoCardFromDeckEndFly; OpenCardFromDeck ignores
	/// clicks meanwhile.
	/// </summary>
	public bool                 m_inMakeUndoCardFromDeck;
	public GameObject			m_deckCardsColliderObj;
	/// <summary>
	/// Board cards still flying onto the upper card, oldest first; the last entry is the newest
	/// flight.
	/// </summary>
	List<Card>					m_flayedToDeckCards = new List<Card>();
	/// <summary>
	/// Stack of earlier upper card names, pushed when a card opens from the pile or flies in from
	/// the board, and popped when the upper card flies off to a locker.
	/// </summary>
	public List<string>			m_underUpperCardNames = new List<string>();
	/// <summary>
	/// Set by OpenCardFromDeck and cleared by CardFromDeckOpened; while set, further opens are
	/// refused.
	/// </summary>
	public DeckCard m_activeDeckCardOnOpenProcces;
	/// <summary>
	/// Frames counted since the last open finished; Update waits for it to pass 10 before adding a
	/// queued star card.
	/// </summary>
	private int m_updatesFromDeckCardOnOpenProcces;
	/// <summary>
	/// Resting local position of the upper card, saved in Init and used as the final target of the
	/// deal animation.
	/// </summary>
	private Vector3 m_upperCardInitialPos = new Vector3();
	List<GameObject>			m_flyedToCardsWithAttachedLockers = new List<GameObject>();
	/// <summary>
	/// Visible pile objects; index 0 is the next to open and is the only one drawn at full colour.
	/// </summary>
	public List<GameObject> 	m_deckCardObjects = new List<GameObject>();
	/// <summary>
	/// Hidden pooled objects; OpenCardFromDeck appends to the end, and AddCards and undo take from
	/// the end.
	/// </summary>
	List<GameObject> 			m_removedDeckCardObjects = new List<GameObject>();
	/// <summary>
	/// Local position of the first pile slot; the slots spread from here toward (-300,0,0).
	/// </summary>
	Vector3 					m_deckCardsStartPos = new Vector3(-64,0,0);
	public Vector3 				m_deckCardsStartPosGlobal = new Vector3(0,0,0); //filled in init
	public List<string> 		m_deckCardNames = new List<string>();
	public string 				m_upperCardName = string.Empty;
	public string 				m_upperCardNameAnSuit = string.Empty;

	/// <summary>
	/// Takes cardsCount as the number of cards that start in the pile and forceOpenedCardName as an
	/// optional first upper card. It looks up the child objects, picks the upper card, builds the
	/// pool and the pile objects, starts the deal animation and fills the pile's names.
	/// </summary>
	public void Init(GameBoard gameBoard, int cardsCount, string forceOpenedCardName)
	{
		m_gameBoard = gameBoard;
		m_canvas = GetComponent<Canvas>();

		{
			// Moves the upper card briefly to the first slot only to read that slot's world
			// position, then puts it back.
			m_upperCardObj = transform.Find("UpperCard").gameObject;
			m_upperCardObj.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
	        m_upperCardImage = m_upperCardObj.transform.Find("card_image").GetComponent<Image>();
			m_upperCardObj.GetComponent<DeckCard>().Init(gameBoard, this);
			m_upperCardInitialPos = m_upperCardObj.transform.localPosition;
			m_upperCardObj.transform.localPosition = m_deckCardsStartPos;
			m_deckCardsStartPosGlobal = m_upperCardObj.transform.position;
			m_upperCardObj.transform.localPosition = m_upperCardInitialPos;
		}


		m_undoObj = transform.Find("Undo").gameObject;
		m_boxColliderUndo = m_undoObj.GetComponent<BoxCollider2D>();
		m_undoCostBack = transform.Find("UndoCost").gameObject;
		// The cost panel stays invisible at alpha 0 until the first undo or until ShowUndoImage
		// finds at least one undo made.
		m_undoCostBack.GetComponent<CanvasGroup>().alpha = 0;
		m_undoCostText = m_undoCostBack.transform.Find("text_label").gameObject.GetComponent<Text>();


		m_endComboObj = transform.Find("EndCombo").gameObject;
		m_endComboObj.GetComponent<CanvasGroup>().alpha = 0;
		m_endComboObj.SetActive(false);

		// Dragon levels swap the end-combo sprite and its bubble text; other levels keep the
		// sprite from the scene.
		if(m_gameBoard.m_dragonLevel)
		{
			m_endComboObj.GetComponent<Image>().sprite = m_gameBoard.m_gameboardAtlasedImages["end_combo_dragon"];
			m_endComboObj.transform.Find("bubble_text").GetComponent<Text>().text = Globals.gGameApp.GetGameText(GameText.GT_EndComboDragonBubble);
		}
		else
		{
			m_endComboObj.transform.Find("bubble_text").GetComponent<Text>().text = Globals.gGameApp.GetGameText(GameText.GT_EndComboBubble);
		}

		m_undoObj = transform.Find("Undo").gameObject;
		m_undoImage = m_undoObj.GetComponent<Image>();
		// The undo button starts fully transparent and inactive; ShowUndoImage later fades it in
		// from this alpha.
		m_undoImage.color = new Color(1,1,1,0);
		m_undoObj.SetActive(false);

		m_endHandObj = transform.Find("EndHand").gameObject;
		m_endHandObj.GetComponent<CanvasGroup>().alpha = 0;
		m_endHandObj.SetActive(false);
		m_endHandObj.transform.Find("bubble_text").GetComponent<Text>().text = Globals.gGameApp.GetGameText(GameText.GT_EndHandBubble);

		m_deckCardsColliderObj = transform.Find("DecCardsCollider").gameObject;
		m_boxColliderDeck = m_deckCardsColliderObj.GetComponent<BoxCollider2D>();

		// With no forced name the upper card is drawn at random. A forced name that has an
		// underscore is used whole, and a bare name such as "ace" gets a random suit appended.
		// Either way the result is taken out of the random pool so it cannot be drawn again.
		if(forceOpenedCardName == null)
		{
			m_upperCardNameAnSuit = m_gameBoard.GetRandomCardNameAndSuit();
		}
		else
		{
			if(forceOpenedCardName.Contains("_"))
			{
				m_upperCardNameAnSuit = forceOpenedCardName;
			}
			else
			{
				m_upperCardNameAnSuit = forceOpenedCardName + "_" + m_gameBoard.GetRandomCardSuit();
			}
			m_gameBoard.DeleteCardNameAndSuitFromRandomList(m_upperCardNameAnSuit);
		}

		// The upper card starts face down; only its name is stored on its DeckCard.
		m_upperCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
		m_upperCardObj.GetComponent<DeckCard>().m_cardNameAndSuit = m_upperCardNameAnSuit;

		// The template DecCard in the scene is used both as the source for every clone and as the
		// first pooled object.
		Transform deckCardPrefabTransform = transform.Find("DecCard");
		{
			GameObject deckCardPrefab = deckCardPrefabTransform.gameObject;
			Image deckCardImage = deckCardPrefab.transform.Find("card_image").gameObject.GetComponent<Image>();
			deckCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
			deckCardPrefab.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
			deckCardPrefab.GetComponent<DeckCard>().Init(gameBoard, this);
			m_removedDeckCardObjects.Add(deckCardPrefab);
		}
		

		int upperCardIdx = m_upperCardObj.transform.GetSiblingIndex();


		// Sets the pool size: 3 by default, 19 for a TYPE_IVAN chest level and 5 for dragon
		// levels. The dragon check comes last, so it wins when both apply.
		int forceAdditionalCardCount = 3;
		if(m_gameBoard.m_levelChestId == (int)WeeklyEventTypes.TYPE_IVAN)
		{
			forceAdditionalCardCount = 19;
		}
		if(m_gameBoard.m_dragonLevel)
		{
			forceAdditionalCardCount = 5;
		}

		// The pool already holds the template, so forceAdditionalCardCount - 1 clones go to the
		// pool and exactly cardsCount go to the pile. For example, with cardsCount 20 and a pool
		// size of 3 the loop makes 22 clones: 2 are pooled (3 with the template) and 20 join the
		// pile.
		for(int c = 0; c < cardsCount - 1 + forceAdditionalCardCount; c++)
		{
			GameObject deckCardGameObj = Instantiate(deckCardPrefabTransform.gameObject);
			deckCardGameObj.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
			Image deckCardImage = deckCardGameObj.transform.Find("card_image").gameObject.GetComponent<Image>();
			deckCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
			deckCardGameObj.transform.SetParent(deckCardPrefabTransform.transform.parent);
			deckCardGameObj.transform.localScale = new Vector3(1,1,1);
			deckCardGameObj.name = "DecCard" + c;

			// Each clone is inserted directly after the upper card in the hierarchy, so earlier
			// clones shift one index later.
			deckCardGameObj.transform.SetSiblingIndex(upperCardIdx + 1);

			deckCardGameObj.GetComponent<DeckCard>().Init(gameBoard, this);

			if(m_removedDeckCardObjects.Count < forceAdditionalCardCount)
			{
				deckCardGameObj.transform.localPosition = m_upperCardObj.transform.localPosition;
				m_removedDeckCardObjects.Add(deckCardGameObj);
				deckCardGameObj.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
                deckCardGameObj.transform.Find("card_image").gameObject.SetActive(false);
                deckCardGameObj.transform.Find("card_shadow_root").gameObject.SetActive(false);
			}
			else
			{
				m_deckCardObjects.Add(deckCardGameObj);
			}
		}

		// Repeats the hiding for the whole pool, because the template object was not hidden in the
		// loop above.
		for(int c = 0; c < m_removedDeckCardObjects.Count; c++)
		{
			m_removedDeckCardObjects[c].gameObject.transform.localPosition = m_upperCardObj.transform.localPosition;
			m_removedDeckCardObjects[c].gameObject.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
            m_removedDeckCardObjects[c].transform.Find("card_image").gameObject.SetActive(false);
            m_removedDeckCardObjects[c].transform.Find("card_shadow_root").gameObject.SetActive(false);
		}
		
		SetCardsPositionsAndAnimOnStart();

		{
			// Appends cardsCount random names, so names and pile objects start out equal in count
			// and paired by index.
			CreateDesckCardNames(cardsCount, false, string.Empty);
		}

		UpdateUndoCostTextLabel();

		m_upperCardName = CommonFunctions.GetCardNameByNameAndSuit(m_upperCardNameAnSuit);
	}

	/// <summary>
	/// Derives the canvas sorting order from this object's position among its siblings.
	/// </summary>
	public void SetRenderOrderBySybling()
	{
		m_canvas.sortingOrder = CommonFunctions.GetSortingOrderFromSybling(transform.GetSiblingIndex());
	}

	public void RemoveCardsOnRecreateBoard()
	{
	}

	/// <summary>
	/// Clears the deck's overlays for the next chest step: the undo button, the end-combo bubble
	/// and the cost panel.
	/// </summary>
	public void NextChestLevelStarted()
	{
		HideUndoImage();
		HideEndComboImage(false);

		CanvasGroup undoCostCanvasGroup = m_undoCostBack.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(undoCostCanvasGroup, 0, 0.5f);
	}

	public void StartBoosterReplaceCardFxAnim()
	{
		m_upperCardObj.GetComponent<Animator>().SetTrigger("deckCardHitLightning");
	}
	


	/// <summary>
	/// The label shows the cost keyed by the number of undos already made, so before any undo it
	/// shows the price of the first one.
	/// </summary>
	void UpdateUndoCostTextLabel()
	{
		m_undoCostText.text = CommonFunctions.GetUndoCostByUseId(m_undoMakedCount).ToString();
	}

	/// <summary>
	/// The cost panel is faded in only on the first undo and only if the button is visible, because
	/// ShowUndoImage reveals it only once the count is above zero.
	/// </summary>
	public void WasMakedUndo()
	{
		m_undoMakedCount++;

		UpdateUndoCostTextLabel();

		if(m_undoMakedCount == 1)
		{
			if(!m_undoButtonHided)
			{
				CanvasGroup undoCostCanvasGroup = m_undoCostBack.GetComponent<CanvasGroup>();
				LeanTween.alphaCanvas(undoCostCanvasGroup, 1, 0.5f);
			}
		}

		CommonFunctions.PlayButtonPressAnim(m_undoObj);
	}

	/// <summary>
	/// Two-phase deal-in. After 1 s every pile card and the upper card grow to 1.1 and fan up and
	/// to the right, each by 40 - 0.85c (card 0 at +40, card 10 at +31.5). From 1.8 s the cards
	/// drop one at a time into their slots, the farthest-left slot first, and the upper card goes
	/// home last.
	/// </summary>
	void SetCardsPositionsAndAnimOnStart()
	{
		Vector3 upperCardPos = m_upperCardObj.transform.localPosition;
		for(int c = 0; c < m_deckCardObjects.Count; c++)
		{
			m_deckCardObjects[c].transform.localPosition = upperCardPos;
			Vector3 destPos = upperCardPos;
			destPos.y += 40 - 0.85f * c;
			destPos.x += 40 - 0.85f * c;

			LeanTween.scale(m_deckCardObjects[c], new Vector3(1.1f,1.1f,1.1f), 0.8f / Globals.gGamePlaySpeedMult).setEase(LeanTweenType.easeOutCubic).setDelay(1.0f / Globals.gGamePlaySpeedMult);
			LeanTween.moveLocal(m_deckCardObjects[c], destPos, 0.8f / Globals.gGamePlaySpeedMult).setEase(LeanTweenType.easeOutCubic).setDelay(1.0f / Globals.gGamePlaySpeedMult);

			if(c == 0)
			{
				LeanTween.scale(m_upperCardObj, new Vector3(1.1f,1.1f,1.1f), 0.8f / Globals.gGamePlaySpeedMult).setEase(LeanTweenType.easeOutCubic).setDelay(1.0f / Globals.gGamePlaySpeedMult);
				LeanTween.moveLocal(m_upperCardObj, destPos, 0.8f / Globals.gGamePlaySpeedMult).setEase(LeanTweenType.easeOutCubic).setDelay(1.0f / Globals.gGamePlaySpeedMult);
			}
		}
        
		Vector3 endPos = new Vector3(-300,0,0);
		Vector3 dirVctor = endPos - m_deckCardsStartPos;
		float dist = dirVctor.magnitude;
		dirVctor = dirVctor.normalized;
		// The pile spans the 236 units from (-64,0,0) to (-300,0,0); with 20 cards each slot is
		// 11.8 units further left.
		Vector3 cardAddPos = dirVctor * dist / m_deckCardObjects.Count;
		//start at normal speed
		float delayTime = 1.8f / Globals.gGamePlaySpeedMult;
		//slow time if level in careusel
		if((m_gameBoard.m_levelChestId == (int)WeeklyEventTypes.TYPE_IVAN) && (m_gameBoard.m_levelChestPrevTimeId == -1))
		{
			delayTime += 1.8f / Globals.gGamePlaySpeedMult;
		}

		for(int c = 0; c < m_deckCardObjects.Count; c++)
		{
			// Goes in reverse, so the card in the farthest-left slot moves first and card 0 lands
			// last.
			int reverseCardIdx = m_deckCardObjects.Count - 1 - c;
			Vector3 destPos = m_deckCardsStartPos + cardAddPos * reverseCardIdx;
			GameObject deckCardObj = m_deckCardObjects[reverseCardIdx];
			float tweenTime = 0.25f / Globals.gGamePlaySpeedMult;
			float curDelayTime = delayTime;
			LeanTween.scale(deckCardObj, new Vector3(1,1,1), tweenTime).setEase(LeanTweenType.easeInCubic).setDelay(curDelayTime);
			LeanTween.moveLocal(deckCardObj, destPos, tweenTime).setDelay(curDelayTime).setEase(LeanTweenType.easeInOutCubic);
			LeanTween.rotateZ(deckCardObj, 20, tweenTime / 2).setDelay(curDelayTime).setEase(LeanTweenType.easeInCubic);
			LeanTween.rotateZ(deckCardObj, 0, tweenTime / 2).setDelay(curDelayTime + tweenTime / 2).setEase(LeanTweenType.easeOutCubic);

			// Each card starts half a tween after the one before. At speed 1 that is 0.125 s
			// apart, so 20 cards start from 1.8 s to 4.175 s, the upper card moves at 4.3 s and
			// opens at 4.7 s.
			delayTime += tweenTime / 2;
		}

		float tweenTimeL = 0.25f / Globals.gGamePlaySpeedMult;
		float curDelayTimeL = delayTime;
		LeanTween.scale(m_upperCardObj, new Vector3(1,1,1), tweenTimeL).setEase(LeanTweenType.easeInCubic).setDelay(curDelayTimeL);
		LeanTween.moveLocal(m_upperCardObj, m_upperCardInitialPos, tweenTimeL).setDelay(curDelayTimeL).setEase(LeanTweenType.easeInOutCubic);
		LeanTween.rotateZ(m_upperCardObj, 20, tweenTimeL / 2).setDelay(curDelayTimeL).setEase(LeanTweenType.easeInCubic);
		LeanTween.rotateZ(m_upperCardObj, 0, tweenTimeL / 2).setDelay(curDelayTimeL + tweenTimeL / 2).setEase(LeanTweenType.easeOutCubic);
		
		LeanTween.delayedCall(delayTime + 0.4f / Globals.gGamePlaySpeedMult, delegate()
			{
				m_upperCardObj.GetComponent<Animator>().SetTrigger("deckCardOpenOnStartTrigger");
			});

		UpdateDeckCardsColor();
	}
		

	void Awake()
	{
	}
	
	/// <summary>
	/// Spaces the pile evenly over the segment from the start slot toward (-300,0,0). With
	/// zeroCardRemoved, card 0 is treated as already gone because it is mid-open and still in the
	/// list: it is skipped and the rest are spread over Count - 1 gaps. For example, 5 cards give
	/// gaps of 59 units, with card 1 at the start slot and card 4 at 177 units left of it.
	/// </summary>
	void SetDeckCardsPositions(bool smooth, bool zeroCardRemoved = false)
	{

        // With at most one card there is nothing left to space, and this return also keeps Count -
        // 1 from being zero in the division below.
        if(zeroCardRemoved && m_deckCardObjects.Count <= 1)
        {
            return;
        }

		Vector3 endPos = new Vector3(-300, 0,0);
		Vector3 dirVctor = endPos - m_deckCardsStartPos;
		float dist = dirVctor.magnitude;
		dirVctor = dirVctor.normalized;
		Vector3 cardAddPos = dirVctor * dist / m_deckCardObjects.Count;

		if(zeroCardRemoved)
		{
			cardAddPos = dirVctor * dist / (m_deckCardObjects.Count - 1);
		}

		int fromIdx = 0;
		if(zeroCardRemoved)
		{
			fromIdx = 1;
		}

		for(int c = fromIdx; c < m_deckCardObjects.Count; c++)
		{
			Vector3 destPos = m_deckCardsStartPos + cardAddPos * (c - fromIdx);

			if(!smooth)
			{
				m_deckCardObjects[c].transform.localPosition = destPos;
			}
			else
			{
				// Smooth moves use a fixed 0.4 s that is not scaled by the game speed.
				LeanTween.moveLocal(m_deckCardObjects[c], destPos, 0.4f);
			}
		}

		UpdateDeckCardsColor();
	}

	/// <summary>
	/// Reactivates the upper card, which may have been hidden when it flew to a locker, and shows
	/// the restored card's face.
	/// </summary>
	public void UndoCardFromLockerEndFly(string cardNameAndSuit)
	{
		m_upperCardObj.SetActive(true);
		SetUpperCardNameAndSuit(cardNameAndSuit, true);
	}

	public void ShowUndoImage()
	{
		// Cancelling a pending hide keeps its OnComplete from deactivating the button after it has
		// been shown again.
		if (m_undoHideTweenDesc != null)
		{
			LeanTween.cancel(m_undoHideTweenDesc.id);
		}
		m_undoButtonHided = false;
		m_undoObj.SetActive(true);
		// Fades from the current alpha, so a show that interrupts a hide continues from wherever
		// the hide stopped.
		LeanTween.value(m_undoObj, m_undoImage.color.a, 1.0f, 0.5f).setOnUpdate( (float value)=>
		{
			Color col = new Color(1,1,1,value);
			m_undoImage.color = col;
		});
		if(m_undoMakedCount > 0)
		{
			CanvasGroup undoCostCanvasGroup = m_undoCostBack.GetComponent<CanvasGroup>();
			LeanTween.alphaCanvas(undoCostCanvasGroup, 1, 0.5f);
		}
	}

	public void HideUndoImage()
	{
		m_undoButtonHided = true;

		CanvasGroup undoCostCanvasGroup = m_undoCostBack.GetComponent<CanvasGroup>();
		LeanTween.alphaCanvas(undoCostCanvasGroup, 0, 0.5f);


		// The handle is stored so that ShowUndoImage can cancel this fade and its deactivation.
		m_undoHideTweenDesc = LeanTween.value(m_undoObj, m_undoImage.color.a, 0, 0.5f).setOnUpdate( (float value)=>
		{
			Color col = new Color(1,1,1,value);
			m_undoImage.color = col;
		}).setOnComplete (()=> 
		{
			m_undoObj.SetActive(false);
		});
	}

	/// <summary>
	/// Returns false when the pile is empty and only schedules the win dialog for 0.7 s later.
	/// Otherwise it writes each name onto its pile object, sets the board's count of cards still to
	/// fly, and fires each card's carousel trigger in turn. Levels with no chest id that are not
	/// dragon levels get the real carousel and its sound; all others get the fake trigger.
	/// </summary>
	public bool  StartFinalCarusel()
	{
        if(m_deckCardObjects.Count == 0)
        {
			//delayed end win dialog for carusel level have work
			LeanTween.delayedCall(0.7f, delegate()
			{
					m_gameBoard.CreateWinDialog();
			});
            return false;
        }

        string carouselTrigger = "deckCardFinalCaruselTrigger";

        if((m_gameBoard.m_levelChestId == -1) && (!m_gameBoard.m_dragonLevel))
        {
            LeanTween.delayedCall(0.6f, delegate()
            {
	            SoundsManager.Instance.PlaySound("final_carusel");
            });
        }
        else
        {
            carouselTrigger = "deckCardFinalFakeCaruselTrigger";
        }

        m_gameBoard.m_flyFromDeckCardsCountLeft = m_deckCardObjects.Count;

        // The gap shrinks linearly with pile size and reaches 0.1 s at 15 cards: zeroCardAdd is
        // about 0.446, so 5 cards give about 0.331 s. Larger piles are clamped to 0.1 s.
        float minSpeedMultipler = -0.023076924f;
        float zeroCardAdd = 0.1f - minSpeedMultipler * 15;

        float cardGapDelay = minSpeedMultipler * m_deckCardObjects.Count + zeroCardAdd;
		if(cardGapDelay < 0.1f)
		{
			cardGapDelay = 0.1f;
		}

		float startDelayTime = 0.0f;
		if(m_gameBoard.m_dragonLevel)
		{
			startDelayTime = 0.0f;
		}

        for(int c = 0; c < m_deckCardObjects.Count; c++)
        {
            m_deckCardObjects[c].GetComponent<DeckCard>().m_cardNameAndSuit = m_deckCardNames[c];

            Animator animator = m_deckCardObjects[c].GetComponent<Animator>();

            // A zero-length value tween is used only as a timer, so card c fires at c *
            // cardGapDelay. The animator is declared inside the loop, so each callback keeps its
            // own card.
            LeanTween.value(1.0f, 0.0f, 0.0f).setDelay(startDelayTime + c * cardGapDelay).setOnComplete(
                delegate()
                {
                    animator.SetTrigger(carouselTrigger); 
                });
        }

        return true;
	}
	
	/// <summary>
	/// With addOnStart the names are inserted at the front and become the next ones to open;
	/// otherwise they are appended to the bottom. When no forced name is passed, each name is drawn
	/// at random from the board.
	/// </summary>
	void CreateDesckCardNames(int cardsCount, bool addOnStart, string forceName = "")
	{
		while(cardsCount > 0)
		{
			cardsCount--;
			string newCardName = forceName;
			if(newCardName == string.Empty)
			{
				newCardName = m_gameBoard.GetRandomCardNameAndSuit();
			}

			if(addOnStart)
			{
				m_deckCardNames.Insert(0, newCardName);
			}
			else
			{
				m_deckCardNames.Add(newCardName);
			}
		}
	}

    /// <summary>
    /// Cancels any running show or hide fade, so that only one alpha tween drives the panel; the
    /// completion callback then deactivates it and clears the handle.
    /// </summary>
    public void HideEndHandImage()
    {
        if (m_endHandAlphaImageTweenDesc != null)
        {
            LeanTween.cancel(m_endHandAlphaImageTweenDesc.id);
        }

		CanvasGroup endHandCanvasGroup = m_endHandObj.GetComponent<CanvasGroup>();

		m_endHandAlphaImageTweenDesc = LeanTween.alphaCanvas(endHandCanvasGroup, 0, 0.5f).setOnComplete(OnHideEndHandImageFinished);
    }

    private void OnHideEndHandImageFinished()
    {
        m_endHandObj.SetActive(false);
        m_endHandAlphaImageTweenDesc = null;
    }

	public void ShowEndHandImage()
	{
        if (m_endHandAlphaImageTweenDesc != null)
        {
            LeanTween.cancel(m_endHandAlphaImageTweenDesc.id);
        }

        m_endHandObj.SetActive(true);
		CanvasGroup endHandCanvasGroup = m_endHandObj.GetComponent<CanvasGroup>();

        // The fade-in waits 0.5 s, then a short pulse scales to 1.1 at 0.65 s and back to 1.0 at
        // 0.85 s.
        m_endHandAlphaImageTweenDesc = LeanTween.alphaCanvas(endHandCanvasGroup, 1, 0.5f).setDelay(0.5f).setOnComplete(OnShowEndHandImageFinished);
        LeanTween.scale(m_endHandObj, new Vector3(1.1f,1.1f,1.0f), 0.2f).setDelay(0.65f);
        LeanTween.scale(m_endHandObj, new Vector3(1.0f,1.0f,1.0f), 0.2f).setDelay(0.85f);
	}

    private void OnShowEndHandImageFinished()
    {
        m_endHandAlphaImageTweenDesc = null;
    }

	public void HideEndComboImage(bool needOnclickAnim = false)
	{
        if(needOnclickAnim)
        {
		    CommonFunctions.PlayButtonPressAnim(m_endComboObj);
        }

        CanvasGroup comboAlphaCanvasGroup = m_endComboObj.GetComponent<CanvasGroup>();
        // The handle is kept so ShowEndComboImage can stop this fade before it deactivates the
        // bubble.
        m_endComboHideTweenDesc = LeanTween.alphaCanvas(comboAlphaCanvasGroup, 0, 0.5f).setOnComplete(OnHideEndComboImageFinished);
	}

    private void OnHideEndComboImageFinished()
    {
        m_endComboObj.SetActive(false);
    }

	public void ShowEndComboImage()
	{
		if (m_endComboHideTweenDesc != null)
		{
			LeanTween.cancel(m_endComboHideTweenDesc.id);
		}
		m_endComboObj.SetActive(true);
		CanvasGroup comboAlphaCanvasGroup = m_endComboObj.GetComponent<CanvasGroup>();
        LeanTween.alphaCanvas(comboAlphaCanvasGroup, 1, 0.5f);
	}

	public int GetFlyedToCardsWithAttachedLockersCount()
	{
		return m_flyedToCardsWithAttachedLockers.Count;
	}

	public int GetFlyedToDeckCardsCount()
	{
		return m_flayedToDeckCards.Count;
	}

    /// <summary>
    /// Counts the names, not the objects; the two lists are expected to match.
    /// </summary>
    public int GetCardsInDeckLeftCount()
    {
        return m_deckCardNames.Count;
    }
	
	/// <summary>
	/// Adds 5 cards after 0.1 s; -1 never equals the loop's remaining count, so none of them is
	/// forced.
	/// </summary>
	public void AddCardsFromFromChestLevelNextStep()
	{
		LeanTween.delayedCall(0.1f, delegate()
		{
			AddCards(5, -1);
		});
	}
	

	/// <summary>
	/// Adds the bought cards after 1.3 s, with one of them at a random position forced to a
	/// playable card. Random.Range over ints excludes its upper bound, so the index lands in
	/// 0..count-1, matching the remaining counts the loop checks. Input is ignored for 2.1 s to
	/// cover the delay and the following animation.
	/// </summary>
	public void AddCardsFromBuyCardsDlg()
	{
		LeanTween.delayedCall(1.3f, delegate()
		{
			AddCards(Globals.gBuyCardsOnEndCount, Random.Range(0,Globals.gBuyCardsOnEndCount), true, false);
		});

		m_gameBoard.SetIgonreMouseInputTime(1.3f + 0.8f);
	}

	/// <summary>
	/// Counts frames while no deck card is opening and resets to zero while one is. A queued star
	/// card is added only after more than 10 such frames, one per frame, without fly animation and
	/// with an instant reposition. It becomes a joker if the board asks for one.
	/// </summary>
	public void Update()
	{
        if(m_activeDeckCardOnOpenProcces == null)
        {
            m_updatesFromDeckCardOnOpenProcces++;
        }
        else
        {
            m_updatesFromDeckCardOnOpenProcces = 0;
        }
        if((m_needAddFlyedFromStarCardIds.Count > 0) && (m_updatesFromDeckCardOnOpenProcces > 10))
        {
            bool needJocker = m_gameBoard.IsNeedJockerForStarCard(m_needAddFlyedFromStarCardIds[0]);
			m_needAddFlyedFromStarCardIds.RemoveAt(0);
		    AddCards(1, -1, false, true, needJocker);
		}
	}

    public void NeedAddCardFlyedFromStar(int starId)
    {
        m_needAddFlyedFromStarCardIds.Add(starId);
    }

	/// <summary>
	/// For each card it takes the last pooled object, gives it a new name and places both at index
	/// 0, so the newest card is the next to open. The card where the remaining count equals
	/// forceNeedCardIdx gets the board's forced card. For example, AddCards(5, 2) forces the third
	/// card added, and the fifth one added ends up first to open. Afterwards the end-hand hint is
	/// hidden, the end-combo bubble may return, and the pile is re-spaced.
	/// </summary>
	void AddCards(int cardsCount, int forceNeedCardIdx, bool needFlyAnim = true, bool smoothChangeCardsPos = true, bool addJockerToDeck = false)
	{
        // When the board refuses more cards, nothing is added and nothing is hidden or moved.
        if(!m_gameBoard.IsCanAddAdditionalCardFromStar())
        {
            return;
        }


		int i = 0;
		while(cardsCount > 0)
		{
			i++;
			cardsCount--;

			if(m_removedDeckCardObjects.Count > 0)
			{
				if(!addJockerToDeck)
				{
					CreateDesckCardNames(1, true);
				}
				else
				{
					CreateDesckCardNames(1, true, "joker_wild");
				}

				if(cardsCount == forceNeedCardIdx)
				{
					m_deckCardNames[0] = m_gameBoard.GetForceNeedCardNameAndSuit();
				}

				GameObject lastRemovedFromDeckCardsObj = m_removedDeckCardObjects[m_removedDeckCardObjects.Count - 1];
				m_removedDeckCardObjects.Remove(lastRemovedFromDeckCardsObj);

                // The face and shadow are hidden first; without fly animation they are turned back
                // on below, and with it the card waits for its staggered trigger.
                lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.SetActive(false);
                lastRemovedFromDeckCardsObj.transform.Find("card_shadow_root").gameObject.SetActive(false);
                
				m_deckCardObjects.Insert(0, lastRemovedFromDeckCardsObj);

				if(!addJockerToDeck)
				{
					lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
				}
				else
				{
					lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit("joker_wild");
				}

				lastRemovedFromDeckCardsObj.transform.localPosition = m_deckCardsStartPos;

				DeckCard deckCardScript = lastRemovedFromDeckCardsObj.GetComponent<DeckCard>();
				// Resets the flags left from the object's last use, so opening it later updates
				// the upper card's face as a normal card.
				deckCardScript.m_undoCard = false;
				deckCardScript.m_needChangeUpperCardImageThenOpenFromDeck = true;
				deckCardScript.m_wasTakedCardFromGameBoardThenThisCardTurnFromDeckToUpper = false;

				if(needFlyAnim)
				{
					// Staggers the fly-in triggers 0.15 s apart, starting at 0.16 s for the first
					// card.
					LeanTween.delayedCall(0.01f + (i * 0.15f), delegate()
						{
							lastRemovedFromDeckCardsObj.GetComponent<Animator>().SetTrigger("deckCardAdditionalTrigger");
						});
				}
				else
				{
					lastRemovedFromDeckCardsObj.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
                    lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.SetActive(true);
                    lastRemovedFromDeckCardsObj.transform.Find("card_shadow_root").gameObject.SetActive(true);
				}
			}
			else
			{
				// An empty pool adds no card for this step, so the name and object lists stay in
				// step.
				CommonFunctions.myassert(false, string.Empty);
			}
		}
		HideEndHandImage();

		// Shows the end-combo bubble again when the active combo has reached the board's combo
		// start length.
		if(m_gameBoard.m_aciveComboLenght >= Globals.gComboStartCardsCount)
		{
			ShowEndComboImage();
		}

		SetDeckCardsPositions(smoothChangeCardsPos);
		UpdateDeckCardsColor();
	}
	
	/// <summary>
	/// Only index 0 gets full colour; every other pile card is shown in the unavailable colour.
	/// </summary>
	void UpdateDeckCardsColor()
	{
		for(int c = 0; c < m_deckCardObjects.Count; c++)
		{
			DeckCard script = m_deckCardObjects[c].GetComponent<DeckCard>();
			if(c == 0)
			{
				script.SetCardImageColor(1);
			}
			else
			{
				script.SetCardImageColor(Globals.gNotAvailableCardColor);
			}
		}
	}

	/// <summary>
	/// Puts a temporary copy of the upper card, showing the current face, on its own canvas sorted
	/// one step above, and plays its closing animation. The real upper card switches at once to the
	/// card being restored. m_inMakeUndoCardFromDeck blocks opens until UndoCardFromDeckEndFly
	/// clears it.
	/// </summary>
	public void MakeUndoTakeCardFromDeck(string cardNameAndSuit)
	{
		//create temp card for animate 

		GameObject tempDeckCardObj = Instantiate(m_upperCardObj);
		tempDeckCardObj.name = "undo_card";
		tempDeckCardObj.transform.SetParent(this.gameObject.transform.parent);
		tempDeckCardObj.transform.position = m_upperCardObj.transform.position;
		tempDeckCardObj.transform.localScale = new Vector3(1,1,1);
		Canvas canvasForUndoDeckCard = tempDeckCardObj.AddComponent<Canvas>();
		canvasForUndoDeckCard.overrideSorting = true;
		canvasForUndoDeckCard.sortingLayerName = "CardsLayer";
		canvasForUndoDeckCard.sortingOrder = CommonFunctions.GetSortingOrderFromSybling(tempDeckCardObj.transform.GetSiblingIndex() + 1);
		DeckCard deckScript = tempDeckCardObj.GetComponent<DeckCard>();
		deckScript.Init(m_gameBoard, this);
		deckScript.m_cardNameAndSuit = m_upperCardNameAnSuit;
		tempDeckCardObj.GetComponent<Animator>().SetTrigger("deckCardCloseTrigger");

		m_inMakeUndoCardFromDeck = true;

		SetUpperCardNameAndSuit(cardNameAndSuit, true);
	}

	/// <summary>
	/// Destroys the temporary copy and returns the pool's last object to the front of the pile with
	/// m_undoCard set, so OpenCardFromDeck reopens it as it is. Its name is taken from the object
	/// itself; after OpenCardFromDeck the pool's last entry is the card just opened, which still
	/// carries that card's name.
	/// </summary>
	public void UndoCardFromDeckEndFly(GameObject objToMove)
	{
		Destroy(objToMove);
		m_inMakeUndoCardFromDeck = false;

        if(m_removedDeckCardObjects.Count > 0)
        {
		    GameObject lastRemovedFromDeckCardsObj = m_removedDeckCardObjects[m_removedDeckCardObjects.Count - 1];
		    m_removedDeckCardObjects.Remove(lastRemovedFromDeckCardsObj);
            lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.SetActive(true);
            lastRemovedFromDeckCardsObj.transform.Find("card_shadow_root").gameObject.SetActive(true);
		    lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit("card_closed");
		    lastRemovedFromDeckCardsObj.transform.localPosition = m_deckCardsStartPos;
		    DeckCard deckCardScript = lastRemovedFromDeckCardsObj.GetComponent<DeckCard>();
		    deckCardScript.m_undoCard = true;
		    deckCardScript.m_needChangeUpperCardImageThenOpenFromDeck = true;
		    deckCardScript.m_wasTakedCardFromGameBoardThenThisCardTurnFromDeckToUpper = false;

		    m_deckCardNames.Insert(0, deckCardScript.m_cardNameAndSuit);

		    m_deckCardObjects.Insert(0, lastRemovedFromDeckCardsObj);

		    // A returned joker shows its joker face instead of the closed back.
		    if(deckCardScript.m_cardNameAndSuit == "joker_wild")
		    {
			    lastRemovedFromDeckCardsObj.transform.Find("card_image").gameObject.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit("joker_wild");
		    }
        }
        else
        {
            // With an empty pool nothing is returned, though the undo flag is still cleared.
            CommonFunctions.myassert(false, string.Empty);
        }

		HideEndHandImage();
		SetDeckCardsPositions(true);
	}
    
	/// <summary>
	/// Returns false only when the pile is empty and no star cards are flying to the deck. In every
	/// other case it returns true, and clickWasIgnored tells whether the click was refused because
	/// an open or undo was in progress or because star cards were still coming.
	/// </summary>
	public bool OpenCardFromDeck(bool forceNeedCanPlayCard, out bool clickWasIgnored)
	{
		clickWasIgnored = false;

        if(m_activeDeckCardOnOpenProcces != null)
        {
            clickWasIgnored = true;
            return true;
        }

        if(m_inMakeUndoCardFromDeck)
        {
            clickWasIgnored = true;
            return true;
        }

		if(m_deckCardNames.Count == 0)
		{
            if(m_gameBoard.m_starsPanel.m_flyedToDeckFromStartCardsCount > 0)
            {
                clickWasIgnored = true;
                return true;
            }
			return false;
		}

		if(m_deckCardNames.Count != m_deckCardObjects.Count)
		{
			CommonFunctions.myassert(false, string.Empty);
		}

		// Cards still flying in are placed just before the opening card in the hierarchy and
		// flagged, so their landing does not overwrite the new face.
		int newCardSibling = m_deckCardObjects[0].transform.GetSiblingIndex();
		for(int idx = 0; idx < m_flayedToDeckCards.Count; idx++)
		{
			m_flayedToDeckCards[idx].transform.SetSiblingIndex(newCardSibling - 1);
            m_flayedToDeckCards[idx].m_wasOpenCardFromDeckInFlyProcess = true;
		}

		string newCardNameAndSuit = m_deckCardNames[0];
		m_deckCardNames.RemoveAt(0);
		GameObject deckCardObj = m_deckCardObjects[0];
		bool isUndoCard = deckCardObj.GetComponent<DeckCard>().m_undoCard;

		// Undo cards keep their exact name. Other cards are redrawn while their rank equals the
		// current upper rank, so the same rank never opens twice in a row. With
		// forceNeedCanPlayCard, a draw that no board card can be played on is replaced with the
		// forced card.
		if(!isUndoCard)
		{
			while(CommonFunctions.GetCardNameByNameAndSuit(newCardNameAndSuit) == m_upperCardName)
			{
				newCardNameAndSuit = m_gameBoard.GetRandomCardNameAndSuit();
			}

			if(forceNeedCanPlayCard)
			{
				List<Card> nextPlayCards = m_gameBoard.GetPossibleTurnCards(newCardNameAndSuit);
				if(nextPlayCards.Count == 0)
				{
					newCardNameAndSuit = m_gameBoard.GetForceNeedCardNameAndSuit();
				}
			}

			// During the tutorial on backdrop 1 and board 1, the draw is fixed to 9_clubs, or to
			// ace_clubs if only that one is playable.
			if((Globals.gMapBackdId == 1) && (Globals.gGameBoardId == 1) && ((bool)Globals.gGameApp.GetDialog(DialogTypes.TUTORIAL_DIALOG)))
			{
				if(m_gameBoard.GetPossibleTurnCards("9_clubs").Count > 0)
				{
					newCardNameAndSuit = "9_clubs";
				}
				else if(m_gameBoard.GetPossibleTurnCards("ace_clubs").Count > 0)
				{
					newCardNameAndSuit = "ace_clubs";
				}
				else
				{
					CommonFunctions.myassert(false, string.Empty);
				}
			}
		}

		DeckCard newUpperDeckCardScript = deckCardObj.GetComponent<DeckCard>();
		m_activeDeckCardOnOpenProcces = newUpperDeckCardScript;
		newUpperDeckCardScript.m_cardNameAndSuit = newCardNameAndSuit;
		deckCardObj.GetComponent<Animator>().SetTrigger("deckCardOpenTrigger");
		// Re-spacing happens while card 0 is still in the list, which is why zeroCardRemoved is
		// passed; only afterwards is the object moved to the pool.
		SetDeckCardsPositions(true, true);

		bool removeRes = m_deckCardObjects.Remove(deckCardObj);
		CommonFunctions.myassert(removeRes, string.Empty);
		m_removedDeckCardObjects.Add(deckCardObj);

		UpdateDeckCardsColor();

		// The old upper card is pushed onto the history and the new name is set without changing
		// the image; CardFromDeckOpened later shows the face.
		m_underUpperCardNames.Add(m_upperCardNameAnSuit);
		SetUpperCardNameAndSuit(newCardNameAndSuit, false);

		return true;
	}

	/// <summary>
	/// Keeps the three copies of the upper card in step: the stored name and suit, the DeckCard's
	/// name, and the plain name. applayToImage false defers the sprite.
	/// </summary>
	public void SetUpperCardNameAndSuit(string newCardNameAndSuit, bool applayToImage = true)
	{
		m_upperCardNameAnSuit = newCardNameAndSuit;
		m_upperCardObj.GetComponent<DeckCard>().m_cardNameAndSuit = m_upperCardNameAnSuit;
		m_upperCardName = CommonFunctions.GetCardNameByNameAndSuit(newCardNameAndSuit);
		if(applayToImage)
		{
			m_upperCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit(newCardNameAndSuit);
		}
	}
    

	/// <summary>
	/// Finishes an open: cards in flight return to the upper card's sibling slot, and the opened
	/// pile object is hidden. The face changes normally, but if a board card began flying in during
	/// the open, CardStartFlyToDeck cleared the first flag and set the second. In that case the
	/// image changes only while cards are still flying, and the stored name is left as the flying
	/// card's.
	/// </summary>
	public void CardFromDeckOpened(GameObject cardFromDeck, string newCardNameAndSuit)
	{
		int upperDeckCardSibling = m_upperCardObj.transform.GetSiblingIndex();
		for(int idx = 0; idx < m_flayedToDeckCards.Count; idx++)
		{
			m_flayedToDeckCards[idx].transform.SetSiblingIndex(upperDeckCardSibling);
		}
		m_upperCardObj.SetActive(true);
		cardFromDeck.GetComponent<Animator>().SetTrigger("deckCardStayClosedTrigger");
        cardFromDeck.transform.Find("card_image").gameObject.SetActive(false);
        cardFromDeck.transform.Find("card_shadow_root").gameObject.SetActive(false);

		DeckCard deckCardScript = cardFromDeck.GetComponent<DeckCard>();
		if(deckCardScript.m_needChangeUpperCardImageThenOpenFromDeck)
		{
			SetUpperCardNameAndSuit(newCardNameAndSuit, true);
		}
		else if(deckCardScript.m_wasTakedCardFromGameBoardThenThisCardTurnFromDeckToUpper)
		{
			if(m_flayedToDeckCards.Count > 0)
			{
				m_upperCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit(newCardNameAndSuit);
			}
		}

		// Clearing this lets the next open through and restarts Update's frame count.
		m_activeDeckCardOnOpenProcces = null;
	}

	/// <summary>
	/// A copy of the upper card flies to the locker card at 1400 units per second; 700 units take
	/// 0.5 s. If a board card is still flying in, its flight is cut short: the copy starts from
	/// that card's position, angle and face, and the card is completed without changing the deck
	/// sprite. The upper card is then restored from the history, or, when the history is empty,
	/// hidden while the next card opens from the pile.
	/// </summary>
	public void DeckCardStartFlyToCardWithAttachedLocker(Card card)
	{
		Vector3 ownerCardPos = m_upperCardObj.transform.position;
		Vector3 attachedCardPos = card.transform.position;
		float pathLen = (ownerCardPos - attachedCardPos).magnitude;
		float moveTime = pathLen / 1400;

		GameObject objToFly = Instantiate(m_upperCardObj);
		objToFly.transform.SetParent(m_gameBoard.m_cardsLayer.transform);
		objToFly.transform.position = m_upperCardObj.transform.position;
		objToFly.transform.localScale = new Vector3(1,1,1);

		bool oldObjExist = false;
		if(m_flayedToDeckCards.Count > 0)
		{
			oldObjExist = true;
			GameObject oldMoveCardObj = m_flayedToDeckCards[m_flayedToDeckCards.Count - 1].gameObject;
			LeanTween.cancel(oldMoveCardObj);
	    	objToFly.transform.position = oldMoveCardObj.transform.position;
			objToFly.transform.eulerAngles = oldMoveCardObj.transform.eulerAngles;
			CardFlyToDeckComplete(m_flayedToDeckCards[m_flayedToDeckCards.Count - 1], false);
			LeanTween.rotateZ(objToFly, 0, moveTime / 2);
			objToFly.transform.Find("card_image").GetComponent<Image>().sprite = oldMoveCardObj.transform.Find("card_image").GetComponent<Image>().sprite;
		}

		Canvas objCanvas = objToFly.AddComponent<Canvas>();
		objCanvas.overrideSorting = true;
		objCanvas.sortingOrder = CommonFunctions.GetSortingOrderFromSybling(objToFly.transform.GetSiblingIndex());
		objCanvas.sortingLayerName = "CardsLayer";

		m_flyedToCardsWithAttachedLockers.Add(objToFly);

		CardsLocker lockerScript = card.AttachedLocker;
		//if it have crab can break
		if(lockerScript != null)
		{
			if(lockerScript.m_name == "crab")
			{
				// A crab that is walking is hurried along: its delay is capped at 0.1 s and its
				// time is set so it ends about 0.1 s from now.
				if(lockerScript.m_walkingCrabTween != null)
				{
					if(lockerScript.m_walkingCrabTween.delay > 0.1f)
					{
						lockerScript.m_walkingCrabTween.delay = 0.1f;
					}
					lockerScript.m_walkingCrabTween.setTime(lockerScript.m_walkingCrabTween.passed + 0.1f);
				}
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}

		LeanTween.move(objToFly, attachedCardPos, moveTime)
			.setOnComplete(delegate() 
				{
					UpperCardEndFlyOnCardWithAttachedLocker(objToFly, card);
				});

		// The target card is not treated as an upper card until shortly after the copy arrives.
		card.m_forceNotUpperCardTimeLeft = moveTime + 0.1f;


		if(!oldObjExist)
		{


			if(m_underUpperCardNames.Count > 0)
			{
				SetUpperCardNameAndSuit(m_underUpperCardNames[m_underUpperCardNames.Count - 1]);
				m_underUpperCardNames.RemoveAt(m_underUpperCardNames.Count - 1);
			}
			else
			{
				m_upperCardObj.SetActive(false);
				bool clickWasIgnored;
				OpenCardFromDeck(false, out clickWasIgnored);
			}
		}
		else
		{
			if(m_underUpperCardNames.Count > 0)
			{
				// The image is left alone because the cut-short card completed with
				// canChangeDeckSprite false, so the face was never switched to it and only the
				// name needs restoring.
				SetUpperCardNameAndSuit(m_underUpperCardNames[m_underUpperCardNames.Count - 1], false);
				m_underUpperCardNames.RemoveAt(m_underUpperCardNames.Count - 1);
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}
		}
	}

	/// <summary>
	/// Explodes up to three distinct pile cards: the first, the last and the middle (Count / 2).
	/// For example, 5 cards give 0, 4 and 2; 2 cards give 0 and 1; 1 card gives 0; an empty pile
	/// gives none. Their names and objects leave the lists at once, without returning to the pool.
	/// The animations are staggered 0.15 s apart and the objects are deactivated after 2 s.
	/// </summary>
	public void MakeExplodingBarrelAction()
	{
		List<int> selectedCardsIdxs = new List<int>();

		int firstCardIdx = 0;
		int lastCardIdx = m_deckCardObjects.Count - 1;
		int centralCardIdx = m_deckCardObjects.Count / 2;

		if(firstCardIdx >= 0 && firstCardIdx < m_deckCardObjects.Count && !selectedCardsIdxs.Contains(firstCardIdx))
		{
			selectedCardsIdxs.Add(firstCardIdx);
		}
		if(lastCardIdx >= 0 && lastCardIdx < m_deckCardObjects.Count && !selectedCardsIdxs.Contains(lastCardIdx))
		{
			selectedCardsIdxs.Add(lastCardIdx);
		}
		if(centralCardIdx >= 0 && centralCardIdx < m_deckCardObjects.Count && !selectedCardsIdxs.Contains(centralCardIdx))
		{
			selectedCardsIdxs.Add(centralCardIdx);
		}

		int explodedCount = 0;
		List<string> removedNames = new List<string>();
		List<GameObject> removedObjects = new List<GameObject>();
		while(selectedCardsIdxs.Count > explodedCount)
		{
			int idx = selectedCardsIdxs[explodedCount];
			explodedCount++;
			GameObject deckCardObj = m_deckCardObjects[idx];

			// The trigger names run "deckCardBarrelExplosion1" to "3" in selection order, because
			// the counter is incremented before use.
			string animName = "deckCardBarrelExplosion" + explodedCount;

			LeanTween.delayedCall(explodedCount * 0.15f, delegate()
				{
					deckCardObj.GetComponent<Animator>().SetTrigger(animName);
				});

			LeanTween.delayedCall(2.0f, delegate()
				{
					deckCardObj.SetActive(false);
				});

			removedNames.Add(m_deckCardNames[idx]);
			removedObjects.Add(deckCardObj);
		}

		while(removedNames.Count > 0)
		{
			// Each index is looked up again by object, because every removal shifts the later
			// indices.
			m_deckCardNames.RemoveAt(m_deckCardObjects.IndexOf(removedObjects[0]));
			m_deckCardObjects.Remove(removedObjects[0]);

			removedNames.RemoveAt(0);
			removedObjects.RemoveAt(0);
		}

		LeanTween.delayedCall(explodedCount * 0.15f, delegate()
			{
				UpdateDeckCardsColor();
				SetDeckCardsPositions(true);
			});

        // An emptied pile with no star cards on their way brings up the end-hand hint.
        if((GetCardsInDeckLeftCount() == 0) && (m_gameBoard.m_starsPanel.m_flyedToDeckFromStartCardsCount <= 0))
        {
            ShowEndHandImage();
            HideEndComboImage(false);
        }
	}

	/// <summary>
	/// Runs when the upper card copy reaches a locker card. It plays the locker's removal animation
	/// on the copy, destroys the copy 3 s later and blocks undo for 1.5 s. Each locker then behaves
	/// by its name: swamp and flower-bee lockers are removed at once; spices lockers lose one
	/// health and are removed only at zero; a crab moves to another open upper card while it still
	/// has health and otherwise is removed after 0.35 s. All other lockers are removed after 1 s.
	/// </summary>
	void UpperCardEndFlyOnCardWithAttachedLocker(GameObject flyObj, Card cardWithLocker)
	{
		if(m_flyedToCardsWithAttachedLockers.Contains(flyObj))
		{
			m_flyedToCardsWithAttachedLockers.Remove(flyObj);
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}

		float enableCollDelay = 1.0f;
		cardWithLocker.m_forceNotUpperCardTimeLeft =  enableCollDelay + 0.1f;

		CardsLocker locker = cardWithLocker.AttachedLocker;

		string lockerRemoveAnimName = locker.m_name + "_remove_anim";
		// The spices animation name is chosen before health is decremented, so a locker on its
		// last point gets the "_1" variant.
		if(locker.m_name == "spices_card")
		{
			if(locker.m_health == 1)
			{
				lockerRemoveAnimName += "_1";
			}
		}
		flyObj.GetComponent<Animator>().SetTrigger(lockerRemoveAnimName);
		LeanTween.delayedCall(enableCollDelay + 2.0f, delegate()
		{
			Destroy(flyObj);
		});

		m_gameBoard.m_ignoreUndoTimeLeft = enableCollDelay + 0.5f;

		bool canRemoveLocker = true;
		if(locker.m_name == "swamp_card")
		{
			enableCollDelay = 0;
			SoundsManager.Instance.PlaySound("swamp_card_action");
		}
		else if(locker.m_name == "flower_bee_card")
		{
			enableCollDelay = 0;
			SoundsManager.Instance.PlaySound("swamp_card_action");
		}
		else if(locker.m_name == "spices_card")
		{
			if(locker.m_health == 2)
			{
				locker.GetComponent<Animator>().SetTrigger("spices_remove_1");
			}
			else if(locker.m_health == 1)
			{
				locker.GetComponent<Animator>().SetTrigger("spices_remove_2");
			}
			locker.m_health--;
			if(locker.m_health > 0)
			{
				canRemoveLocker = false;
			}
		}
		else if(locker.m_name == "crab")
		{
			enableCollDelay = 0.35f;
			List<Card> upperCardsArr = new List<Card>();

			//Check hand and locker(if have lockes Peacock that no need assign crab to cards)
			List<Card> avoidPeacockcards = new List<Card>();

			if(locker.m_health > 0)
			{
				// Crab targets must be free of lockers and bombs, upper, and opened or opening.
				// Cards more than 280 units from every peacock locker are preferred, but if none
				// qualify, all targets are kept.
				for(int c = 0; c < m_gameBoard.m_cards.Count; c++)
				{
					if(m_gameBoard.m_cards[c].AttachedLocker != null || m_gameBoard.m_cards[c].AttachedBombOrRocket != null)
					{
						continue;
					}
					if(!m_gameBoard.IsUpperCard(m_gameBoard.m_cards[c]))
					{
						continue;
					}
					if(!m_gameBoard.m_cards[c].IsInOpendProccess() && !m_gameBoard.m_cards[c].IsOpened() )
					{
						continue;
					}

					upperCardsArr.Add(m_gameBoard.m_cards[c]);

					bool nearPeacock = false;
					for(int d = 0; d < m_gameBoard.m_cardLockers.Count; d++)
					{
						if(m_gameBoard.m_cardLockers[d].m_name != "peacock")
						{
							continue;
						}
						float dist = (m_gameBoard.m_cardLockers[d].transform.localPosition - m_gameBoard.m_cards[c].transform.localPosition).magnitude;
						if(dist <= 280) 
						{
							nearPeacock = true;
						}
					}
					if(!nearPeacock)
					{
						avoidPeacockcards.Add(m_gameBoard.m_cards[c]);
					}
				}
				if(avoidPeacockcards.Count > 0)
				{
					upperCardsArr = avoidPeacockcards;
				}
			}

			if(upperCardsArr.Count > 0)
			{
				canRemoveLocker = false;
				Card randomUpperCard = upperCardsArr[Random.Range(0, upperCardsArr.Count)];

				Card attachedCard = locker.AttachedCard;
				locker.m_objForLink.transform.SetParent(attachedCard.gameObject.transform);

                // Converts the link object's offset on the old card into a vector through the
                // target card's transform, with z flattened. The first computed shift is stored,
                // and any later one reuses it; a shift with zero x and y counts as not yet stored.
                Vector3 sinkShift = locker.m_objForLink.transform.localPosition;
                sinkShift = randomUpperCard.transform.TransformVector(sinkShift);
                sinkShift.z = 0.0f;

                if(locker.m_linkedObjectInitialShift.x == 0 && locker.m_linkedObjectInitialShift.y == 0)
                {
                    locker.m_linkedObjectInitialShift = sinkShift;
                }
                else //after undo crab
                {
                    sinkShift = locker.m_linkedObjectInitialShift;
                }

				locker.m_objForLink.transform.SetParent(locker.m_rootObjForLinkOther.transform);
				cardWithLocker.RemoveAttachedLocker();
				locker.MakeLokerOverAllCards();

				locker.m_needSetPosFromCard = false;
				locker.m_needSetScaleFromCard = false;
				locker.m_needSetAnglesFromCard = false;
				randomUpperCard.AttachLocker(locker);

				Animator crabAnimator = locker.GetComponent<Animator>();
				Vector3 randomUpperCardDir = (randomUpperCard.transform.localPosition - locker.gameObject.transform.localPosition);
				float pathLen = randomUpperCardDir.magnitude;
				// The crab walks at 500 units per second but takes at least 0.4 s; 100 units would
				// give 0.2 s and become 0.4 s.
				float walkTime = pathLen / 500;
				if(walkTime < 0.4f)
				{
					walkTime = 0.4f;
				}

				// This runs after m_health-- below, so an entry health of 2 plays break_1 and an
				// entry health of 1 plays break_2. The link object moves above the cards to the
				// target's position plus the stored shift, scaled by the cards layer scale.
				LeanTween.delayedCall(0.5f, delegate()
				{
					crabAnimator.SetTrigger("break");
					locker.m_objForLink.transform.SetParent(m_gameBoard.m_overCardsAndHudLayer.transform);
                    Vector3 pos = (randomUpperCard.transform.localPosition + sinkShift) * m_gameBoard.m_cardsLayerScale;
					LeanTween.moveLocal(locker.m_objForLink.gameObject, pos, walkTime * 0.5f).setDelay(0.33f);
					if(locker.m_health == 1)
					{
						locker.m_objForLink.GetComponent<Animator>().SetTrigger("break_1");
					}
					else if(locker.m_health == 0)
					{
						locker.m_objForLink.GetComponent<Animator>().SetTrigger("break_2");
					}
				});

				// The walk animation depends on both the way the crab faces (the sign of its x
				// scale) and the direction of travel.
				string walkTriggerName = "walk";
				if(locker.transform.localScale.x > 0)
				{
					if(randomUpperCardDir.x > 0)
					{
						walkTriggerName = "walk_back";
					}
				}
				else
				{
					if(randomUpperCardDir.x < 0)
					{
						walkTriggerName = "walk_back";
					}
				}

				locker.DisablePhisicsForRaycast();
				// The walk starts after 1.5 s and its handle is stored so
				// DeckCardStartFlyToCardWithAttachedLocker can hurry it. On arrival the crab
				// follows its new card again, and the link object snaps back under its root after
				// 1.1 s divided by the tween speed.
				locker.m_walkingCrabTween = LeanTween.moveLocal(locker.gameObject, randomUpperCard.transform.localPosition, walkTime).setDelay(1.5f).setOnStart(delegate()
				{
					crabAnimator.SetTrigger(walkTriggerName);
				}).setOnComplete(delegate()
				{
					locker.EnablePhisicsForRaycast();
					float speedMultipler = 1.0f;
					if(locker.m_walkingCrabTween != null)
					{
						speedMultipler = locker.m_walkingCrabTween.speed;
						locker.m_walkingCrabTween = null;
					}
					locker.m_needSetPosFromCard = true;
					locker.m_needSetScaleFromCard = true;
					locker.m_needSetAnglesFromCard = true;
					crabAnimator.SetTrigger("put_sink");
					LeanTween.delayedCall(1.1f / speedMultipler, delegate()
					{
						locker.m_objForLink.transform.SetParent(locker.m_rootObjForLinkOther.transform);
						LeanTween.moveLocal(locker.m_objForLink, new Vector3(0,0,0), 0.2f);
						LeanTween.rotateLocal(locker.m_objForLink, new Vector3(0,0,0), 0.2f);
						locker.m_objForLink.transform.localScale = new Vector3(1, 1, 0);// #SINK_STRANGE_SCALE_CHANGE
                    }); 
                });

				locker.m_health--;
			}
		}

		// Lockers that did not survive are detached after the per-type delay: 1 s by default, 0
		// for swamp and flower-bee, 0.35 s for a crab.
		if(canRemoveLocker)
		{
			LeanTween.delayedCall(enableCollDelay, delegate()
				{
					m_gameBoard.RemoveLockerFromCard(cardWithLocker);
				});
		}
	}

	public void ApplayGameSpeedMultipler()
	{
		// Only pile objects get the new speed; pooled objects and the upper card are not touched
		// here.
		for(int c = 0; c < m_deckCardObjects.Count; c++)
		{
			m_deckCardObjects[c].GetComponent<Animator>().speed = Globals.gGamePlaySpeedMult;
		}
	}

	/// <summary>
	/// Flies a board card onto the upper card. Flight time is distance over 1300 units per second
	/// times the layer scale, but at least 0.8 s, then divided by the game speed. With scale 1 and
	/// speed 1, 1950 units take 1.5 s and 600 units take 0.8 s. A new card always lands at least
	/// 0.1 s after the previous one. The upper name switches at once, while the face changes only
	/// on landing.
	/// </summary>
	public void CardStartFlyToDeck(Card card)
	{
		card.SetOverrideSorting(false);

		Vector3 endFlyPos = m_upperCardObj.transform.position;
		Vector3 startFlyPos = card.transform.position;
		endFlyPos.z = startFlyPos.z; //was void "Sprite Renderer" in inspector, i think after hirarchy move, it created void objects
		card.transform.position = startFlyPos;
		float pathLen = (endFlyPos - startFlyPos).magnitude;
		float moveTime = pathLen / (1300.0f * m_gameBoard.m_cardsLayerScale);
		if(moveTime < 0.8f)
		{
			moveTime = 0.8f;
		}
		moveTime /= Globals.gGamePlaySpeedMult;

		card.transform.SetParent(this.gameObject.transform);
		// Made the deck's last child, so the flying card draws over the pile.
		card.transform.SetSiblingIndex(this.gameObject.transform.childCount);

		if(m_flayedToDeckCards.Count > 0)
		{
			if(moveTime < (m_flayedToDeckCards[m_flayedToDeckCards.Count - 1].m_flyToDeckTimeLeft + 0.1f))
			{
				moveTime = m_flayedToDeckCards[m_flayedToDeckCards.Count - 1].m_flyToDeckTimeLeft + 0.1f;
			}
		}

		card.m_flyToDeckTimeLeft = moveTime;
		card.DisablePhisicsForRaycast();

		//make curve path move
		Vector3 position = card.gameObject.transform.position;
		// Points horizontally toward x = 0 with y forced to 1, so the middle point of the path
		// bows upward and toward the centre, 200 scaled units away. A middle point that would
		// cross the centre line is clamped to x = 0.
		Vector3 randomDir = new Vector3(-position.x, 0.0f, position.z);
		randomDir = randomDir.normalized;
		randomDir.y = 1.0f;

		Vector3 moveDir = position + randomDir * 200 * m_gameBoard.m_cardsLayerScale;
		if(position.x <= 0.0f && moveDir.x > 0.0f || position.x >= 0.0f && moveDir.x < 0.0f)
		{
			moveDir.x = 0.0f;
		}
		Vector3[] path = new Vector3[] {
			position,
			moveDir,
			moveDir,
			endFlyPos
		};

		LeanTween.move(card.gameObject, path, moveTime).setEase(LeanTweenType.easeInSine).setOnUpdate(delegate(Vector3 val)
		{
			// Counts the remaining flight time down each frame, so the next card can space its
			// landing after this one.
			card.m_flyToDeckTimeLeft -= Time.deltaTime;
		},null).setOnComplete(delegate() 
		{
			CardFlyToDeckComplete(card);
		});


		//make tween with rotate local before moveDir
		float angleAddDir = -1.0f;
		// Cards right of centre spin one way and cards left of centre the other. Each half turns
		// 180 degrees over 0.85 * moveTime / 2, so the full turn ends at 85% of the flight.
		if(position.x > 0.0f)
		{
			angleAddDir = 1.0f;
		}
		//rotation by yaw

		Vector3 card_eulerAngles = card.transform.eulerAngles;
		// Maps the start angle into -180..180, so easing it to 0 takes the short way.
		if(card_eulerAngles.z > 180.0f)
		{
			card_eulerAngles.z = -(360.0f - card_eulerAngles.z);
		}

		{
			LeanTween.value(card.gameObject, 0, 1, 0.85f * moveTime / 2).setEase(LeanTweenType.linear).setOnUpdate(delegate(float value)
			{
				float angleToAdd = angleAddDir * 180 * value + Mathf.Lerp(card_eulerAngles.z, 0, value);
				card.transform.eulerAngles = new Vector3(card_eulerAngles.x, card_eulerAngles.y, angleToAdd);
			}).setOnComplete(delegate()
			{
				LTDescr descr = LeanTween.value(card.gameObject, 0, 1, 0.85f * moveTime / 2).setEase(LeanTweenType.linear).setOnUpdate(delegate(float value)
				{
					float angleToAdd = 180 * angleAddDir + angleAddDir * 180 * value;
					card.transform.eulerAngles = new Vector3(card_eulerAngles.x, card_eulerAngles.y, angleToAdd);
				});
				descr.updateNow(); //need for fly to bigger and smooth scale anim
			});
		}

		{
			LeanTween.scale(card.gameObject, new Vector3(1.2f, 1.2f, 1.2f), 0.85f * moveTime / 2).setEase(LeanTweenType.linear).setOnComplete(delegate()
			{
				LeanTween.scale(card.gameObject, new Vector3(1.0f, 1.0f, 1.0f), 0.85f * moveTime / 2).setEase(LeanTweenType.linear);
			});
		}
		// The shadow pulses to 1.2 and back on the same timing as the card.
		LeanTween.scale(card.m_cardShadowRootObj, new Vector3(1.2f, 1.2f, 1.2f), 0.85f * moveTime / 2).setEase(LeanTweenType.linear).setOnComplete(delegate()
		{
			LeanTween.scale(card.m_cardShadowRootObj, new Vector3(1.0f, 1.0f, 1.0f), 0.85f * moveTime / 2).setEase(LeanTweenType.linear);
		});

		m_underUpperCardNames.Add(m_upperCardNameAnSuit);
		m_upperCardName = card.m_name;
		m_upperCardNameAnSuit = card.m_name + "_" + card.m_suit;
		m_flayedToDeckCards.Add(card);

		// An open that is in progress must not overwrite the face with the pile card, so its
		// DeckCard is told that a board card arrived during it.
		if(m_activeDeckCardOnOpenProcces != null)
		{
			m_activeDeckCardOnOpenProcces.m_needChangeUpperCardImageThenOpenFromDeck = false;
			m_activeDeckCardOnOpenProcces.m_wasTakedCardFromGameBoardThenThisCardTurnFromDeckToUpper = true;
		}
	}

	/// <summary>
	/// Lands a flying card. It moves back to the cards layer just above the deck, leaves the flight
	/// list and is deactivated. The deck face changes to it unless an open started during its
	/// flight; in that case the face still changes if an open is in progress now.
	/// canChangeDeckSprite false skips the face change entirely.
	/// </summary>
	void CardFlyToDeckComplete(Card card, bool canChangeDeckSprite = true)
	{
		card.transform.SetParent(m_gameBoard.m_cardsLayer.transform);
		card.transform.SetSiblingIndex(this.gameObject.transform.GetSiblingIndex() + 1);
		bool removed = m_flayedToDeckCards.Remove(card);
		CommonFunctions.myassert(removed, string.Empty);

		if(canChangeDeckSprite)
		{
            if(!card.m_wasOpenCardFromDeckInFlyProcess)
            {
			    m_upperCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit(card.m_name + "_" + card.m_suit);
            }
            else if(m_activeDeckCardOnOpenProcces != null) //check if some new flayedToDeckCards was generated by task complete
            {
                m_upperCardImage.sprite = Globals.gGameApp.GetCarImageByNameAndSuit(card.m_name + "_" + card.m_suit);
            }
		}

		card.gameObject.SetActive(false);
	}
}
