using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public partial class GameBoard : BaseBoard
{
	public override void Init()
	{
		base.Init();
		m_overDlgFadeImage = GameObject.Find("OverDlgFadeObj");
		m_overDlgFadeImage.SetActive(false);
		m_hudLayer = GameObject.Find("HudLayer");
		if (!m_hudLayer)
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		m_cardsLayer = GameObject.Find("CardsLayer");
		if (!m_cardsLayer)
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		m_beforeCardsLayerDarkImageObj = new GameObject("before_cards_dark_object");
		Image image = m_beforeCardsLayerDarkImageObj.AddComponent<Image>();
		image.sprite = Resources.Load<Sprite>("Images/fade");
		m_overCardsAndHudLayer = GameObject.Find("OverCardsAndHudLayer");
		if (!m_overCardsAndHudLayer)
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		GameObject gameObject = GameObject.Find("BackLayerTransfered");
		if (!gameObject)
		{
			if (Globals.gMapBackdId != 1 || Globals.gGameBoardId != 1)
			{
				CommonFunctions.myassert(false, string.Empty);
			}
			gameObject = GameObject.Find("BackLayer");
			Object.DontDestroyOnLoad(gameObject);
			GameObject gameObject2 = Resources.Load("prefabs/map_back_01") as GameObject;
			GameObject gameObject3 = Object.Instantiate(gameObject2);
			gameObject3.transform.SetParent(gameObject.transform);
			gameObject3.transform.localPosition = new Vector3(0f, 0f, 0f);
			gameObject3.transform.localScale = new Vector3(1f, 1f, 1f);
			CommonFunctions.ApplayScaleToPSObjects(gameObject3, Globals.gLowResolutionScale * Globals.gNeedBackScale);
			gameObject3.name = gameObject2.name;
			gameObject.name = "BackLayerTransfered";
			gameObject.transform.localScale = new Vector3(Globals.gLowResolutionScale * Globals.gNeedBackScale, Globals.gLowResolutionScale * Globals.gNeedBackScale, 1f);
			CommonFunctions.SetAllChildsSortingLayer("BackLayer", gameObject3);
			CommonFunctions.InitMapBackObjectsInitPosition(1, gameObject3);
		}
		else
		{
			GameObject gameObject4 = GameObject.Find("BackLayer");
			Object.Destroy(gameObject4);
		}
		m_mapBackObj = gameObject.transform.GetChild(0).gameObject;
		m_mapBackObjId = CommonFunctions.GetMapBackIdByName(m_mapBackObj.name);
		if (m_mapBackObjId == 1000)
		{
			if (Globals.gActiveAdventure != null)
			{
				if (Globals.gActiveAdventure.m_adventureLevels.Count <= Globals.gGameBoardId - 1)
				{
					m_dragonLevel = true;
					m_cardNotInComboScores = 0;
					Globals.gLastLevelInfo.m_dragonLevel = true;
				}
			}
			else
			{
				CommonFunctions.myassert(false, string.Empty);
			}
		}
		RemoveNewYearParticelsIfNeed();
		if (m_mapBackObjId != 1000 && Globals.gGameBoardId == CommonFunctions.GetLevelsInLocationCount(m_mapBackObjId) + 1)
		{
			ChangeBackToOtherPrefab("back_chest");
			CommonFunctions.InitMapBackObjectsInitPosition(1001, m_mapBackObj);
			CommonFunctions.ApplayLevelButtonsShiftToBackParalax(m_mapBackObj, 1001, 0f, m_selectLevelButtonsMinShift, m_selectLevelButtonsMaxShift);
			m_levelChestId = 1;
			Globals.gGameApp.CacheChestDialogPrefab();
		}
		m_layersToBlockRaycast.Add(m_hudLayer);
		m_layersToBlockRaycast.Add(m_cardsLayer);
	}
	public override void EndLoadingOtherScene()
	{
		if (m_levelChestId != -1)
		{
			int num = m_mapBackObjId;
			if (m_wasCreateLevelWinDialog && num + 1 <= Globals.gMapBacksCount)
			{
				num++;
			}
			ChangeBackToOtherPrefab("map_back_" + num.ToString("D2"));
		}
		if (m_dragonLevel && m_dragon != null)
		{
			Object.Destroy(m_dragon);
			m_dragon = null;
			if (Globals.gActiveAdventure == null)
			{
				int maxAvailableBackId = CommonFunctions.GetMaxAvailableBackId();
				ChangeBackToOtherPrefab("map_back_" + maxAvailableBackId.ToString("D2"));
			}
		}
		if (m_wasSkipedTutorAndFirstLevels)
		{
			ChangeBackToOtherPrefab("map_back_02");
		}
	}
	private void ChangeBackToOtherPrefab(string prefabName)
	{
		Transform parent = m_mapBackObj.transform.parent;
		parent.DetachChildren();
		Object.Destroy(m_mapBackObj);
		GameObject gameObject = Resources.Load("prefabs/" + prefabName) as GameObject;
		m_mapBackObj = Object.Instantiate(gameObject);
		m_mapBackObj.transform.SetParent(parent);
		m_mapBackObj.transform.localPosition = new Vector3(0f, 0f, 0f);
		m_mapBackObj.transform.localScale = new Vector3(1f, 1f, 1f);
		CommonFunctions.ApplayScaleToPSObjects(m_mapBackObj, Globals.gLowResolutionScale);
		m_mapBackObj.name = gameObject.name;
		CommonFunctions.SetAllChildsSortingLayer("BackLayer", m_mapBackObj);
	}
	private void SetBeforeCardsLayerDarkImageAlpha(float needAlpha = 0.5f)
	{
		if (needAlpha > 0f)
		{
			m_beforeCardsLayerDarkImageObj.SetActive(true);
			if (m_additionalTaskVisualization != null)
			{
				m_additionalTaskVisualization.transform.SetParent(m_hudLayer.transform);
			}
		}
		LeanTween.value(m_beforeCardsLayerDarkImageObj, m_beforeCardsLayerDarkImageObj.GetComponent<Image>().color.a, needAlpha, 0.35f).setOnUpdate(delegate (float value)
		{
			Color color = new Color(1f, 1f, 1f, value);
			m_beforeCardsLayerDarkImageObj.GetComponent<Image>().color = color;
		}).setOnComplete(delegate
		{
			if (needAlpha == 0f)
			{
				m_beforeCardsLayerDarkImageObj.SetActive(false);
				if (m_additionalTaskVisualization != null)
				{
					m_additionalTaskVisualization.transform.SetParent(m_overCardsAndHudLayer.transform);
				}
			}
		});
	}
	private void CreateMapBackDarkColorObj()
	{
		Transform transform = m_mapBackObj.transform.Find("map_dark_fade");
		if (!transform)
		{
			m_mapDarkFade = new GameObject("map_dark_fade");
			m_mapDarkFade.AddComponent<Image>().sprite = Resources.Load<Sprite>("Images/fade");
			m_mapDarkFade.gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(Globals.gGameWidth, Globals.gGameHeight);
			m_mapDarkFade.transform.SetParent(m_mapBackObj.transform);
			UnityEngine.Canvas canvas = m_mapDarkFade.AddComponent<UnityEngine.Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingOrder = 25;
			canvas.sortingLayerName = "BackLayer";
			m_mapDarkFade.AddComponent<CanvasGroup>().alpha = 0f;
		}
		else if (m_mapDarkFade == null)
		{
			transform.SetParent(null);
			Object.Destroy(transform.gameObject);
			CreateMapBackDarkColorObj();
		}
	}
	public void SetIgnoreInputTime(float ignoreTime)
	{
		if (ignoreTime > m_ignoreInputTimeLeft)
		{
			m_ignoreInputTimeLeft = ignoreTime;
		}
	}
	public void SkipTask()
	{
		if (m_additionalTask != null)
		{
			m_additionalTask.CompleteForCoins();
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		LeanTween.delayedCall(1.5f, delegate
		{
			ChekIfNeedWinDialog(false, false);
		});
	}
	public void AddCardsFromBuyDialog(int cardsCount, bool incBuyCardUseId)
	{
		MusicManager.Instance.m_needMusicVolumeMult2 = 1f;
		if (incBuyCardUseId)
		{
			m_buyCardsUseId++;
		}
		m_deck.AddCardsFromBuyCardsDlg();
	}
	private void CreateDragonIfNeed()
	{
		if (!m_dragonLevel)
		{
			return;
		}
		if ((bool)m_dragon)
		{
			return;
		}
		GameObject gameObject = Resources.Load("prefabs/GameBoard/dragon_adventure") as GameObject;
		m_dragon = Object.Instantiate(gameObject);
		m_dragon.transform.SetParent(m_mapBackObj.transform.parent);
		m_dragon.transform.localScale = new Vector3(1f, 1f, 1f);
		m_dragon.transform.localPosition = new Vector3(40f, 176f, 0f);
	}
	private void MakeChangesOnHudOfNeed()
	{
		if (m_dragonLevel && !m_wasCreatedDragonHud)
		{
			m_wasCreatedDragonHud = true;
			GameObject gameObject = new GameObject("hud_top_element");
			Image image = gameObject.AddComponent<Image>();
			image.sprite = m_gameboardAtlasedImages["dragon_avatar"];
			image.SetNativeSize();
			gameObject.transform.SetParent(m_hudTopBack.transform);
			gameObject.transform.localPosition = new Vector3(Globals.gGameWidth / (2f * Globals.gNeedHudScale) - 75f, 0f, 0f);
			gameObject.transform.localScale = new Vector3(1f, 1f, 1f);
			UnityEngine.Canvas canvas = gameObject.AddComponent<UnityEngine.Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingLayerName = "HudLayer";
			canvas.sortingOrder = 4;
		}
	}
	private void ParseXml()
	{
		CreateRandomCardNamesList();
		string text = "data/game_boards/loc_" + m_mapBackObjId + "/level_" + Globals.gGameBoardId;
		if (m_mapBackObjId == 1000)
		{
			int key = 2;
			int num = 10;
			if (Globals.gActiveAdventure != null && Globals.gActiveAdventure.m_adventureLevels.Count > Globals.gGameBoardId - 1)
			{
				key = Globals.gActiveAdventure.m_adventureLevels[Globals.gGameBoardId - 1].Key;
				num = Globals.gActiveAdventure.m_adventureLevels[Globals.gGameBoardId - 1].Value;
				text = "data/game_boards/loc_" + key + "/level_" + num;
			}
			else
			{
				int num2 = Random.Range(1, 5);
				text = "data/game_boards/dragon_treasure/level_" + num2;
				m_dragonLevel = true;
			}
		}
		else if (Globals.gGameBoardId == CommonFunctions.GetLevelsInLocationCount(m_mapBackObjId) + 1)
		{
			text = "data/game_boards/loc_" + m_mapBackObjId + "/level_chest_" + m_levelChestId;
		}
		MakeChangesOnHudOfNeed();
		TextAsset textAsset = Resources.Load(text) as TextAsset;
		System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
		xmlDocument.LoadXml(textAsset.text);
		System.Xml.XmlNode documentElement = xmlDocument.DocumentElement;
		if (documentElement == null)
		{
			CommonFunctions.myassert(false, "Root element not found or xml doesn't load!");
			return;
		}
		foreach (System.Xml.XmlAttribute attribute in documentElement.Attributes)
		{
			if (attribute.Name == "force_opened_card")
			{
				m_forceOpenedCardInDeckName = attribute.Value;
				DeleteCardNameAndSuitFromRandomList(attribute.Value);
			}
		}
		List<CardFromXmlInfo> list = new List<CardFromXmlInfo>();
		foreach (System.Xml.XmlNode childNode in documentElement.ChildNodes)
		{
			if (childNode.Name != "Object")
			{
				continue;
			}
			foreach (System.Xml.XmlAttribute attribute2 in childNode.Attributes)
			{
				if (attribute2.Name == "image")
				{
					string fileNameFromPath = CommonFunctions.GetFileNameFromPath(attribute2.Value);
					if (IsCardNameAndSuit(fileNameFromPath))
					{
						RemoveCardNameAndSuitFromPossibleRandom(fileNameFromPath);
					}
				}
			}
		}
		foreach (System.Xml.XmlNode childNode2 in documentElement.ChildNodes)
		{
			if (childNode2.Name != "Object")
			{
				continue;
			}
			CardFromXmlInfo cardFromXmlInfo = new CardFromXmlInfo();
			foreach (System.Xml.XmlAttribute attribute3 in childNode2.Attributes)
			{
				if (attribute3.Name == "image")
				{
					cardFromXmlInfo.SetName(CommonFunctions.GetFileNameFromPath(attribute3.Value));
				}
				else if (attribute3.Name == "render_queue")
				{
					int parsedNumberRQ = 0;
					CommonFunctions.myassert(int.TryParse(attribute3.Value, out parsedNumberRQ), string.Empty);
					cardFromXmlInfo.SetRQ(parsedNumberRQ);
				}
				else if (attribute3.Name == "angle")
				{
					float parsedValue = 0f;
					CommonFunctions.myassert(float.TryParse(attribute3.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedValue), string.Empty);
					cardFromXmlInfo.SetAngle((int)parsedValue);
				}
				else if (attribute3.Name == "scale")
				{
					string[] array = attribute3.Value.Split(' ');
					if (array.Length == 2)
					{
						float parsedValue2 = 0f;
						float parsedValue3 = 0f;
						CommonFunctions.myassert(float.TryParse(array[0], Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedValue2), string.Empty);
						CommonFunctions.myassert(float.TryParse(array[1], Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedValue3), string.Empty);
						cardFromXmlInfo.SetScale(new Vector2(parsedValue2, parsedValue3));
					}
					else
					{
						CommonFunctions.myassert(false, string.Empty);
					}
				}
				else if (attribute3.Name == "command_2")
				{
					cardFromXmlInfo.m_commands = new List<string>();
					string[] array = attribute3.Value.Split(' ');
					for (int i = 0; i < array.Length; i++)
					{
						cardFromXmlInfo.m_commands.Add(array[i]);
					}
				}
				else
				{
					if (!(attribute3.Name == "center_pos"))
					{
						continue;
					}
					string[] array2 = attribute3.Value.Split(' ');
					if (array2.Length == 2)
					{
						int parsedX = 0;
						int parsedY = 0;
						CommonFunctions.myassert(int.TryParse(array2[0], out parsedX), string.Empty);
						CommonFunctions.myassert(int.TryParse(array2[1], out parsedY), string.Empty);
						int x = -(Globals.gDefaultGameWidth / 2 - parsedX);
						int y = -(Globals.gDefaultGameHeight / 2 - (Globals.gDefaultGameHeight - parsedY));
						Vector3 pos = new Vector3(x, y, 0f);
						cardFromXmlInfo.SetPos(pos);
					}
					else
					{
						CommonFunctions.myassert(false, string.Empty);
					}
				}
			}
			list.Add(cardFromXmlInfo);
		}
		FilterCardsInfoList(list);
		CreateCardsFromInfoList(list);
	}
	public void StartFlyStoneToDragon()
	{
		if (!m_dragonLevel)
		{
			return;
		}
		GameObject gameObject = Resources.Load("prefabs/GameBoard/dragon_hit") as GameObject;
		GameObject stoneToDamage = Object.Instantiate(gameObject);
		stoneToDamage.transform.SetParent(m_overCardsAndHudLayer.transform);
		stoneToDamage.transform.position = new Vector3(20f * Globals.gNeedHudScale, -Globals.gGameHeight / 2 + 350f * Globals.gNeedHudScale);
		stoneToDamage.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);
		CommonFunctions.ApplayScaleToPSObjects(stoneToDamage, Globals.gNeedHudScale);
		Vector3 posToFly = m_dragon.transform.position - new Vector3(0f, Globals.gLowResolutionScale * Globals.gNeedBackScale * 250f, 0f);
		Vector3 direction = m_boosterRemoveCardsButton.transform.position - posToFly;
		direction.z = 0f;
		Vector3 from = new Vector3(-1f, 1f, 0f);
		float to = Vector3.Angle(direction, from);
		float num = 1f;
		LeanTween.rotateLocal(stoneToDamage.gameObject, new Vector3(0f, 0f, to), num / 3f);
		float magnitude = (stoneToDamage.transform.position - posToFly).magnitude;
		num = 1.5f * magnitude / Globals.gGameHeight;
		if (num < 0.7f)
		{
			num = 0.7f;
		}
		Transform transform = stoneToDamage.transform.Find("blu_meteor");
		if ((bool)transform)
		{
			LeanTween.alphaCanvas(transform.GetComponent<CanvasGroup>(), 0f, 0.3f).setDelay(num);
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		LeanTween.delayedCall(num - 0.7f, delegate
		{
			GameObject gameObject2 = Resources.Load<GameObject>("Prefabs/GameBoard/dragon_hit_explosion");
			GameObject removeCardExplosionObj = Object.Instantiate(gameObject2);
			removeCardExplosionObj.transform.SetParent(m_overCardsAndHudLayer.transform);
			removeCardExplosionObj.transform.localScale = new Vector3(1f, 1f, 1f);
			removeCardExplosionObj.transform.localPosition = posToFly;
			CommonFunctions.ApplayScaleToPSObjects(removeCardExplosionObj, m_cardsLayerScale);
			LeanTween.delayedCall(3f, delegate
			{
				Object.Destroy(removeCardExplosionObj);
			});
		});
		string damageTriggerName = "damage_right";
		int num2 = -1;
		if (Random.Range(0f, 100f) > 50f)
		{
			damageTriggerName = "damage_left";
			num2 = 1;
		}
		SoundsManager.Instance.PlaySound("dragon_damage", 0f, false);
		Vector3[] pathVector = CommonFunctions.BuildFlyCurve(stoneToDamage.transform.position, posToFly, num2 * 90f, 0.3f, 2f);
		LeanTween.move(stoneToDamage.gameObject, pathVector, num).setEase(LeanTweenType.easeInCubic).setOnComplete(delegate
		{
			CommonFunctions.StopAllParticleSystems(stoneToDamage.gameObject, 1f, false);
			if (m_gameplayFinsihed)
			{
				damageTriggerName = "die";
			}
			m_dragon.GetComponent<Animator>().SetTrigger(damageTriggerName);
		});
		LeanTween.delayedCall(num + 2f, delegate
		{
			Object.Destroy(stoneToDamage.gameObject);
		});
	}
	public void AdditionalCardStartFlyToDeck()
	{
		if (!m_dragonLevel)
		{
			return;
		}
	}
	private bool IsLockerObjFromXml(string cardName)
	{
		if (cardName == "holder_card")
		{
			return true;
		}
		if (cardName == "geyser")
		{
			return true;
		}
		if (cardName == "geyser_stone")
		{
			return true;
		}
		if (cardName == "swamp_slug")
		{
			return true;
		}
		if (cardName == "swamp_mushroom")
		{
			return true;
		}
		if (cardName == "runa_1")
		{
			return true;
		}
		if (cardName == "waterfall_card_locker")
		{
			return true;
		}
		if (cardName == "wineskin")
		{
			return true;
		}
		if (cardName == "liana")
		{
			return true;
		}
		if (cardName == "crystal")
		{
			return true;
		}
		if (cardName == "crystal_hammer")
		{
			return true;
		}
		if (cardName == "lizzard" || cardName == "lizzard_big")
		{
			return true;
		}
		if (cardName == "coral" || cardName == "coral_big")
		{
			return true;
		}
		if (cardName == "coral_fish" || cardName == "coral_fish_must")
		{
			return true;
		}
		if (cardName == "lizzard_food" || cardName == "lizzard_food_must")
		{
			return true;
		}
		if (cardName == "portal")
		{
			return true;
		}
		if (cardName == "liana_sword")
		{
			return true;
		}
		if (cardName == "flower")
		{
			return true;
		}
		if (cardName == "broom_leaf_remover" || cardName == "broom_leaf_remover_must")
		{
			return true;
		}
		if (cardName == "hammer")
		{
			return true;
		}
		if (cardName == "phoenix_snowcard_remover")
		{
			return true;
		}
		if (cardName == "scarab_lava_card_remover")
		{
			return true;
		}
		if (cardName == "peacock")
		{
			return true;
		}
		if (cardName == "peacock_hammer")
		{
			return true;
		}
		return false;
	}
	private void FilterCardsInfoList(List<CardFromXmlInfo> cardsListFromXmlInfo)
	{
		List<string> list = new List<string>
		{
			"phoenix_snowcard_remover",
			"crystal_hammer"
		};
		Dictionary<string, int> dictionary = new Dictionary<string, int>();
		for (int i = 0; i < cardsListFromXmlInfo.Count; i++)
		{
			if (!list.Contains(cardsListFromXmlInfo[i].m_name))
			{
				continue;
			}
			if (!dictionary.ContainsKey(cardsListFromXmlInfo[i].m_name))
			{
				dictionary[cardsListFromXmlInfo[i].m_name] = 1;
			}
			else
			{
				dictionary[cardsListFromXmlInfo[i].m_name]++;
			}
		}
		if (dictionary.Count <= 0)
		{
			return;
		}
		Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
		Dictionary<string, int> dictionary3 = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> item in dictionary)
		{
			int num = item.Value;
			int value = Random.Range(0, num);
			dictionary2[item.Key] = value;
			dictionary3[item.Key] = 0;
		}
		for (int j = 0; j < cardsListFromXmlInfo.Count; j++)
		{
			if (!dictionary.ContainsKey(cardsListFromXmlInfo[j].m_name))
			{
				continue;
			}
			int num2 = dictionary3[cardsListFromXmlInfo[j].m_name]++;
			if (num2 != dictionary2[cardsListFromXmlInfo[j].m_name])
			{
				cardsListFromXmlInfo.RemoveAt(j);
				j--;
			}
		}
	}
	public void FlowerBeeWasRemoved(GameObject gameObject)
	{
	}
	private void CreateCardsFromInfoList(List<CardFromXmlInfo> cardsListFromXmlInfo)
	{
		List<CardFromXmlInfo> list2 = (cardsListFromXmlInfo = CommonFunctions.SortCardsFromXmlInfo(cardsListFromXmlInfo));
		GameObject gameObject = Resources.Load("prefabs/cards/card") as GameObject;
		for (int i = 0; i < cardsListFromXmlInfo.Count; i++)
		{
			GameObject gameObject2 = null;
			GameObject gameObject3 = null;
			bool flag = false;
			bool forceCantBeSkiped = false;
			string text = string.Empty;
			int newHealthForGameplayOnly = -1;
			bool forceClosedOnStartBoard = false;
			if (!IsLockerObjFromXml(cardsListFromXmlInfo[i].m_name))
			{
				gameObject2 = Object.Instantiate(gameObject);
				Card component = gameObject2.GetComponent<Card>();
				component.Init(this);
				m_cards.Add(component);
				component.SetSuitAndNameFromXml(cardsListFromXmlInfo[i].m_name, cardsListFromXmlInfo[i].m_commands);
				component.m_posFromXml = cardsListFromXmlInfo[i].m_pos;
				component.m_anglesFromXml = new Vector3(0f, 0f, cardsListFromXmlInfo[i].m_angle);
				if (cardsListFromXmlInfo[i].m_name == "random_card_swamp")
				{
					flag = true;
					text = "swamp_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_waterfall")
				{
					flag = true;
					text = "waterfall_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_forge" || cardsListFromXmlInfo[i].m_name == "random_card_forge_closed")
				{
					if (cardsListFromXmlInfo[i].m_name == "random_card_forge_closed")
					{
						forceClosedOnStartBoard = true;
					}
					flag = true;
					text = "forge_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_key")
				{
					flag = true;
					text = "key_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_stone")
				{
					flag = true;
					text = "stone_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_exploding_barrel")
				{
					flag = true;
					text = "exploding_barrel";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_crab")
				{
					flag = true;
					text = "crab";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_flower_bee")
				{
					flag = true;
					text = "flower_bee_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_leaf")
				{
					flag = true;
					text = "leaf_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_snow")
				{
					flag = true;
					text = "snow_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_lava")
				{
					flag = true;
					text = "lava_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_flashlight")
				{
					flag = true;
					text = "flashlight_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_candle")
				{
					flag = true;
					text = "candle_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_spices")
				{
					flag = true;
					text = "spices_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_wineskin")
				{
					flag = true;
					text = "wineskin_card";
				}
			}
			else
			{
				if (cardsListFromXmlInfo[i].m_name == "geyser")
				{
					cardsListFromXmlInfo[i].m_pos.y -= 546f;
				}
				flag = true;
				if (cardsListFromXmlInfo[i].m_name == "runa_1")
				{
					text = "runa";
				}
				else if (cardsListFromXmlInfo[i].m_name == "lizzard_big")
				{
					text = "lizzard";
					newHealthForGameplayOnly = 1;
				}
				else if (cardsListFromXmlInfo[i].m_name == "broom_leaf_remover_must")
				{
					text = "broom_leaf_remover";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "lizzard_food_must")
				{
					text = "lizzard_food";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "coral_fish_must")
				{
					text = "coral_fish";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "coral_big")
				{
					text = "coral";
					newHealthForGameplayOnly = 2;
				}
			}
			if (flag)
			{
				GameObject gameObject4 = null;
				if (text.Length == 0)
				{
					gameObject4 = Resources.Load("prefabs/cards/" + cardsListFromXmlInfo[i].m_name) as GameObject;
				}
				else
				{
					gameObject4 = Resources.Load("prefabs/cards/" + text) as GameObject;
				}
				gameObject3 = Object.Instantiate(gameObject4);
				gameObject3.name = gameObject4.name;
				CardsLocker component2 = gameObject3.GetComponent<CardsLocker>();
				component2.Init(this);
				component2.m_notSkipableFromXml = forceCantBeSkiped;
				m_cardLockers.Add(component2);
				if (newHealthForGameplayOnly != -1)
				{
					component2.m_health = newHealthForGameplayOnly;
				}
			}
			if ((bool)gameObject2)
			{
				gameObject2.transform.SetParent(m_cardsLayer.transform);
				gameObject2.transform.localPosition = cardsListFromXmlInfo[i].m_pos;
				gameObject2.transform.localScale = new Vector3(1f, 1f, 1f);
				Vector3 localEulerAngles = gameObject2.transform.localEulerAngles;
				localEulerAngles.z = cardsListFromXmlInfo[i].m_angle;
				gameObject2.transform.localEulerAngles = localEulerAngles;
				gameObject2.GetComponent<Card>().m_forceClosedOnStartBoard = forceClosedOnStartBoard;
			}
			if ((bool)gameObject3)
			{
				gameObject3.transform.SetParent(m_cardsLayer.transform);
				gameObject3.transform.localPosition = cardsListFromXmlInfo[i].m_pos;
				gameObject3.transform.localScale = new Vector3(cardsListFromXmlInfo[i].m_scale.x, cardsListFromXmlInfo[i].m_scale.y, 1f);
				CommonFunctions.ApplayScaleToPSObjects(gameObject3, m_cardsLayerScale);
				Vector3 localEulerAngles2 = gameObject3.transform.localEulerAngles;
				localEulerAngles2.z = cardsListFromXmlInfo[i].m_angle;
				gameObject3.transform.localEulerAngles = localEulerAngles2;
				CardsLocker component3 = gameObject3.GetComponent<CardsLocker>();
				component3.m_scaleFromXml.x = cardsListFromXmlInfo[i].m_scale.x;
				component3.m_scaleFromXml.y = cardsListFromXmlInfo[i].m_scale.y;
				if ((bool)gameObject2)
				{
					gameObject2.GetComponent<Card>().AttachLocker(component3);
				}
			}
		}
		ChangePortalLockersScaleOnStart();
		SetCardsOrderInLayerFromSybling();
		MakeActionAfterCardsAndLockersWasCreated();
	}
}
