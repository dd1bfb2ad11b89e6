/*
 * Wraps the DevToDev analytics SDK in static methods that report player level, payments,
 * purchases, custom events, inventory and per-level progression. Each reporting method first
 * checks m_needSendEvents and then calls Init, so the SDK is set up on the first report and not
 * again. StartProgressionEvent clears the shared Globals.gSpendInLevelResources table.
 * EndProgressionEvent adds the crown level to that table, reports it as spent resources and then
 * clears it. Both methods turn an island and level pair into one string id through
 * GetLevelLinearStrIdForProgresionEvent.
 */
using UnityEngine;
using System.Collections.Generic;

public class DevToDevRealization
{
	/// <summary>
	/// Set by the first Init call that passes the m_needSendEvents check. Later calls return early,
	/// so Initialize runs at most once.
	/// </summary>
	static bool m_inited = false;

	/// <summary>
	/// Master switch: when it is false, every reporting method returns before it reaches the SDK.
	/// Nothing in this class changes it.
	/// </summary>
	static bool m_needSendEvents = true;

	public static void Init()
	{
		if (!m_needSendEvents)
			return;

		if (m_inited)
			return;
		m_inited = true;

		// Globals.gAmazonBuild chooses which credential pair is used. It is read only at this
		// first initialization.
		if (Globals.gAmazonBuild)
			DevToDev.Analytics.Initialize("YOUR_AMAZON_APP_ID", "YOUR_AMAZON_SECRET_KEY");
		else
			DevToDev.Analytics.Initialize("YOUR_APP_ID", "YOUR_SECRET_KEY");
	}

	public static void SetUserLevel(int linearLevel)
	{
		if (!m_needSendEvents)
			return;
		Init();
		DevToDev.Analytics.CurrentLevel(linearLevel);
	}

	public static void LevelUp(int currentLevel)
	{
		if (!m_needSendEvents)
			return;
		Init();

		User theUser = Globals.gGameApp.User;
		// Snapshot of the user's current balances sent with the level-up event. Dictionary.Add
		// throws on a duplicate key, so each key may appear only once.
		Dictionary<string, int> resourceBalance = new Dictionary<string, int>();
			resourceBalance.Add("coins", theUser.m_coins);
			resourceBalance.Add("hearts", theUser.m_hearts);
			resourceBalance.Add("show_cards", theUser.GetAbilitiesCount("show_cards"));
			resourceBalance.Add("replace_cards", theUser.GetAbilitiesCount("replace_cards"));
			resourceBalance.Add("remove_cards", theUser.GetAbilitiesCount("remove_cards"));
			resourceBalance.Add("mix_cards", theUser.GetAbilitiesCount("mix_cards"));
			resourceBalance.Add("booster_jokers", theUser.GetAbilitiesCount("booster_jokers"));
			resourceBalance.Add("booster_bomb", theUser.GetAbilitiesCount("booster_bomb"));
			resourceBalance.Add("booster_rocket", theUser.GetAbilitiesCount("booster_rocket"));
		DevToDev.Analytics.LevelUp(currentLevel, resourceBalance);
	}

	public static void RealPayment(float inAppPrice, string inAppName, string isoCode, string transactionId)
	{
		if (!m_needSendEvents)
			return;
		Init();
		// The SDK call takes the transaction id first, so its argument order differs from this
		// method's signature.
		DevToDev.Analytics.RealPayment(transactionId, inAppPrice, inAppName, isoCode);
	}

	public static void InAppPurchase(string purchaseName, int cost)
	{
		if (!m_needSendEvents)
			return;
		Init();
		// Reports one item (count 1) priced in coins, with an empty string as the first argument.
		DevToDev.Analytics.InAppPurchase("", purchaseName, 1, cost, "coins");
	}

	public static void CustomEventWithParams(string eventName, string paramName, string paramValue)
	{
		if (!m_needSendEvents)
			return;
		Init();
		DevToDev.CustomEventParams param = new DevToDev.CustomEventParams();
		param.AddParam(paramName, paramValue);
		DevToDev.Analytics.CustomEvent(eventName, param);
	}

	public static void CustomEvent(string eventName)
	{
		if (!m_needSendEvents)
			return;
		Init();
		DevToDev.Analytics.CustomEvent(eventName);
	}

	public static void SetCustomProperty(string propertyName, int propertyVal)
	{
		if (!m_needSendEvents)
			return;
		Init();
		DevToDev.Analytics.ActiveUser.SetUserData(propertyName, propertyVal);
	}

	public static void SetCustomProperty(string propertyName, string propertyVal)
	{
		if (!m_needSendEvents)
			return;
		Init();
		DevToDev.Analytics.ActiveUser.SetUserData(propertyName, propertyVal);
	}

	public static void ReportInventoryCount()
	{
		if (!m_needSendEvents)
			return;

		Init();
		User theUser = Globals.gGameApp.User;

		// Each count is read once into a local and used twice: first as a string in the
		// inventory_count custom event, then as a user property below.
		DevToDev.CustomEventParams param = new DevToDev.CustomEventParams();
			param.AddParam("coins", theUser.m_coins.ToString());
			param.AddParam("hearts", theUser.m_hearts.ToString());
		int showCardsCount = theUser.GetAbilitiesCount("show_cards");
			param.AddParam("show_cards", showCardsCount.ToString());
		int replaceCardsCount = theUser.GetAbilitiesCount("replace_cards");
			param.AddParam("replace_cards", replaceCardsCount.ToString());
		int removeCardsCount = theUser.GetAbilitiesCount("remove_cards");
			param.AddParam("remove_cards", removeCardsCount.ToString());
		int mixCardsCount = theUser.GetAbilitiesCount("mix_cards");
			param.AddParam("mix_cards", mixCardsCount.ToString());
		int boosterJokersCount = theUser.GetAbilitiesCount("booster_jokers");
			param.AddParam("booster_jokers", boosterJokersCount.ToString());
		int boosterBombCount = theUser.GetAbilitiesCount("booster_bomb");
			param.AddParam("booster_bomb", boosterBombCount.ToString());
		int boosterRocketCount = theUser.GetAbilitiesCount("booster_rocket");
			param.AddParam("booster_rocket", boosterRocketCount.ToString());
		DevToDev.Analytics.CustomEvent("inventory_count", param);

		// Each SetCustomProperty call repeats the switch check and Init. Both return quickly here
		// because Init has already run.
		SetCustomProperty("coins", theUser.m_coins.ToString());
		SetCustomProperty("hearts", theUser.m_hearts.ToString());
		SetCustomProperty("show_cards", showCardsCount.ToString());
		SetCustomProperty("replace_cards", replaceCardsCount.ToString());
		SetCustomProperty("remove_cards", removeCardsCount.ToString());
		SetCustomProperty("mix_cards", mixCardsCount.ToString());
		SetCustomProperty("booster_jokers", boosterJokersCount.ToString());
		SetCustomProperty("booster_bomb", boosterBombCount.ToString());
		SetCustomProperty("booster_rocket", boosterRocketCount.ToString());

		SetCustomProperty("adventure_payer", theUser.GetFlag("adventure_payer"));

		int adsShownCount = theUser.GetIntFlag("ads_shown_count");
		SetCustomProperty("ads_shown_count", adsShownCount);
	}

	/// <summary>
	/// Maps an island and level to the id used by progression events. A level within the island's
	/// level count gets a linear number: the level id plus the level counts of all earlier islands.
	/// For example, island 3, level 5, with 20 levels on each of islands 1 and 2, gives 5+20+20 =
	/// "45". A level past the count gives "dragon_level_&lt;level&gt;" on island 1000 and
	/// "chest_level_&lt;island&gt;" on any other island.
	/// </summary>
	public static string GetLevelLinearStrIdForProgresionEvent(int islandId, int levelId)
	{
		string locationLinearStrId = "";

		if (levelId > CommonFunctions.GetLevelsInLocationCount(islandId))
		{
			if (islandId == 1000)
			{
				locationLinearStrId = "dragon_level_" + levelId.ToString();
			}
			else
			{
				locationLinearStrId = "chest_level_" + islandId.ToString();
			}
		}
		else
		{
			int currLevelLinearNumber = levelId;
			{
				for (int locationIndex = 1; locationIndex < islandId; locationIndex++)
				{
					currLevelLinearNumber += CommonFunctions.GetLevelsInLocationCount(locationIndex);
				}
			}

			locationLinearStrId = currLevelLinearNumber.ToString();
		}

		return locationLinearStrId;
	}

	public static void StartProgressionEvent(int islandId, int levelId)
	{
		if (!m_needSendEvents)
			return;
		Init();

		// Clears the shared spend table so that EndProgressionEvent reports only what was recorded
		// after this start.
		Globals.gSpendInLevelResources.Clear();

		string locationLinearStrId = GetLevelLinearStrIdForProgresionEvent(islandId, levelId);

		DevToDev.LocationEventParams locationParams = new DevToDev.LocationEventParams();

		DevToDev.Analytics.StartProgressionEvent(locationLinearStrId, locationParams);
	}

	public static void EndProgressionEvent(int islandId, int levelId, bool success, int starsCount, int difficulty, int crownLevel)
	{
		if (!m_needSendEvents)
			return;
		// Inventory is reported before the end event. ReportInventoryCount runs Init itself.
		ReportInventoryCount();

		Init();

		string locationLinearStrId = GetLevelLinearStrIdForProgresionEvent(islandId, levelId);

		DevToDev.LocationEventParams locationParams = new DevToDev.LocationEventParams();
		Dictionary<string, int> earn = new Dictionary<string, int>();
		earn.Add("stars", starsCount);
		locationParams.SetEarned(earn);

		// Writes the crown level into the shared table under "crown", replacing any earlier value,
		// so it is sent with the spent resources.
		Globals.gSpendInLevelResources["crown"] = crownLevel;

		// Copies the shared table into a new dictionary, so the SDK gets its own dictionary before
		// the table is cleared below.
		Dictionary<string, int> spent = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> elem in Globals.gSpendInLevelResources)
		{
			spent.Add(elem.Key, elem.Value);
		}
		locationParams.SetSpent(spent);

		locationParams.SetSuccessfulCompletion(success);
		locationParams.SetDifficulty(difficulty);

		DevToDev.Analytics.EndProgressionEvent(locationLinearStrId, locationParams);

		// After this clear, a second end call without a new start would report only the "crown"
		// entry.
		Globals.gSpendInLevelResources.Clear();
	}
}
