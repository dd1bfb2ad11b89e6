/*
 * A Unity card on the game board. It holds the card's name and suit and whether it is open or
 * closed, and it can carry one locker and one bomb or rocket. Init must run first: it stores the
 * board and looks up the colliders, the child image objects, the Animator and the Canvas that the
 * other methods use. Open(false) shows the face at once. Open(true) only sets an in-progress flag
 * and starts the animation; OpenCardAnimFinished later marks the card opened and notifies the
 * board. Update counts down timers and watches for a stuck open. LateUpdate copies the card
 * image's transform onto the attached objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;


public class Card : MonoBehaviour
{
	/// <summary>
	/// Set only by Init. Locker removal, random card picks, sounds and win checks all go through
	/// it, so calling those paths before Init fails.
	/// </summary>
	private GameBoard m_gameBoard;

	public GameObject m_cardImageObj;
	public GameObject m_cardShadowRootObj;
	/// <summary>
	/// An Animator trigger held back until no open is in progress. Update fires it once and then
	/// clears it.
	/// </summary>
	public string m_needAnimTriggerAfterOpenAnim = null;
	public Canvas m_canvas = null;
	public bool m_removeLockerProcessStarted = false;

	public bool m_wasOpenCardFromDeckInFlyProcess = false;
	public float m_flyToDeckTimeLeft = 0;


	/// <summary>
	/// Init fills both colliders from the object's BoxCollider2D components and makes sure this one
	/// is the wider of the two.
	/// </summary>
	public BoxCollider2D m_boxCollider = null;
	public BoxCollider2D m_boxColliderSmall = null;

	public Vector3 m_posFromXml = new Vector3(0.0F, 0.0F, 0.0F);
	public Vector3 m_anglesFromXml = new Vector3(0.0F, 0.0F, 0.0F);

	Animator m_animator;

	public string m_name = string.Empty;
	public string m_suit = string.Empty;

	/// <summary>
	/// m_opened means the face is shown. m_inOpenProccess covers the time between Open(true) and
	/// OpenCardAnimFinished, and the two are not set together.
	/// </summary>
	bool m_opened = false;
	bool m_inOpenProccess = false;
	/// <summary>
	/// Open time counted by Update, used to detect an open that never finishes.
	/// </summary>
	float m_inOpenProccessTime = 0.0f;

	/// <summary>
	/// Seconds left, counted down by Update. The leaf, lava and key-locker paths raise it.
	/// </summary>
	public float m_forceNotUpperCardTimeLeft = 0;

	/// <summary>
	/// The grey level last requested, where 1 is full brightness. SetCardImageColor compares
	/// against it to skip repeated requests.
	/// </summary>
	private float m_cardImageColor = 1.0f;

	public bool m_wasOpenedByBooster = false;

	/// <summary>
	/// The tween that is running, kept so that a new color request can cancel it.
	/// </summary>
	LTDescr m_changeCardColorTween = null;

	public bool m_forceClosedOnStartBoard = false;

	/// <summary>
	/// The sprite name for the closed face. random_card_key switches it to the key variant.
	/// </summary>
	private string m_closedCardImageName = "card_closed";

	CardsLocker m_attachedLocker = null;
	CardsLocker m_attachedBombOrRocket = null;

	public void Init(GameBoard gameBoard)
	{
		m_gameBoard = gameBoard;

		// Only the first two colliders are kept. Any others are ignored.
		BoxCollider2D[] boxColliders = GetComponents<BoxCollider2D>();
		for (int i = 0; i < boxColliders.Length; ++i)
		{
			if (m_boxCollider == null)
			{
				m_boxCollider = boxColliders[i];
			}
			else if (m_boxColliderSmall == null)
			{
				m_boxColliderSmall = boxColliders[i];
			}
		}

		if (m_boxCollider && m_boxColliderSmall)
		{
			// Swaps the two so that the wider one is m_boxCollider. For example, widths 0.6 and
			// 1.0 found in that order end with the 1.0 collider as the main one.
			if (m_boxColliderSmall.size.x > m_boxCollider.size.x)
			{
				BoxCollider2D temp = m_boxColliderSmall;
				m_boxColliderSmall = m_boxCollider;
				m_boxCollider = temp;
			}
		}
		else
		{
			// Fewer than two colliders asserts, but Init carries on.
			CommonFunctions.myassert(false);
		}

		m_cardImageObj = transform.Find("card_image").gameObject;
		m_cardShadowRootObj = transform.Find("card_shadow_root").gameObject;

		m_animator = gameObject.GetComponent<Animator>();

		m_canvas = gameObject.GetComponent<Canvas>();
	}

	void Awake()
	{
	}

	public void SetCardImageColor(float color, bool smooth = true)
	{
		// An unchanged value returns early, so the attached objects are not re-tinted either.
		if (m_cardImageColor == color)
			return;

		if (m_attachedBombOrRocket != null)
		{
			m_attachedBombOrRocket.SetLockerImageColor(color, smooth);
		}
		if (m_attachedLocker != null)
		{
			// The locker is only tinted when it can be removed by an upper deck card or lets its
			// card fly to the deck.
			if(m_attachedLocker.IsCanBeRemovedByUpperCardFromDeck() || m_attachedLocker.IsLockedCardCanFlyToDeck())
			{
				m_attachedLocker.SetLockerImageColor(color, smooth);
			}
		}

		// Cancels the previous tween so that two tweens do not write the same Image.
		if (m_changeCardColorTween != null) {
			LeanTween.cancel (m_changeCardColorTween.id);
			m_changeCardColorTween = null;
		}

		// The new tween starts from the previous target, not from the value shown partway through
		// a tween.
		float oldColor = m_cardImageColor;
		m_cardImageColor = color;
		if (smooth == false) {
			// Equal RGB values give a grey tint with full alpha.
			m_cardImageObj.GetComponent<Image> ().color = new Color (color, color, color, 1.0f);
		} else {

			m_changeCardColorTween = LeanTween.value (oldColor, color, 0.5f).setOnUpdate (
				(valueNow) =>
				{
					// Guards against the image object having been destroyed before the 0.5-second
					// tween ends.
					if (m_cardImageObj != null)
						m_cardImageObj.GetComponent<Image> ().color = new Color(valueNow, valueNow, valueNow, 1.0f);
				}).setOnComplete (
				()=>
				{
					m_changeCardColorTween = null;
				}
			);
		}
	}

	public void SetOverrideSorting(bool overrideSorting)
	{
		if(m_canvas != null)
		{
			m_canvas.overrideSorting = overrideSorting;
		}
		else
		{
			CommonFunctions.myassert(false);
		}
	}

	public void SetRenderOrderBySybling()
	{
		if (m_canvas != null)
		{
			// The sort order is derived from the sibling index, so it follows hierarchy order.
			m_canvas.sortingOrder = CommonFunctions.GetSortingOrderFromSybling(transform.GetSiblingIndex());
		}
		else
		{
			CommonFunctions.myassert(false);
		}
	}

	//-----------------------------------------------------------------------
	public CardsLocker AttachedBombOrRocket
	{
		get {
			return m_attachedBombOrRocket;
		}
	}

	public CardsLocker AttachedLocker
	{
		get {
			return m_attachedLocker;
		}
	}

	//------------------------------------------
	public void StartRemoveSnowFromCard()
	{
		CardsLocker snowCard = AttachedLocker;
		// Acts only on a snow locker. Any other locker, or none, does nothing.
		if(snowCard && snowCard.m_name == "snow_card")
		{
			GameObject snowCardParticlesPrefab = Resources.Load<GameObject> ("Prefabs/particles/snow_card_pt");
			// The board removes the locker after 0.3 s while the particles, parented to the card,
			// keep playing.
			LeanTween.delayedCall (0.3f, () => {
				m_gameBoard.RemoveLockerFromCard (this);
			});

			GameObject snowCardParticles = Instantiate (snowCardParticlesPrefab);
			snowCardParticles.transform.SetParent (transform);
			snowCardParticles.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			snowCardParticles.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			snowCardParticles.transform.eulerAngles = transform.eulerAngles;

			// Matches the particle size to the card layer's scale.
			CommonFunctions.ApplayScaleToPSObjects (snowCardParticles, m_gameBoard.m_cardsLayerScale);

			// The particle object is destroyed after 4.5 s, independent of the locker removal.
			LeanTween.delayedCall (4.5f, () => {
				Destroy(snowCardParticles);
			});
			// One above the card's canvas order, so the particles draw over the card.
			snowCardParticles.GetComponent<ParticleSystemRenderer> ().sortingOrder = m_canvas.sortingOrder + 1;
		}
	}

	public void RemoveLeafFromCard(float delay)
	{
		CardsLocker leafCard = AttachedLocker;
		// The delete flag is set on any attached locker, even one that is not a leaf.
		if(leafCard != null)
			leafCard.m_lockerDeleteEffectShedulled = true;

		if(leafCard && leafCard.m_name == "leaf_card")
		{
			// For example, a delay of 0.5 keeps the timer running for 0.85 s. The removal below
			// always fires at 1.0 s whatever the delay.
			m_forceNotUpperCardTimeLeft = delay + 0.35f;

			LeanTween.delayedCall (1.0f, () => {
				m_gameBoard.RemoveLockerFromCard (this);
			});
		}
	}

	public void RemoveLavaFromCard()
	{
		CardsLocker lavaCard = AttachedLocker;
		if(lavaCard && lavaCard.m_name == "lava_card")
		{
			m_forceNotUpperCardTimeLeft = 0.35f;

			LeanTween.delayedCall (1.0f, () => {
				m_gameBoard.RemoveLockerFromCard (this);
			});

				
			CanvasGroup lavaCanvasGroup = lavaCard.GetComponent<CanvasGroup>();
			// Fades between 0.3 s and 1.1 s, so the fade is still running when the board removes
			// the locker at 1.0 s.
			LeanTween.alphaCanvas(lavaCanvasGroup, 0.0f, 0.8f).setDelay(0.3f);
		}
	}

	//------------------------------------------
	public void StartRemoveStoneFromCard()
	{
		CardsLocker stoneCard = AttachedLocker;
		// Same sequence as the snow removal, using the stone particle prefab.
		if(stoneCard && stoneCard.m_name == "stone_card")
		{
			GameObject stoneCardParticlesPrefab = Resources.Load<GameObject> ("Prefabs/particles/stone_card_pt");
			LeanTween.delayedCall (0.3f, () => {
				m_gameBoard.RemoveLockerFromCard (this);
			});

			GameObject stoneCardParticles = Instantiate (stoneCardParticlesPrefab);
			stoneCardParticles.transform.SetParent (transform);
			stoneCardParticles.transform.localPosition = new Vector3 (0.0f, 0.0f, 0.0f);
			stoneCardParticles.transform.localScale = new Vector3 (1.0f, 1.0f, 1.0f);
			stoneCardParticles.transform.eulerAngles = transform.eulerAngles;

			CommonFunctions.ApplayScaleToPSObjects (stoneCardParticles, m_gameBoard.m_cardsLayerScale);

			LeanTween.delayedCall (4.5f, () => {
				Destroy(stoneCardParticles);
			});
			stoneCardParticles.GetComponent<ParticleSystemRenderer> ().sortingOrder = m_canvas.sortingOrder + 1;
		}
	}

	//----------------------------------------------------------- 
	public void RemoveAttachedBombOrRocket()
	{
		m_attachedBombOrRocket = null;
	}

	public void RemoveAttachedLocker()
	{
		m_attachedLocker = null;
	}

	public void AttachBombOrRocket(CardsLocker bombOrRoket)
	{
		m_attachedBombOrRocket = bombOrRoket;
		// Expects a non-null argument. The locker is told about its card after the reference is
		// stored.
		m_attachedBombOrRocket.AttachToCard (this);
	}

	public void AttachLocker(CardsLocker locker)
	{
		// Clears the removal flag so that the new locker does not inherit a previous removal
		// state.
		m_removeLockerProcessStarted = false;
		m_attachedLocker = locker;
		m_attachedLocker.AttachToCard (this);
	}

	void Update()
	{
		if (m_forceNotUpperCardTimeLeft > 0)
		{
			m_forceNotUpperCardTimeLeft -= Time.deltaTime;
		}

		if (m_inOpenProccess)
		{
			m_inOpenProccessTime += Time.deltaTime;
			float leveTesterPlusTime = 0.0f;
			if (Globals.gLevelTesterInfo.m_active)
				leveTesterPlusTime = Time.deltaTime * 30.0f;
			// Time is divided by the game speed multiplier. At a multiplier of 2 the limit is
			// reached after 6 real seconds. The level tester adds deltaTime×30, about 0.5 s at 60
			// fps.
			if ((m_inOpenProccessTime/Globals.gGamePlaySpeedMult) > 3.0f + leveTesterPlusTime)
			{
				// Asserts, then clears the flag so the card does not stay stuck in opening.
				CommonFunctions.myassert(false);
				m_inOpenProccess = false;
			}
		}
		else
		{
			m_inOpenProccessTime = 0.0f;

			if (!string.IsNullOrEmpty(m_needAnimTriggerAfterOpenAnim))
			{
				// Fires only once the open is done, so the open animation is not cut short.
				gameObject.GetComponent<Animator>().SetTrigger(m_needAnimTriggerAfterOpenAnim);
				m_needAnimTriggerAfterOpenAnim = null;
			}
		}
	}

	//------------------ fix pos on scale -----------------
	// in card animation changed scale
	public void LateUpdate()
	{
		if (m_attachedLocker)
		{
			if (m_attachedLocker.m_needSetPosFromCard)
			{
				// Runs in LateUpdate so it picks up the image's animated position for this frame.
				m_attachedLocker.transform.position = m_cardImageObj.transform.position;
			}
			if (m_attachedLocker.m_needSetScaleFromCard)
			{
				Vector3 cardImageLocalScale = transform.localScale; // !!!!! from card. we animate card scale from BOOSTER_CARD_ANIM_ACTION_ON_BOARD_UP_DOWN
				Vector3 currentScale = m_cardImageObj.transform.localScale;
				// Abs keeps a mirrored, negative card scale from flipping the locker.
				currentScale.x *= Mathf.Abs (cardImageLocalScale.x);
				currentScale.y *= Mathf.Abs (cardImageLocalScale.y);

				// The locker also takes its level scale. For example, image 1.0 × card 0.8 × level
				// 1.2 gives 0.96. The bomb or rocket below skips this factor.
				currentScale.x *= m_attachedLocker.m_scaleFromXml.x;
				currentScale.y *= m_attachedLocker.m_scaleFromXml.y;
				m_attachedLocker.transform.localScale = currentScale;
			}
			if (m_attachedLocker.m_needSetAnglesFromCard)
			{
				m_attachedLocker.transform.eulerAngles = m_cardImageObj.transform.eulerAngles;
			}
		}

		if (m_attachedBombOrRocket)
		{
			if (m_attachedBombOrRocket.m_needSetPosFromCard)
			{
				m_attachedBombOrRocket.transform.position = m_cardImageObj.transform.position;
			}
			if (m_attachedBombOrRocket.m_needSetScaleFromCard)
			{
				Vector3 cardImageLocalScale = transform.localScale; // !!!!! from card. we animate card scale from BOOSTER_CARD_ANIM_ACTION_ON_BOARD_UP_DOWN
				Vector3 currentScale = m_cardImageObj.transform.localScale;
				currentScale.x *= Mathf.Abs (cardImageLocalScale.x);
				currentScale.y *= Mathf.Abs (cardImageLocalScale.y);
				m_attachedBombOrRocket.transform.localScale = currentScale;
			}
			if (m_attachedBombOrRocket.m_needSetAnglesFromCard)
			{
				m_attachedBombOrRocket.transform.eulerAngles = m_cardImageObj.transform.eulerAngles;
			}
		}
	}

	public void EnablePhisicsForRaycast()
	{
		if (m_boxCollider)
		{
			m_boxCollider.enabled = true;
		}
		if (m_boxColliderSmall)
		{
			m_boxColliderSmall.enabled = true;
		}
	}

	//--------------------------- different actions -------------------------
	public void DisablePhisicsForRaycast()
	{
		if (m_boxCollider)
		{
			m_boxCollider.enabled = false;
		}
		if (m_boxColliderSmall)
		{
			m_boxColliderSmall.enabled = false;
		}
	}

	public void BlowAwayFromRocket(Vector3 rocketDownPos)
	{
		// A rocket to the right of the card blows it left. Equal x blows it right.
		if (rocketDownPos.x > transform.position.x)
		{
			m_animator.SetTrigger("blowAwayLeft");
		}
		else
		{
			m_animator.SetTrigger("blowAwayRight");
		}
	}

	public void ChangeToJockerAction()
	{
		// Passing null commands takes the general branch, which resets m_opened and then opens the
		// card at once without an animation.
		SetSuitAndNameFromXml("joker_wild", null);
	}

	//-------------------------------
	public void StartMakeJockerAnim()
	{
		m_animator.SetTrigger("openToJocker");
	}

	public void BlowAwayFromRocketAnimFinished()
	{
		// Hides the card before asking the board about a win, so the check sees it gone.
		gameObject.SetActive(false);
		m_gameBoard.ChekIfNeedWinDialog(false, false);
	}

	public void ShakeMissTurn(float animDelay = 0.0f)
	{
		if (m_inOpenProccess)
			return;

		// Cards that are opening, or that carry a forge locker, do not shake.
		if (m_attachedLocker != null && m_attachedLocker.m_name == "forge_card")
			return;
		
		LeanTween.delayedCall (animDelay, () => {
			m_animator.SetTrigger("missTurnTrigger");
		});
	}

	public void StartPlayWrongCardClickAnim()
	{
		if (m_inOpenProccess)
			return;

		m_animator.SetTrigger("wrongClickTrigger");
	}

	//-------------- load from xml common card action ------------------
	public void SetSuitAndNameFromXml(string cardNameAndSuit, List<string> commands = null)
	{
		// A random identity is assigned, but the closed sprite is shown and the card stays closed.
		if (cardNameAndSuit == "random_card")
		{
			m_opened = false;
			string randCardName = m_gameBoard.GetRandomCardNameAndSuit();
			m_name = CommonFunctions.GetCardNameByNameAndSuit(randCardName);
			m_suit = CommonFunctions.GetCardSuitByNameAndSuit(randCardName);
			m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(m_closedCardImageName);
		}
		else if (
			cardNameAndSuit == "random_card_stone" || 
			cardNameAndSuit == "random_card_swamp" || 
			cardNameAndSuit == "random_card_waterfall" ||
			cardNameAndSuit == "random_card_snow" ||
			cardNameAndSuit == "random_card_lava"  ||
			cardNameAndSuit == "random_card_leaf"  ||
			cardNameAndSuit == "random_card_flower_bee"  ||
			cardNameAndSuit == "random_card_flashlight" || 
			cardNameAndSuit == "random_card_candle" ||
			cardNameAndSuit == "random_card_spices"  ||
			cardNameAndSuit == "random_card_key"  ||
			cardNameAndSuit == "random_card_wineskin" ||
			cardNameAndSuit == "random_card_crab" ||
			cardNameAndSuit == "random_card_exploding_barrel" ||
			cardNameAndSuit == "random_card_forge" ||
			cardNameAndSuit == "random_card_forge_closed")
		{
			// These four are marked opened with their face sprite but without Open, so no open
			// trigger fires.
			if (cardNameAndSuit == "random_card_flower_bee" ||
			    cardNameAndSuit == "random_card_candle" ||
			    cardNameAndSuit == "random_card_crab" ||
			    cardNameAndSuit == "random_card_exploding_barrel")
					// open special  card on load from XML, because ingame start we open 2 random card if they are loaded as opened
				m_opened = true;
			else
				m_opened = false;


			// Close and NeedChangeCardImageToClosed then show the key closed sprite.
			if (cardNameAndSuit == "random_card_key")
				m_closedCardImageName = "card_closed_key";

			string randCardName = m_gameBoard.GetRandomCardNameAndSuit();
			m_name = CommonFunctions.GetCardNameByNameAndSuit(randCardName);
			m_suit = CommonFunctions.GetCardSuitByNameAndSuit(randCardName);
			m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(randCardName);
		}
		else if (cardNameAndSuit == "random_card_opened")
		{
			m_opened = false;
			string randCardName = m_gameBoard.GetRandomCardNameAndSuit();
			m_name = CommonFunctions.GetCardNameByNameAndSuit(randCardName);
			m_suit = CommonFunctions.GetCardSuitByNameAndSuit(randCardName);
			m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(randCardName);

			// m_opened is reset first, so this instant open does not assert.
			Open (false);
		}
		else
		{
			m_opened = false;

			bool openByDefault = true;

			// Any other string is taken as a name and suit. The card opens unless the commands
			// include "closed".
			m_name = CommonFunctions.GetCardNameByNameAndSuit(cardNameAndSuit);
			m_suit = CommonFunctions.GetCardSuitByNameAndSuit(cardNameAndSuit);
			m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(cardNameAndSuit);

			if (commands != null)
			{
				if (commands.Contains("closed"))
					openByDefault = false;
			}

			if (openByDefault)
				Open (false);
		}
	}

	public void Close()
	{
		if (!m_opened && !m_inOpenProccess)
		{
			// Closing a card that is already closed asserts but still plays the close trigger.
			CommonFunctions.myassert(false);
		}

		m_opened = false;
		m_inOpenProccess = false;
		m_animator.SetTrigger("closeAnimTrigger");

		if (m_attachedLocker != null)
		{
			// A forge locker plays its action when its card closes as well as when it opens.
			if(m_attachedLocker.m_name == "forge_card")
			{				
				m_attachedLocker.GetComponent<Animator>().SetTrigger("action");
			}
		}
	}

	public void NeedChangeCardImageToClosed()
	{
		m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(m_closedCardImageName);
	}

	//----------------------- for mix card booster ----------------
	public void ChangeNameAndSuit(string newNameAndSuit)
	{
		m_name = CommonFunctions.GetCardNameByNameAndSuit(newNameAndSuit);
		m_suit = CommonFunctions.GetCardSuitByNameAndSuit(newNameAndSuit);

		// A closed card keeps its closed sprite. The new face appears when it is opened.
		if (m_opened || m_inOpenProccess)
		{
			NeedChangeCardImageToOpened();
		}
	}

	public void NeedChangeCardImageToOpened()
	{
		m_cardImageObj.GetComponent<Image>().sprite = Globals.gGameApp.GetCarImageByNameAndSuit(m_name + "_" + m_suit);
	}

	public void StartFlyAnimForMixCardBoosterAction(string needNewNameAndSuit)
	{

		m_name = CommonFunctions.GetCardNameByNameAndSuit(needNewNameAndSuit);
		m_suit = CommonFunctions.GetCardSuitByNameAndSuit(needNewNameAndSuit);


		// A random speed between 1.0 and 1.3 desyncs the cards. FlyByVortexAnimFinished resets it
		// to 1. The sprite is not changed here.
		m_animator.speed = Random.Range(1.0f, 1.3f);

		if (m_opened || m_inOpenProccess)
		{
			m_animator.SetTrigger("flyByVortexOpenedCard");
		}
		else
		{
			m_animator.SetTrigger("flyByVortexClosedCard");
		}
	}

	public void FlyByVortexAnimFinished()
	{
		m_animator.speed = 1.0f;
	}

	public void OpenByStartBoard(float animDelay)
	{
		LeanTween.delayedCall (animDelay, () => {
			// Triggers the open animation without setting m_inOpenProccess, so the stuck-open
			// watchdog does not cover this path.
			m_animator.SetTrigger("openAnimTrigger");

			if (m_gameBoard != null)
				m_gameBoard.PlayClickOnRightCardSound ();            
		});
	}

	public void OpenCardAnimFinished()
	{
		m_opened = true;
		m_inOpenProccess = false;

		if (m_attachedLocker != null)
		{
			if(m_attachedLocker.m_name == "key_card")
			{
				m_attachedLocker.GetComponent<Animator>().SetTrigger("appearing");

				// Raises the timer to at least 0.7 s and never shortens a longer one.
				if(m_forceNotUpperCardTimeLeft < 0.7f)
					m_forceNotUpperCardTimeLeft = 0.7f;
			}
		}

		m_gameBoard.OpenCardAnimFinished();
	}

	public void Open(bool byAnim, float animDelay = 0.0f)
	{
		if (m_opened)
		{
			// Opening an already opened card asserts and then continues.
			CommonFunctions.myassert(false);
		}

		if (byAnim == false)
		{
			m_opened = true;
			NeedChangeCardImageToOpened();
			m_animator.SetTrigger("openNoAnimTrigger");
		}
		else
		{
			// A second animated Open while one is pending is ignored.
			if (m_inOpenProccess)
				return;

			m_inOpenProccess = true;

			LeanTween.delayedCall (animDelay, () => {
				// The delayed call can run after the card is destroyed, so each reference is
				// checked.
				if(m_animator != null)
					m_animator.SetTrigger ("openAnimTrigger");
				if (m_gameBoard != null) 
					m_gameBoard.PlayClickOnRightCardSound ();				

				if (m_attachedLocker != null)
				{
					if(m_attachedLocker.m_name == "forge_card")
					{				
						m_attachedLocker.GetComponent<Animator>().SetTrigger("action");
					}
				}
			});
		}
	}

	public void ShowCardImages()
	{
		m_cardImageObj.SetActive(true);
		m_cardShadowRootObj.SetActive(true);

	}

	public void HideCardImages()
	{
		m_cardImageObj.SetActive(false);
		m_cardShadowRootObj.SetActive(false);
	}

	public void StartPlayFlyToFieldAnim(float animDelay)
	{
		string animTrigger = "flyToFiledRight";
		
		// Positive local x flies in from the left. Zero or negative flies in from the right.
		if ((transform.localPosition.x > 0) )
		{
			animTrigger = "flyToFiledLeft";
		}

		LeanTween.delayedCall (animDelay, () => {
			m_animator.SetTrigger(animTrigger);
		});
	}

	public bool IsOpened()
	{
		return m_opened;
	}

	public bool IsInOpendProccess()
	{
		return m_inOpenProccess;
	}

	public bool IsCardsIntersect(Card otherCard)
	{
		// Uses only the larger colliders. Both must be present, and IsTouching reports contacts
		// from the last physics step.
		return m_boxCollider.IsTouching(otherCard.m_boxCollider);
	}
}

/// <summary>
/// A plain holder for one card's level data. Setters only assign fields.
/// </summary>
public class CardFromXmlInfo
{
	public string m_name = string.Empty;
	public Vector3 m_pos = new Vector3(0.0f, 0.0f, 0.0f);
	public Vector2 m_scale = new Vector2(1.0f, 1.0f);
	public int m_angle;
	/// <summary>
	/// Defaults to 1 when the level gives no value.
	/// </summary>
	public int m_renderQueue = 1;

	public List<string> m_commands;
	   //-------------------------------------------------------
	public CardFromXmlInfo()
	{
	}

	public void SetName(string name)
	{
		m_name = name;
	}

	public void SetPos(Vector3 pos)
	{
		m_pos = pos;
	}

	public void SetScale(Vector2 scale)
	{
		m_scale = scale;
	}

	public void SetAngle(int angle)
	{
		m_angle = angle;
	}

	public void SetRQ(int renderQueue)
	{
		m_renderQueue = renderQueue;
	}
}
