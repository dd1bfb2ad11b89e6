using UnityEngine;
using UnityEngine.UI;

public class BuyItemDialog : Dialog
{
	void Awake()
	{
		m_dialogType = DialogTypes.BUY_ITEM_DIALOG;
	}

	public void Init(string itemName)
	{
	}
}
