/*
 * Plain data holders for a tutorial step. Each phrase carries its text id, whether a click skips
 * it, an optional marker, tap-to-continue settings, two cards, objects to blink and the list of
 * objects to highlight. HighlitedObjectsInfo stores one highlighted object, its clone, and its
 * earlier parent, sibling index, sorting layer name and initial clone scale.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Only the object is set by the constructor. The other fields keep their defaults until they are
/// assigned.
/// </summary>
public class HighlitedObjectsInfo
{
    public HighlitedObjectsInfo(GameObject gameObject)
    {
        m_gameObject = gameObject;
    }
    public GameObject m_gameObject;
    public GameObject m_clonedObject;
    public int m_wasSyblingIndex = 1;
    public Transform m_wasParent;
    public string m_wasCanvasSortingLayerName = string.Empty;
    public Vector3 m_clonedObjectInitialScale = new Vector3(1f, 1f, 1f);
};

public class TutorialDialogPhrase
{
    /// <summary>
    /// m_tapToContinuTextId is not a constructor parameter and stays -1 unless it is assigned
    /// later.
    /// </summary>
    public TutorialDialogPhrase(int textId, bool skipByClick, string specialMarker = "", bool needTapToContinueText = false)
    {
        m_textId = textId;
        m_skipByClick = skipByClick;
        m_specialMarker = specialMarker;
        m_needTapToContinueText = needTapToContinueText;
    }

    public int m_textId = -1;
    public string m_specialMarker = string.Empty;
    public bool m_skipByClick = false;
    public Card m_tutorialCard1 = null;
    public Card m_tutorialCard2 = null;
    public bool m_needTapToContinueText = false;
    public int m_tapToContinuTextId = -1;
    /// <summary>
    /// Left null by default, unlike m_highlitedObjects, which always starts as an empty list.
    /// </summary>
    public List<GameObject> m_objectsForBlink;
    public bool m_setAnimFrames = false;
    public bool m_needMoveHighlitedObjectsToNextPhrase = false;
	public bool m_smoothMoveUpDownHightlitedObjects = true;
    public List<HighlitedObjectsInfo> m_highlitedObjects = new List<HighlitedObjectsInfo>();
    public bool m_needCloneObjectsForHighlite = true;
    public bool m_needBlinkHighlitedObjects = true;
};
