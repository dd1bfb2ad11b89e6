using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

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

	private GameBoard m_gameBoard = null;
	private Card m_attachedCard = null;

	public Card AttachedCard
	{
		get { return m_attachedCard; }
	}

	public void Init(GameBoard board)
	{
		m_gameBoard = board;
		m_name = gameObject.name.Replace("(Clone)", "");
	}

	public void AttachToCard(Card card)
	{
		m_attachedCard = card;
	}

	public bool Damage()
	{
		m_health--;
		return m_health <= 0;
	}

	public bool IsIntersect(Card card)
	{
		return false;
	}

	public bool IsIntersect(CardsLocker other)
	{
		return false;
	}

	public bool IsShouldBeDeleted()
	{
		return m_shouldBeDeleted;
	}

	public bool IsLockedCardCanFlyToDeck()
	{
		return false;
	}

	public bool IsCanBeRemovedByUpperCardFromDeck()
	{
		return false;
	}

	public bool IsCardCanBeRemovedByBombAndRocket()
	{
		return true;
	}

	public bool IsCardsCanBeRemovedByCardRemover()
	{
		return true;
	}

	public bool IsAttachedCardCanBeOpenedByUpper()
	{
		return true;
	}

	public bool UnhideByShowCardsBooster(bool playSound)
	{
		return false;
	}

	public void StartLockerDeleteEffect(float delay = 0.0f, float flyDuration = 0.0f, string flyEventName = "")
	{
		m_lockerDeleteEffectStarted = true;
		m_shouldBeDeleted = true;
	}

	public void StartMoveToOtherLocker(CardsLocker other)
	{
	}

	public void UpperCardLocker()
	{
	}

	public void StartFlyLavaStonesToScarab(GameObject scarab)
	{
	}

	public void MakeExplodingBarrelActionAfterTurn()
	{
	}

	public void WasClosedAfterUndo()
	{
	}

	public void CardsUnfoldingOnStartFinished()
	{
	}

	public void AllCardsEndFlyOnStartBoard()
	{
	}

	public void ActivateLockerVisual()
	{
	}

	public void SetGeyserStartHealth(int health)
	{
		m_health = health;
	}

	public void SetLockerImageColor(float color, bool smooth)
	{
	}

	public void MakeLokerOverAllCards()
	{
	}

	public void EnablePhisicsForRaycast()
	{
	}

	public void DisablePhisicsForRaycast()
	{
	}

	public void SetRenderOrderBySybling()
	{
	}

	public void StopLockerLoopedSound()
	{
	}
}
