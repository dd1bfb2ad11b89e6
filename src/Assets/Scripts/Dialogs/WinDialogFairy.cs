/*
 * Lets the win dialog's fairy vary its idle animation once WinDialog enables random idles through
 * m_canStartRandomStay.
 */
using UnityEngine;
using System;

public class WinDialogFairy : MonoBehaviour
{
    public bool m_canStartRandomStay;

    public void EndStayAnim()
    {
        if (!m_canStartRandomStay)
        {
            return;
        }

        // Range(0, 100) yields 0..99. Values 0..20 (21 of 100) pick fairy_stay_2, 21..40 (20 of
        // 100) pick fairy_stay_3, and the rest set no trigger.
        int rndValue = UnityEngine.Random.Range(0, 100);

        if (rndValue >= 0 && rndValue <= 20)
        {
            GetComponent<Animator>().SetTrigger("fairy_stay_2");
        }
        else if (rndValue > 20 && rndValue <= 40)
        {
            GetComponent<Animator>().SetTrigger("fairy_stay_3");
        }
    }
}
