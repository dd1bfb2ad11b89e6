using UnityEngine;
using UnityEngine.UI;

public class BuyCardsDialog : Dialog
{
	void Awake()
	{
		m_dialogType = DialogTypes.BUY_CARDS_DIALOG;
	}

	public void Init(int buyCardsUseId, LevelAdditionalTask additionalTask)
	{
	}

	public void SwitchToLoseDialogMode(bool loseMode)
	{
	}

	public void CreateFairyLoseObj()
	{
	}

	public void MakeBuy5CardsTutorAction()
	{
	}

	public void ChangeBubbleTextForTip(string text, bool smooth)
	{
	}

	public void UpdateBoostersCountText()
	{
	}
}
