using UnityEngine;
using UnityEngine.UI;

public class ChestDialog : Dialog
{
	void Awake()
	{
		m_dialogType = DialogTypes.CHEST_DIALOG;
	}

	public void Init(int mapBackId)
	{
	}
}
