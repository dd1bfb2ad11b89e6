/*
 * Sets the animator's "fire" trigger when the named dragon button's animation ends, with a 30%
 * chance and at least 20 seconds apart.
 */
using UnityEngine;

public class AnimEnd : MonoBehaviour
{
	private float m_timeFromLastSwitch = 99999.0f;

	public void EndAnim(string objName)
	{
		if (objName == "adventure_button_dragon")
		{
			int randVal = UnityEngine.Random.Range(0, 100);
			if (randVal >= 70 && m_timeFromLastSwitch > 20f)
			{
				GetComponent<Animator>().SetTrigger("fire");
				m_timeFromLastSwitch = 0.0f;
			}
		}
	}

    public void Update()
    {
		m_timeFromLastSwitch += Time.deltaTime;
    }
}
