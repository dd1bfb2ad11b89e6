/*
 * Holds one move's state to restore on undo. All fields are public and filled by the caller except
 * the locker, which is set only through SetDeckCardFlyToAttachedCardLocker so that the locker's
 * attached card is read at that moment.
 */
using System.Collections.Generic;
using UnityEngine;

//информация для отмены хода
public class UndoInfo
{
    public int m_aciveComboLenght;
    public int m_scores;
    public int m_levelAdditionalTaskStep;
    public List<string> m_underUpperCardNames = new List<string>();
    public string m_upperDeckCardNameAndSuit;
    public string m_flyToAttachedCardLockedCardNameAndSuit;
    public bool m_wasOpenedCardFromDeck = false;

    public GameObject m_cardObj;
    public Vector3 m_cardPos;
    public Vector3 m_cardAngles;

    public Card m_attachedCardLockerCard;
    private CardsLocker m_deckCardFlyToAttachedCardLocker = null;

    /// <summary>
    /// locker must not be null; its AttachedCard is copied now, and later changes to it are not
    /// seen here.
    /// </summary>
    public void SetDeckCardFlyToAttachedCardLocker(CardsLocker locker)
    {
        m_deckCardFlyToAttachedCardLocker = locker;
        m_attachedCardLockerCard = locker.AttachedCard;
    }

    public CardsLocker GetDeckCardFlyToAttachedCardLocker()
    {
        return m_deckCardFlyToAttachedCardLocker;
    }
}
