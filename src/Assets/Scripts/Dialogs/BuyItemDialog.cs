/*
 * Init fixes the item, count and price, fills the buttons and shows only the matching item child.
 * HandleButtonPress then charges coins and gives the item, so it must run after Init.
 */
using UnityEngine;
using UnityEngine.UI;

// Buy hearts (up to the maximum) or one show/replace/remove/mix cards booster for coins, or go to the store.
public class BuyItemDialog : Dialog
{
	const int BuyHeartsCost = 100; // hearts up to Globals.gMaxHeartsCount
	const int BuyItemCost = 50; // one show/replace/remove/mix cards booster

	/// <summary>
	/// The index picks the header text: "replace_cards", index 2, uses text 1112. A name that is
	/// not listed asserts.
	/// </summary>
	readonly string[] m_itemNames = { "hearts", "show_cards", "replace_cards", "remove_cards", "mix_cards" };

	GameObject m_buyButton;
	GameObject m_storeButton;
	GameObject m_closeButton;

	string m_itemName;
	int m_itemsCount;
	int m_cost;

	void Awake()
	{
		m_dialogType = DialogTypes.BUY_ITEM_DIALOG;
	}

	public void Init(string itemName)
	{
		m_itemName = itemName;
		m_itemsCount = 1;
		m_cost = BuyItemCost;
		if (itemName == "hearts")
		{
			// Sells the missing hearts, at least one: with a maximum of 5 and 3 held, it gives +2
			// for 100 coins; when hearts are full, +1.
			m_itemsCount = Mathf.Max(1, Globals.gMaxHeartsCount - Globals.gGameApp.User.m_hearts);
			m_cost = BuyHeartsCost;
		}

		m_buyButton = InitButton("button_buy");
		m_storeButton = InitButton("button_store");
		m_closeButton = InitButton("button_close");
		CommonFunctions.SetButtonText(m_buyButton, m_cost.ToString());
		CommonFunctions.SetButtonText(m_storeButton, Globals.gGameApp.GetGameText(11));

		int itemId = System.Array.IndexOf(m_itemNames, itemName);
		CommonFunctions.myassert(itemId >= 0, itemName);
		transform.Find("header").GetComponent<Text>().text = Globals.gGameApp.GetGameText(1110 + itemId);

		foreach (Transform item in transform.Find("items"))
		{
			item.gameObject.SetActive(item.name == itemName);
		}
		transform.Find("items").Find(itemName).Find("text_label").GetComponent<Text>().text = "+" + m_itemsCount;
	}

	GameObject InitButton(string name)
	{
		GameObject buttonObj = transform.Find(name).gameObject;
		Button button = buttonObj.GetComponent<Button>();
		button.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(button);
		return buttonObj;
	}

	public override void HandleButtonPress(GameObject gameObj)
	{
		if (gameObj == m_buyButton)
		{
			User user = Globals.gGameApp.User;
			if (!user.IsHaveCoins(m_cost))
			{
				return;
			}
			// Coins are taken first; the item is given only after a successful charge, and the
			// dialog closes for either kind.
			user.DecCoins(m_cost, "buy_" + m_itemName);

			if (m_itemName == "hearts")
			{
				user.AddHearts(m_itemsCount);
			}
			else
			{
				user.ChangeAbilitiesCount(m_itemName, m_itemsCount);
				// Only a level's board shows ability counts, so on the map nothing is refreshed.
				GameBoard gameBoard = Globals.gGameApp.m_board as GameBoard;
				if (gameBoard != null)
				{
					gameBoard.UpdateAbilitiesCountText();
				}
			}
			Close();
		}
		else if (gameObj == m_storeButton)
		{
			Globals.gGameApp.CreateStoreDialog();
		}
		else if (gameObj == m_closeButton)
		{
			Close();
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
	}
}
