/*
 * Shows the user's coin count in the child text_label, formatted by SeparateDigits. Update polls
 * every frame and rewrites the text only when the drawn value differs from User.m_coinsToDraw.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HudTopCoins : MonoBehaviour
{
	private Text m_textLabel;
	private int m_drawedCoinsCount = 0;
	
	
	public HudTopCoins()
	{
	}
	
	
	private void Start()
	{
		m_textLabel = transform.Find("text_label").GetComponent<Text>();
		
		m_textLabel.text = m_drawedCoinsCount.ToString();
		UpdateTexts();
	}
	
	
	/// <summary>
	/// Stores the truncated value so that Update's comparison against m_coinsToDraw catches the
	/// next change.
	/// </summary>
	private void UpdateTexts()
	{
		m_drawedCoinsCount = (int)Globals.gGameApp.User.m_coinsToDraw;
		m_textLabel.text = CommonFunctions.SeparateDigits(m_drawedCoinsCount.ToString());
	}
	
	
	private void Update()
	{
		if (Globals.gGameApp == null)
		{
			return;
		}
		
		User user = Globals.gGameApp.User;
		if (user != null)
		{
			if (m_drawedCoinsCount != user.m_coinsToDraw)
			{
				UpdateTexts();
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
}
