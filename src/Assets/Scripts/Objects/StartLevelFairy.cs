/*
 * Fires the smile_start trigger on 30 of 100 equally likely EndStayAnim draws.
 */
using System;
using UnityEngine;

public class StartLevelFairy : MonoBehaviour {

	public void EndStayAnim()
    {
        int anim_val = UnityEngine.Random.Range(0, 100);
        if (anim_val >= 70)
        {
            GetComponent<Animator>().SetTrigger("smile_start");
        }
    }
}
