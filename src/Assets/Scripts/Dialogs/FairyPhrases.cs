/*
 * Maps each fairy phrase type to a list of text ids, and picks one of those ids at random whenever
 * a phrase is needed. AddPhrases fills the shared static dictionary from a type name string. It
 * must run for a type before GetPhraseText asks for that type; otherwise GetPhraseText asserts and
 * returns an empty string. GetPhraseText may first swap BUY_5_CARDS for a more specific type based
 * on the current GameBoard. It then looks up that type's list and turns the chosen id into text
 * through GetGameText.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class FairyPhrases
{
    /// <summary>
    /// The name must match one of the ten supported type names exactly, case included. A second
    /// call for the same type replaces the earlier list rather than adding to it, and the list
    /// reference itself is stored.
    /// </summary>
    public static void AddPhrases(string phrasesTypeStr, List<int> textsId)
    {
        if (phrasesTypeStr == "LEVEL_START_UNOPENED_LEVEL")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_START_UNOPENED_LEVEL] = textsId;
        }
        else if (phrasesTypeStr == "LEVEL_START_PASSED_3_STAR_LEVEL")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_START_PASSED_3_STAR_LEVEL] = textsId;
        }
        else if (phrasesTypeStr == "LEVEL_START_PASSED_NOT_3_STAR_LEVEL")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_START_PASSED_NOT_3_STAR_LEVEL] = textsId;
        }
        else if (phrasesTypeStr == "BUY_5_CARDS_NOT_COMPLETE_TASK")
        {
            m_textIdByPhrases[FairyPhrasesTypes.BUY_5_CARDS_NOT_COMPLETE_TASK] = textsId;
        }
        else if (phrasesTypeStr == "BUY_5_CARDS")
        {
            m_textIdByPhrases[FairyPhrasesTypes.BUY_5_CARDS] = textsId;
        }
        else if (phrasesTypeStr == "BUY_5_CARDS_ONE_CARD_LEFT")
        {
            m_textIdByPhrases[FairyPhrasesTypes.BUY_5_CARDS_ONE_CARD_LEFT] = textsId;
        }
        else if (phrasesTypeStr == "BUY_5_CARDS_LOSE_HEART")
        {
            m_textIdByPhrases[FairyPhrasesTypes.BUY_5_CARDS_LOSE_HEART] = textsId;
        }
        else if (phrasesTypeStr == "LEVEL_PASSED_3_STAR")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_PASSED_3_STAR] = textsId;
        }
        else if (phrasesTypeStr == "LEVEL_PASSED_NOT_3_STAR")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_PASSED_NOT_3_STAR] = textsId;
        }
        else if (phrasesTypeStr == "LEVEL_RESTART")
        {
            m_textIdByPhrases[FairyPhrasesTypes.LEVEL_RESTART] = textsId;
        }
        else
        {
            // An unknown name stores nothing; only the assert runs.
            CommonFunctions.myassert(false, string.Empty);
        }
    }

    public static string GetPhraseText(FairyPhrasesTypes phrasesType)
    {
        // The crown check runs after the one-card check, so when both hold BUY_5_CARDS_LOSE_HEART
        // wins. For example, one card left with m_crownValueOnStartLevel of 2 gives LOSE_HEART.
        if (phrasesType == FairyPhrasesTypes.BUY_5_CARDS)
        {
            GameBoard gmBoard = Globals.gGameApp.m_board as GameBoard;
            // If the current board is not a GameBoard, the cast yields null and the plain
            // BUY_5_CARDS type is kept.
            if (gmBoard)
            {
                if (gmBoard.m_cards.Count == 1)
                {
                    phrasesType = FairyPhrasesTypes.BUY_5_CARDS_ONE_CARD_LEFT;
                }

                if (gmBoard.m_crownValueOnStartLevel >= 1)
                {
                    phrasesType = FairyPhrasesTypes.BUY_5_CARDS_LOSE_HEART;
                }
            }
        }

        if (!m_textIdByPhrases.ContainsKey(phrasesType))
        {
            CommonFunctions.myassert(false, string.Empty);
            return string.Empty;
        }

        if (m_textIdByPhrases[phrasesType].Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so the index lies in
            // 0..Count-1. With three ids, each is picked with equal chance.
            int randomIndex = UnityEngine.Random.Range(0, m_textIdByPhrases[phrasesType].Count);
            int textId = m_textIdByPhrases[phrasesType][randomIndex];

            return Globals.gGameApp.GetGameText(textId);
        }
        else
        {
            CommonFunctions.myassert(false, string.Empty);
            return string.Empty;
        }
    }

    /// <summary>
    /// Shared by every caller and never cleared here, so a type never passed to AddPhrases stays
    /// absent.
    /// </summary>
    public static Dictionary<FairyPhrasesTypes, List<int>> m_textIdByPhrases = new Dictionary<FairyPhrasesTypes, List<int>>();
}
