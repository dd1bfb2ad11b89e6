using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// A card locker: either lies on a card (AttachedCard, a "random_card_<kind>" of the level) and rules how that card
// can be taken, or stands free on the board (AttachedCard == null) and covers the cards under it, as a card does,
// until its rule removes it. The kind is m_name, the name of its prefab (prefabs/cards/<kind>).
public class CardsLocker : MonoBehaviour
{
	public string m_name = string.Empty;
	public int m_health = 1;
	public string m_lockerToMoveName = string.Empty;
	public bool m_canCoverOtherLockers = false;
	public bool m_hided = false;
	public bool m_inMoveToOtherLockerOrEatProccess = false;
	public bool m_lockerDeleteEffectShedulled = false;
	public bool m_lockerDeleteEffectStarted = false;
	public bool m_needPlaySoundAfterFirstOpen = false;
	public bool m_needSetAnglesFromCard = true;
	public bool m_needSetPosFromCard = true;
	public bool m_needSetScaleFromCard = true;
	public bool m_notSkipableFromXml = false;
	public bool m_preLevelBooster = false;
	public bool m_shouldBeDeleted = false;
	public bool m_skipDeleteEffect = false;
	public bool m_wasFirstTimeUpper = false;
	public bool m_wasMakedRemoveLockerWhenClickOnCard = false;
	public int m_sortingOrderAddValue = 0;
	public int m_sortingOrderParticlesAddValue = 0;
	public Vector2 m_scaleFromXml = new Vector2(1.0f, 1.0f);
	public Vector3 m_linkedObjectInitialShift = new Vector3();
	public Vector3 m_lockerOnDeleteEffectFlyToPos = new Vector3();
	public GameObject m_objForLink = null;
	public GameObject m_rootObjForLinkOther = null;
	public LTDescr m_walkingCrabTween = null;

	// card lockers whose card stays closed until a remover takes the locker away
	private static List<string> m_closedCardLockers = new List<string> { "stone_card", "snow_card", "lava_card", "leaf_card", "flashlight_card" };
	// card lockers that the deck's upper card, one rank apart from the locked card, has to hit
	private static List<string> m_deckCardHitLockers = new List<string> { "swamp_card", "spices_card", "flower_bee_card", "crab" };
	// card lockers whose card is taken as any card (the board removes the locker then)
	private static List<string> m_takenCardLockers = new List<string> { "waterfall_card", "forge_card", "key_card", "exploding_barrel", "wineskin_card", "candle_card" };

	private GameBoard m_gameBoard = null;
	private Card m_attachedCard = null;

	public Card AttachedCard
	{
		get { return m_attachedCard; }
	}

	public void Init(GameBoard board)
	{
		m_gameBoard = board;
		// The rules match on m_name, so Init must run before any of them.
		m_name = gameObject.name;
	}

	// also when an undo puts a swamp or spices locker back on its card: it lives again
	public void AttachToCard(Card card)
	{
		// Clearing the delete flags lets a locker put back by undo run its delete effect again.
		m_attachedCard = card;
		m_lockerDeleteEffectStarted = false;
		m_lockerDeleteEffectShedulled = false;
		m_shouldBeDeleted = false;
		m_wasMakedRemoveLockerWhenClickOnCard = false;
	}

	public bool Damage()
	{
		m_health--;
		// True when this hit takes health to 0 or below; later hits go on below 0.
		return m_health <= 0;
	}

	//------------------------------ rules ------------------------------
	public bool IsLockedCardCanFlyToDeck()
	{
		return m_takenCardLockers.Contains(m_name);
	}

	public bool IsCanBeRemovedByUpperCardFromDeck()
	{
		return m_deckCardHitLockers.Contains(m_name);
	}

	public bool IsCardCanBeRemovedByBombAndRocket()
	{
		return IsLockedCardCanFlyToDeck();
	}

	// a tap on the locker goes to its card
	public bool IsCardsCanBeRemovedByCardRemover()
	{
		return IsLockedCardCanFlyToDeck();
	}

	public bool IsAttachedCardCanBeOpenedByUpper()
	{
		// Any kind missing from the closed list opens when uncovered, including kinds listed
		// nowhere.
		return !m_closedCardLockers.Contains(m_name);
	}

	public bool IsShouldBeDeleted()
	{
		return m_shouldBeDeleted;
	}

	public bool IsIntersect(Card card)
	{
		return IsTouching(card.m_boxCollider);
	}

	public bool IsIntersect(CardsLocker other)
	{
		// Every BoxCollider2D on both sides is tested; disabled colliders never count as touching,
		// so after DisablePhisicsForRaycast these give false.
		foreach (BoxCollider2D collider in other.GetComponents<BoxCollider2D>())
		{
			if (IsTouching(collider))
				return true;
		}
		return false;
	}

	private bool IsTouching(Collider2D other)
	{
		foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>())
		{
			if (collider.IsTouching(other))
				return true;
		}
		return false;
	}

	//------------------------------ first time uncovered ------------------------------
	public void UpperCardLocker()
	{
		// Runs once per uncovering; WasClosedAfterUndo re-arms it, and a locker already being
		// deleted is skipped.
		if (m_wasFirstTimeUpper || m_lockerDeleteEffectStarted)
			return;
		m_wasFirstTimeUpper = true;
		UnhideByShowCardsBooster(false);

		switch (m_name)
		{
		case "holder_card":
			SoundsManager.Instance.PlaySound("holder_card_falling");
			StartLockerDeleteEffect();
			break;
		case "hammer":
			m_gameBoard.RemoveStoneFromCards(transform.position);
			StartLockerDeleteEffect(0.5f);
			break;
		case "phoenix_snowcard_remover":
			m_gameBoard.RemoveSnowFromCards(transform.position);
			StartLockerDeleteEffect(0.5f);
			break;
		case "scarab_lava_card_remover":
			RemoveLavaByScarab();
			break;
		case "runa":
			m_gameBoard.DeleteRunaLockersIfNeed();
			break;
		case "portal":
			m_gameBoard.DeletePortalLockersIfNeed();
			break;
		case "liana_sword":
			// FlyToLiveLocker sets the flight target that StartLockerDeleteEffect then uses.
			CardsLocker liana = FlyToLiveLocker("liana");
			if (liana)
				m_gameBoard.DamageLiana(liana);
			StartLockerDeleteEffect();
			break;
		case "crystal_hammer":
			if (m_gameBoard.GetAllCardLockersByName("crystal").Count > 0)
			{
				// The hammer flies to the crystal only when one crystal sits in the centre;
				// otherwise it is deleted in place after 1 s.
				if (m_gameBoard.IsHaveOnlyOneCrystallOnCenter())
					FlyToLiveLocker("crystal");
				m_gameBoard.MakeCrystallHammerAction(gameObject);
			}
			StartLockerDeleteEffect(1.0f);
			break;
		case "crystal":
			// broken by the hammer while covered
			if (m_health <= 0)
				StartLockerDeleteEffect();
			break;
		case "peacock_hammer":
			m_gameBoard.MakePeacockHammerAction(gameObject);
			StartLockerDeleteEffect(0.5f);
			break;
		case "broom_leaf_remover":
			if (FindCardsWithLocker("leaf_card").Count > 0)
				m_gameBoard.WasOpenedBroomLeafRemover(this);
			else
				StartLockerDeleteEffect();
			break;
		case "lizzard_food":
			if (FindLiveLocker("lizzard"))
				m_gameBoard.WasOpenedLizzardFood(this);
			else
				StartLockerDeleteEffect();
			break;
		case "swamp_mushroom":
			m_needPlaySoundAfterFirstOpen = true;
			break;
		}
	}

	public void WasClosedAfterUndo()
	{
		m_wasFirstTimeUpper = false;
		m_needPlaySoundAfterFirstOpen = false;
	}

	private void RemoveLavaByScarab()
	{
		List<Card> lavaCards = FindCardsWithLocker("lava_card");
		if (lavaCards.Count == 0)
		{
			StartLockerDeleteEffect();
			return;
		}

		Vector3 center = new Vector3();
		for (int i = 0; i < lavaCards.Count; i++)
			center += lavaCards[i].transform.localPosition / lavaCards.Count;
		float removeLavaDelay = 2.0f;
		m_lockerOnDeleteEffectFlyToPos = center;
		m_gameBoard.RemoveLavaFromCards(lavaCards, removeLavaDelay, center, gameObject);
		// No delay and a 2 s flight, the same time as removeLavaDelay, so the scarab fades as the
		// lava removal ends.
		StartLockerDeleteEffect(0.0f, removeLavaDelay);
	}

	public void StartFlyLavaStonesToScarab(GameObject scarab)
	{
		m_lockerOnDeleteEffectFlyToPos = scarab.transform.localPosition;
	}

	public void MakeExplodingBarrelActionAfterTurn()
	{
		if (m_health <= 0 && !m_lockerDeleteEffectStarted)
			m_gameBoard.MakeExplodingBarrelAction(this);
	}

	//------------------------------ moving to another locker ------------------------------
	// slug to mushroom, bee to flower, coral fish to coral, geyser stone to geyser, food to lizzard:
	// the other locker loses a health now and goes when it has none left and the mover has come
	public void StartMoveToOtherLocker(CardsLocker other)
	{
		m_inMoveToOtherLockerOrEatProccess = true;
		// The target's health drops at the start, so a second mover already counts before the
		// first arrives; the target goes only when an arrival finds it at 0 or less.
		other.m_health--;
		DisablePhisicsForRaycast();
		UnhideByShowCardsBooster(false);

		Vector3 moveDir = other.transform.localPosition - transform.localPosition;
		// 600 units per second, never under 0.5 s: 300 units take 0.5 s, 1200 take 2 s.
		float moveTime = Mathf.Max(moveDir.magnitude / 600.0f, 0.5f);
		CoralFishVis fish = GetComponentInChildren<CoralFishVis>();
		if (fish)
			fish.StartMoveToCoral(moveDir, 0.1f * m_gameBoard.GetCardLockerIndexInList(this, m_name), moveTime);

		LeanTween.moveLocal(gameObject, other.transform.localPosition, moveTime).setOnComplete(() =>
		{
			if (fish)
				fish.StartCoralAction();
			if (m_name == "flower_bee_card")
				m_gameBoard.FlowerBeeWasRemoved(gameObject);
			if (other.m_health <= 0)
				other.StartLockerDeleteEffect();
			// A fish stays 2 s more for its coral action.
			StartLockerDeleteEffect(fish ? 2.0f : 0.0f);
		});
	}

	//------------------------------ removal ------------------------------
	// flyDuration is the time from now to the end of the flight to m_lockerOnDeleteEffectFlyToPos (if one is set);
	// flyEventName is the Animator trigger played when it has flown
	public void StartLockerDeleteEffect(float delay = 0.0f, float flyDuration = 0.0f, string flyEventName = "")
	{
		// Guards the effect so the delete actions run only once.
		if (m_lockerDeleteEffectStarted)
			return;
		// a bee hit by the deck card leaves its card for a flower
		if (m_name == "flower_bee_card" && m_health > 0 && StartBeeFlyToFlower())
			return;

		m_lockerDeleteEffectStarted = true;
		MakeActionOnDelete();
		DisablePhisicsForRaycast();
		StopLockerLoopedSound();
		// With m_skipDeleteEffect the locker is marked for the board at once and stays active,
		// with no fade.
		if (m_skipDeleteEffect)
		{
			m_shouldBeDeleted = true;
			return;
		}

		float flyTime = 0.0f;
		if (flyDuration > 0.0f || m_lockerOnDeleteEffectFlyToPos != Vector3.zero)
		{
			// The flight lasts flyDuration minus delay, at least 0.5 s: delay 0 and duration 2
			// give 2 s; a set target with no duration gives 0.5 s. A target exactly at the local
			// origin counts as none.
			flyTime = Mathf.Max(flyDuration - delay, 0.5f);
			LeanTween.moveLocal(gameObject, m_lockerOnDeleteEffectFlyToPos, flyTime).setDelay(delay).setEase(LeanTweenType.easeInOutCubic);
		}
		// The 0.3 s fade starts after the delay and the flight; the Animator trigger fires as it
		// starts.
		LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 0.0f, 0.3f).setDelay(delay + flyTime).setOnStart(() =>
		{
			if (flyEventName.Length > 0)
				Trigger(flyEventName);
		}).setOnComplete(() =>
		{
			// the board deletes the runas itself, all at once
			if (m_name != "runa")
				m_shouldBeDeleted = true;
			gameObject.SetActive(false);
		});
	}

	private bool StartBeeFlyToFlower()
	{
		m_health = 0;
		m_gameBoard.CheckIfLockerShouldStartMoveToOtherLocker();
		return m_inMoveToOtherLockerOrEatProccess;
	}

	private void MakeActionOnDelete()
	{
		Vector3 pos = transform.position;
		switch (m_name)
		{
		case "booster_bomb_fx":
			SoundsManager.Instance.PlaySound("use_remove_card_expl");
			m_gameBoard.MakeBombCardAction(pos);
			break;
		case "booster_rocket_fx":
			// flies up the screen in half a second, taking the upper cards of its column on the way
			float speed = 2.0f * Globals.gGameHeight * m_gameBoard.m_cardsLayerScale;
			m_lockerOnDeleteEffectFlyToPos = transform.localPosition + new Vector3(0.0f, Globals.gGameHeight, 0.0f);
			m_gameBoard.MakeRocketCardAction(pos, pos + new Vector3(0.0f, speed * 0.5f, 0.0f), speed);
			break;
		case "peacock":
			m_gameBoard.RemoveCardsFromPeacock(this);
			break;
		case "wineskin_card":
			CardsLocker wineskin = FlyToLiveLocker("wineskin");
			if (wineskin)
				m_gameBoard.DamageWineskin(wineskin);
			break;
		}
	}

	//------------------------------ helpers ------------------------------
	// the locker of that kind with the least health that is not going yet
	private CardsLocker FindLiveLocker(string name)
	{
		foreach (CardsLocker locker in m_gameBoard.GetAllCardLockersByName(name))
		{
			// This only checks that some live locker exists; the one returned is chosen by
			// GetCardLockerByNameWithMinimalHealth.
			if (!locker.m_lockerDeleteEffectStarted && !locker.m_lockerDeleteEffectShedulled && locker.m_health > 0)
				return m_gameBoard.GetCardLockerByNameWithMinimalHealth(name);
		}
		return null;
	}

	private CardsLocker FlyToLiveLocker(string name)
	{
		CardsLocker target = FindLiveLocker(name);
		if (target)
			m_lockerOnDeleteEffectFlyToPos = target.transform.localPosition;
		return target;
	}

	private List<Card> FindCardsWithLocker(string name)
	{
		List<Card> cards = new List<Card>();
		foreach (Card card in m_gameBoard.m_cards)
		{
			CardsLocker locker = card.AttachedLocker;
			// Skips cards whose locker is already going or whose locker removal has begun.
			if (locker && locker.m_name == name && !locker.m_lockerDeleteEffectStarted && !locker.m_lockerDeleteEffectShedulled && !card.m_removeLockerProcessStarted)
				cards.Add(card);
		}
		return cards;
	}

	private void Trigger(string triggerName)
	{
		Animator animator = GetComponent<Animator>();
		if (animator)
			animator.SetTrigger(triggerName);
	}

	//------------------------------ show, hide, sound, order ------------------------------
	public bool UnhideByShowCardsBooster(bool playSound)
	{
		// Acts only on hidden lockers not being deleted; the result tells whether anything
		// changed.
		if (!m_hided || m_lockerDeleteEffectStarted)
			return false;
		m_hided = false;
		LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), 1.0f, 0.3f);
		if (playSound)
			SoundsManager.Instance.PlaySound("holder_card_falling");
		return true;
	}

	public void AllCardsEndFlyOnStartBoard()
	{
		LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), m_hided ? 0.0f : 1.0f, 0.3f);
	}

	public void CardsUnfoldingOnStartFinished()
	{
		AudioSource loopedSound = GetComponent<AudioSource>();
		// A hidden locker stays silent; the volume is read from the user's setting when the sound
		// starts.
		if (loopedSound && !m_hided)
		{
			loopedSound.volume = Globals.gGameApp.User.SoundsVolume;
			loopedSound.Play();
		}
	}

	public void StopLockerLoopedSound()
	{
		AudioSource loopedSound = GetComponent<AudioSource>();
		if (loopedSound)
			loopedSound.Stop();
	}

	// a flashlight lit by the candles taken so far
	public void ActivateLockerVisual()
	{
		Trigger("activate");
	}

	public void SetGeyserStartHealth(int health)
	{
		m_health = health;
	}

	public void SetLockerImageColor(float color, bool smooth)
	{
		Image image = GetComponentInChildren<Image>();
		if (!image)
			return;
		if (!smooth)
		{
			image.color = new Color(color, color, color, image.color.a);
			return;
		}
		// The smooth change starts from the red channel and keeps alpha, as the grey value sets
		// all three channels equal.
		LeanTween.value(gameObject, image.color.r, color, 0.5f).setOnUpdate((float value) =>
		{
			image.color = new Color(value, value, value, image.color.a);
		});
	}

	// the crab walking to another card goes over every card
	public void MakeLokerOverAllCards()
	{
		// Placed after the highest sibling among cards and lockers, then sort orders are
		// recomputed from the new index.
		transform.SetSiblingIndex(m_gameBoard.GetMaximalSyblingFromCardsAndLockers() + 1);
		SetRenderOrderBySybling();
	}

	public void EnablePhisicsForRaycast()
	{
		SetCollidersEnabled(true);
	}

	public void DisablePhisicsForRaycast()
	{
		SetCollidersEnabled(false);
	}

	private void SetCollidersEnabled(bool enabled)
	{
		foreach (BoxCollider2D collider in GetComponents<BoxCollider2D>())
			collider.enabled = enabled;
	}

	public void SetRenderOrderBySybling()
	{
		int sortingOrder = CommonFunctions.GetSortingOrderFromSybling(transform.GetSiblingIndex());
		Canvas canvas = GetComponent<Canvas>();
		if (canvas)
			canvas.sortingOrder = sortingOrder + m_sortingOrderAddValue;
		ParticleSystemRenderer particles = GetComponentInChildren<ParticleSystemRenderer>();
		// Particles sort one above the canvas, so they draw over it before the extra offsets.
		if (particles)
			particles.sortingOrder = sortingOrder + 1 + m_sortingOrderParticlesAddValue;
	}
}
