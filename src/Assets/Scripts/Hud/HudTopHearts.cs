/*
 * Shows hearts in the top HUD: either the heart count with a charge timer, or an infinity sign
 * with the time left on unlimited hearts. Every half second, UpdateTexts rewrites these labels. It
 * also refreshes the map board's offer, roulette, adventure and task timers and the open task
 * dialog's header, so this component drives those timers too.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class HudTopHearts : MonoBehaviour
{
	Text m_textLabelTime;
	Text m_textLabelCount;
	private float m_timeFromLastUpdateTexts = 0.0f;
	private MapBoard m_mapBoard;
	private GameObject m_infinitySign;
	
	
	
	public HudTopHearts()
	{
	}
	
	
	private void Start()
	{
		m_mapBoard = Globals.gGameApp.m_board as MapBoard;
		m_textLabelTime = transform.Find("text_label_time").GetComponent<Text>();
		m_textLabelCount = transform.Find("text_label_count").GetComponent<Text>();
		m_infinitySign = transform.Find("infinity_sign").gameObject;
		

		UpdateTexts();
	}

	
	/// <summary>
	/// Resets the half-second counter that Update checks. Unlimited time is split by dividing by
	/// 3600 and 60: 90000 gives 25 hours, shown as 1 day and 01 hours, and 5400 gives 1 hour 30
	/// minutes. Under an hour, the value goes to ConvertFloatToTimeStr instead.
	/// </summary>
	public void UpdateTexts()
	{
		User user = Globals.gGameApp.User;
		m_timeFromLastUpdateTexts = 0.0f;
		if (user.m_unlimitedHeartsTimeLeft > 0)
		{
			m_infinitySign.SetActive(true);
			m_textLabelCount.gameObject.SetActive(false);

			int timeLeftHours = user.m_unlimitedHeartsTimeLeft / 3600;

			if (timeLeftHours >= 24)
			{
				int days = timeLeftHours / 24;
				int hours = timeLeftHours - (days * 24);
				m_textLabelTime.text = days.ToString() + " " + Globals.gGameApp.GetGameText(720) + " " + hours.ToString("D2") + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT);
			}
			else if (timeLeftHours >= 1)
			{
				int minutes = ((user.m_unlimitedHeartsTimeLeft / 60) - (timeLeftHours * 60));
				m_textLabelTime.text = timeLeftHours.ToString() + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT) + " " + minutes.ToString("D2") + " " + Globals.gGameApp.GetGameText(724);
			}
			else
			{
				m_textLabelTime.text = CommonFunctions.ConvertFloatToTimeStr(user.m_unlimitedHeartsTimeLeft);
			}
		}
		else
		{
			m_infinitySign.SetActive(false);
			m_textLabelCount.gameObject.SetActive(true);

			int heartsCount = user.m_hearts;
			m_textLabelCount.text = heartsCount.ToString();
			// At or above gMaxHeartsCount, game text 1 replaces the charge timer.
			if (heartsCount >= Globals.gMaxHeartsCount)
			{
				m_textLabelTime.text = Globals.gGameApp.GetGameText(1);
			}
			else
			{
				m_textLabelTime.text = CommonFunctions.ConvertFloatToTimeStr(user.m_timeToChargeHeart);
			}
		}
		
		// Asserts when the board is not a MapBoard, because the as cast in Start then leaves
		// m_mapBoard null.
		if (m_mapBoard != null)
		{
			m_mapBoard.UpdateActiveOfferButtonTimeLeftText();
			m_mapBoard.UpdateRouletteFreeSpinTimeText();
			m_mapBoard.UpdateAdventureTimeLeftText();
			m_mapBoard.UpdateTaskTimeLeftText();
			
			Dialog dialogToShow = Globals.gGameApp.GetDialog(DialogTypes.TASK_DIALOG);
			if (dialogToShow != null)
			{
				TaskDialog taskDialog = dialogToShow.GetComponent<TaskDialog>();
				if (taskDialog != null)
				{
					taskDialog.UpdateHeaderText();
				}
				else
				{
					CommonFunctions.myassert(false, string.Empty);
				}
			}
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
	
	
	private void Update()
	{
		m_timeFromLastUpdateTexts += Time.deltaTime;
		if (m_timeFromLastUpdateTexts > 0.5f)
		{
			UpdateTexts();
		}
	}
}
