/*
 * Sets up a game board scene and loads its level. Init finds the scene layers and keeps one
 * backdrop layer alive across scene loads, swapping in a chest backdrop or flagging a dragon level
 * where needed. ParseXml uses the backdrop id and chest id that Init stores to pick a level XML,
 * turns each Object node into a CardFromXmlInfo, and passes the list through FilterCardsInfoList
 * and CreateCardsFromInfoList to build cards and lockers. EndLoadingOtherScene puts a map backdrop
 * back on the shared layer before the next scene. Other helpers drive the dark overlays, the
 * dragon and its HUD avatar, and the stone that flies at the dragon.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public partial class GameBoard : BaseBoard
{
	/// <summary>
	/// Finds the named scene layers and asserts when one is missing. It then makes sure exactly one
	/// backdrop layer is in use, reads the backdrop id from it, and decides whether this board is a
	/// dragon level or a chest level. It also fills m_layersToBlockRaycast.
	/// </summary>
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
		// This object is created without a parent here. SetBeforeCardsLayerDarkImageAlpha
		// activates it, fades it and deactivates it.
		m_beforeCardsLayerDarkImageObj = new GameObject("before_cards_dark_object");
		Image image = m_beforeCardsLayerDarkImageObj.AddComponent<Image>();
		image.sprite = Resources.Load<Sprite>("Images/fade");
		m_overCardsAndHudLayer = GameObject.Find("OverCardsAndHudLayer");
		if (!m_overCardsAndHudLayer)
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		// The backdrop layer is carried across scene loads under this name. If it is not found,
		// this is the first board, so the code asserts that both gMapBackdId and gGameBoardId are
		// 1.
		GameObject backLayer = GameObject.Find("BackLayerTransfered");
		if (!backLayer)
		{
			if (Globals.gMapBackdId != 1 || Globals.gGameBoardId != 1)
			{
				CommonFunctions.myassert(false, string.Empty);
			}
			backLayer = GameObject.Find("BackLayer");
			// DontDestroyOnLoad keeps the layer alive through scene loads. The rename below makes
			// every later Init find it and take the else branch.
			Object.DontDestroyOnLoad(backLayer);
			GameObject mapBackPrefab = Resources.Load("prefabs/map_back_01") as GameObject;
			GameObject mapBackObj = Object.Instantiate(mapBackPrefab);
			mapBackObj.transform.SetParent(backLayer.transform);
			mapBackObj.transform.localPosition = new Vector3(0f, 0f, 0f);
			mapBackObj.transform.localScale = new Vector3(1f, 1f, 1f);
			CommonFunctions.ApplayScaleToPSObjects(mapBackObj, Globals.gLowResolutionScale * Globals.gNeedBackScale);
			mapBackObj.name = mapBackPrefab.name;
			backLayer.name = "BackLayerTransfered";
			// The layer is scaled by the product of both scales. For example, 0.5 * 2 gives 1, so
			// the backdrop shows at unit size.
			backLayer.transform.localScale = new Vector3(Globals.gLowResolutionScale * Globals.gNeedBackScale, Globals.gLowResolutionScale * Globals.gNeedBackScale, 1f);
			CommonFunctions.SetAllChildsSortingLayer("BackLayer", mapBackObj);
			CommonFunctions.InitMapBackObjectsInitPosition(1, mapBackObj);
		}
		else
		{
			// A transferred layer already exists, so the scene's own fresh BackLayer is destroyed
			// and only the persistent one stays.
			Object.Destroy(GameObject.Find("BackLayer"));
		}
		// Reads the backdrop as child 0 of the layer. ChangeBackToOtherPrefab detaches the old
		// backdrop, so after a swap the new one is child 0.
		m_mapBackObj = backLayer.transform.GetChild(0).gameObject;
		m_mapBackObjId = CommonFunctions.GetMapBackIdByName(m_mapBackObj.name);
		// For backdrop id 1000 the level comes from the active adventure. If no adventure is
		// active, the code only asserts.
		if (m_mapBackObjId == 1000)
		{
			if (Globals.gActiveAdventure != null)
			{
				// The adventure has no entry for this board. For example, with 3 levels and board
				// id 4, 3 <= 3 holds, so the board becomes a dragon level and its combo score is
				// reset.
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
		// A board one past the location's level count is a chest level. For example, a location
		// with 15 levels and board id 16 matches. The backdrop becomes back_chest, and
		// m_levelChestId = 1 makes ParseXml load level_chest_1.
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
	/// <summary>
	/// Puts a map backdrop back on the persistent layer before another scene loads. The branches
	/// run in order, and each one calls ChangeBackToOtherPrefab, so the last matching branch
	/// decides which backdrop stays.
	/// </summary>
	public override void EndLoadingOtherScene()
	{
		if (m_levelChestId != -1)
		{
			int mapBackId = m_mapBackObjId;
			// After a win, the next location's backdrop is shown, unless that would exceed
			// gMapBacksCount. For example, with id 3, a win and a count of 5, "D2" gives
			// "map_back_04". Without a win it stays "map_back_03".
			if (m_wasCreateLevelWinDialog && mapBackId + 1 <= Globals.gMapBacksCount)
			{
				mapBackId++;
			}
			ChangeBackToOtherPrefab("map_back_" + mapBackId.ToString("D2"));
		}
		if (m_dragonLevel && m_dragon != null)
		{
			// The dragon sits under the persistent backdrop layer (see CreateDragonIfNeed), so it
			// has to be destroyed here, or it would carry over into the next scene.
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
	/// <summary>
	/// Replaces the current backdrop with prefabs/&lt;prefabName&gt; under the same parent.
	/// Object.Destroy only takes effect at the end of the frame. Detaching first stops the old
	/// object from still being counted as a child of the layer in the meantime.
	/// </summary>
	private void ChangeBackToOtherPrefab(string prefabName)
	{
		Transform parent = m_mapBackObj.transform.parent;
		parent.DetachChildren();
		Object.Destroy(m_mapBackObj);
		GameObject prefab = Resources.Load("prefabs/" + prefabName) as GameObject;
		m_mapBackObj = Object.Instantiate(prefab);
		m_mapBackObj.transform.SetParent(parent);
		m_mapBackObj.transform.localPosition = new Vector3(0f, 0f, 0f);
		m_mapBackObj.transform.localScale = new Vector3(1f, 1f, 1f);
		// Here the particle systems get only gLowResolutionScale. The parent layer already carries
		// the scale set in Init.
		CommonFunctions.ApplayScaleToPSObjects(m_mapBackObj, Globals.gLowResolutionScale);
		m_mapBackObj.name = prefab.name;
		CommonFunctions.SetAllChildsSortingLayer("BackLayer", m_mapBackObj);
	}
	/// <summary>
	/// Fades the dark image from its current alpha to needAlpha over 0.35 s. A positive target
	/// activates it right away. A target of exactly 0 deactivates it only when the tween ends, so
	/// the fade-out stays visible.
	/// </summary>
	private void SetBeforeCardsLayerDarkImageAlpha(float needAlpha = 0.5f)
	{
		if (needAlpha > 0f)
		{
			m_beforeCardsLayerDarkImageObj.SetActive(true);
			if (m_additionalTaskVisualization != null)
			{
				// While the darkening is shown, the additional task visualization moves into the
				// HUD layer. It moves back to the over-cards layer only after a fade to 0 has
				// finished.
				m_additionalTaskVisualization.transform.SetParent(m_hudLayer.transform);
			}
		}
		LeanTween.value(m_beforeCardsLayerDarkImageObj, m_beforeCardsLayerDarkImageObj.GetComponent<Image>().color.a, needAlpha, 0.35f).setOnUpdate(delegate (float value)
		{
			// The tint stays white, and only the alpha changes.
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
	/// <summary>
	/// Makes sure the current backdrop has one full-screen "map_dark_fade" child with its own
	/// canvas. It sits at sorting order 25 in BackLayer and starts at CanvasGroup alpha 0, so it is
	/// invisible.
	/// </summary>
	private void CreateMapBackDarkColorObj()
	{
		Transform darkFadeTransform = m_mapBackObj.transform.Find("map_dark_fade");
		if (!darkFadeTransform)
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
			// The child is unparented before Destroy. The destroy is deferred, so the recursive
			// call's Find would otherwise find it again and recurse without end.
			darkFadeTransform.SetParent(null);
			Object.Destroy(darkFadeTransform.gameObject);
			CreateMapBackDarkColorObj();
		}
	}
	/// <summary>
	/// Finishes the additional task for coins and checks for the win dialog 1.5 s later. If no task
	/// exists, it asserts but still schedules the check.
	/// </summary>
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
	/// <summary>
	/// Resets the music volume multiplier to 1 and, when asked, counts one more buy-dialog use
	/// before the deck adds the bought cards.
	/// </summary>
	public void AddCardsFromBuyDialog(int cardsCount, bool incBuyCardUseId)
	{
		MusicManager.Instance.m_needMusicVolumeMult2 = 1f;
		if (incBuyCardUseId)
		{
			m_buyCardsUseId++;
		}
		m_deck.AddCardsFromBuyCardsDlg();
	}
	/// <summary>
	/// Spawns the dragon once, and only on dragon levels. It is parented to the backdrop layer, so
	/// it takes that layer's scale and stays at the fixed local offset (40, 176).
	/// </summary>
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
		GameObject dragonPrefab = Resources.Load("prefabs/GameBoard/dragon_adventure") as GameObject;
		m_dragon = Object.Instantiate(dragonPrefab);
		m_dragon.transform.SetParent(m_mapBackObj.transform.parent);
		m_dragon.transform.localScale = new Vector3(1f, 1f, 1f);
		m_dragon.transform.localPosition = new Vector3(40f, 176f, 0f);
	}
	/// <summary>
	/// Adds the dragon avatar to the top HUD once per board. Its x is half the HUD width in
	/// unscaled units minus 75. For example, a width of 1080 and a scale of 1 give 540 - 75 = 465.
	/// </summary>
	private void MakeChangesOnHudOfNeed()
	{
		if (m_dragonLevel && !m_wasCreatedDragonHud)
		{
			m_wasCreatedDragonHud = true;
			GameObject dragonAvatar = new GameObject("hud_top_element");
			Image image = dragonAvatar.AddComponent<Image>();
			image.sprite = m_gameboardAtlasedImages["dragon_avatar"];
			image.SetNativeSize();
			dragonAvatar.transform.SetParent(m_hudTopBack.transform);
			dragonAvatar.transform.localPosition = new Vector3(Globals.gGameWidth / (2f * Globals.gNeedHudScale) - 75f, 0f, 0f);
			dragonAvatar.transform.localScale = new Vector3(1f, 1f, 1f);
			// Its own canvas puts the avatar at sorting order 4 in HudLayer, whatever order its
			// parent uses.
			UnityEngine.Canvas canvas = dragonAvatar.AddComponent<UnityEngine.Canvas>();
			canvas.overrideSorting = true;
			canvas.sortingLayerName = "HudLayer";
			canvas.sortingOrder = 4;
		}
	}
	/// <summary>
	/// Chooses the level file, reads the root and Object nodes, and builds the card info list. It
	/// relies on m_mapBackObjId and m_levelChestId, which Init sets.
	/// </summary>
	private void ParseXml()
	{
		CreateRandomCardNamesList();
		string levelPath = "data/game_boards/loc_" + m_mapBackObjId + "/level_" + Globals.gGameBoardId;
		if (m_mapBackObjId == 1000)
		{
			// These defaults are used only inside the adventure branch. The path uses them only
			// after they are overwritten from the adventure entry.
			int locationId = 2;
			int levelId = 10;
			if (Globals.gActiveAdventure != null && Globals.gActiveAdventure.m_adventureLevels.Count > Globals.gGameBoardId - 1)
			{
				// Adventure entries are 0-based, so board id 2 reads entry 1. The entry's key is
				// the location and its value is the level.
				locationId = Globals.gActiveAdventure.m_adventureLevels[Globals.gGameBoardId - 1].Key;
				levelId = Globals.gActiveAdventure.m_adventureLevels[Globals.gGameBoardId - 1].Value;
				levelPath = "data/game_boards/loc_" + locationId + "/level_" + levelId;
			}
			else
			{
				// With no adventure entry for this board, one of four dragon treasure levels is
				// picked. Integer Random.Range excludes the upper bound, so the result is 1 to 4.
				int treasureLevelId = Random.Range(1, 5);
				levelPath = "data/game_boards/dragon_treasure/level_" + treasureLevelId;
				m_dragonLevel = true;
			}
		}
		else if (Globals.gGameBoardId == CommonFunctions.GetLevelsInLocationCount(m_mapBackObjId) + 1)
		{
			levelPath = "data/game_boards/loc_" + m_mapBackObjId + "/level_chest_" + m_levelChestId;
		}
		// This runs after the branches above, so a dragon flag set at the treasure branch also
		// gets the HUD avatar.
		MakeChangesOnHudOfNeed();
		TextAsset textAsset = Resources.Load(levelPath) as TextAsset;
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
			// The root may name one card to force open. It is stored and taken out of the random
			// name list.
			if (attribute.Name == "force_opened_card")
			{
				m_forceOpenedCardInDeckName = attribute.Value;
				DeleteCardNameAndSuitFromRandomList(attribute.Value);
			}
		}
		// The first pass goes over every Object image that is a real card name and suit. It
		// removes each one from the possible random cards before the second pass builds any info.
		List<CardFromXmlInfo> cardsListFromXmlInfo = new List<CardFromXmlInfo>();
		foreach (System.Xml.XmlNode childNode in documentElement.ChildNodes)
		{
			if (childNode.Name != "Object")
			{
				continue;
			}
			foreach (System.Xml.XmlAttribute attribute in childNode.Attributes)
			{
				if (attribute.Name == "image")
				{
					string fileNameFromPath = CommonFunctions.GetFileNameFromPath(attribute.Value);
					if (IsCardNameAndSuit(fileNameFromPath))
					{
						RemoveCardNameAndSuitFromPossibleRandom(fileNameFromPath);
					}
				}
			}
		}
		foreach (System.Xml.XmlNode childNode in documentElement.ChildNodes)
		{
			if (childNode.Name != "Object")
			{
				continue;
			}
			CardFromXmlInfo cardFromXmlInfo = new CardFromXmlInfo();
			foreach (System.Xml.XmlAttribute attribute in childNode.Attributes)
			{
				if (attribute.Name == "image")
				{
					cardFromXmlInfo.SetName(CommonFunctions.GetFileNameFromPath(attribute.Value));
				}
				else if (attribute.Name == "render_queue")
				{
					// If parsing fails, the code asserts and TryParse leaves 0, so the card gets
					// render queue 0.
					int parsedNumberRQ = 0;
					CommonFunctions.myassert(int.TryParse(attribute.Value, out parsedNumberRQ), string.Empty);
					cardFromXmlInfo.SetRQ(parsedNumberRQ);
				}
				else if (attribute.Name == "angle")
				{
					float parsedAngle = 0f;
					CommonFunctions.myassert(float.TryParse(attribute.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedAngle), string.Empty);
					// The angle is truncated toward zero. For example, "12.7" becomes 12 and
					// "-12.7" becomes -12.
					cardFromXmlInfo.SetAngle((int)parsedAngle);
				}
				else if (attribute.Name == "scale")
				{
					// Scale must be exactly two space-separated numbers, "x y". Any other count
					// only asserts, and the scale is left unset.
					string[] scale = attribute.Value.Split(' ');
					if (scale.Length == 2)
					{
						float parsedScaleX = 0f;
						float parsedScaleY = 0f;
						CommonFunctions.myassert(float.TryParse(scale[0], Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedScaleX), string.Empty);
						CommonFunctions.myassert(float.TryParse(scale[1], Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out parsedScaleY), string.Empty);
						cardFromXmlInfo.SetScale(new Vector2(parsedScaleX, parsedScaleY));
					}
					else
					{
						CommonFunctions.myassert(false, string.Empty);
					}
				}
				else if (attribute.Name == "command_2")
				{
					cardFromXmlInfo.m_commands = new List<string>();
					// Each space-separated token becomes one command. Two spaces in a row give an
					// empty token.
					string[] commands = attribute.Value.Split(' ');
					for (int i = 0; i < commands.Length; i++)
					{
						cardFromXmlInfo.m_commands.Add(commands[i]);
					}
				}
				else
				{
					if (!(attribute.Name == "center_pos"))
					{
						// Any attribute not handled above is ignored.
						continue;
					}
					string[] centerPos = attribute.Value.Split(' ');
					if (centerPos.Length == 2)
					{
						int parsedX = 0;
						int parsedY = 0;
						CommonFunctions.myassert(int.TryParse(centerPos[0], out parsedX), string.Empty);
						CommonFunctions.myassert(int.TryParse(centerPos[1], out parsedY), string.Empty);
						// The XML uses a top-left origin with y pointing down. This converts it to
						// a centred origin with y pointing up. For example, with a default size of
						// 768x1024, (100, 200) becomes x = -(384 - 100) = -284 and y = -(512 -
						// 824) = 312.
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
			// Every Object node adds one entry, even if it has no image attribute.
			cardsListFromXmlInfo.Add(cardFromXmlInfo);
		}
		FilterCardsInfoList(cardsListFromXmlInfo);
		CreateCardsFromInfoList(cardsListFromXmlInfo);
	}
	/// <summary>
	/// Does nothing outside dragon levels. Otherwise it expects m_dragon to exist, because the
	/// target is 250 scaled units below the dragon's position. The stone starts near the lower left
	/// of the over-cards layer.
	/// </summary>
	public void StartFlyStoneToDragon()
	{
		if (!m_dragonLevel)
		{
			return;
		}
		GameObject stonePrefab = Resources.Load("prefabs/GameBoard/dragon_hit") as GameObject;
		GameObject stoneToDamage = Object.Instantiate(stonePrefab);
		stoneToDamage.transform.SetParent(m_overCardsAndHudLayer.transform);
		stoneToDamage.transform.position = new Vector3(20f * Globals.gNeedHudScale, -Globals.gGameHeight / 2 + 350f * Globals.gNeedHudScale);
		stoneToDamage.transform.localScale = new Vector3(Globals.gNeedHudScale, Globals.gNeedHudScale, 1f);
		CommonFunctions.ApplayScaleToPSObjects(stoneToDamage, Globals.gNeedHudScale);
		Vector3 posToFly = m_dragon.transform.position - new Vector3(0f, Globals.gLowResolutionScale * Globals.gNeedBackScale * 250f, 0f);
		Vector3 direction = m_boosterRemoveCardsButton.transform.position - posToFly;
		direction.z = 0f;
		Vector3 vectorZeroAngle = new Vector3(-1f, 1f, 0f);
		// Vector3.Angle gives an unsigned angle from 0 to 180 degrees, measured against the (-1,
		// 1) diagonal.
		float angle = Vector3.Angle(direction, vectorZeroAngle);
		float flyTime = 1f;
		// The rotation is started while flyTime is still 1, so it lasts 1/3 s no matter how long
		// the flight takes.
		LeanTween.rotateLocal(stoneToDamage.gameObject, new Vector3(0f, 0f, angle), flyTime / 3f);
		float distToFlyPos = (stoneToDamage.transform.position - posToFly).magnitude;
		// Flight time grows with distance. A distance of one screen height gives 1.5 s. A distance
		// of 0.2 of the height gives 0.3 s, which the clamp raises to 0.7 s.
		flyTime = 1.5f * distToFlyPos / Globals.gGameHeight;
		if (flyTime < 0.7f)
		{
			flyTime = 0.7f;
		}
		Transform meteorTransform = stoneToDamage.transform.Find("blu_meteor");
		if ((bool)meteorTransform)
		{
			LeanTween.alphaCanvas(meteorTransform.GetComponent<CanvasGroup>(), 0f, 0.3f).setDelay(flyTime);
		}
		else
		{
			CommonFunctions.myassert(false, string.Empty);
		}
		// The 0.7 s clamp keeps this delay at zero or above. For a 1.5 s flight, the explosion
		// appears 0.8 s after launch and is removed 3 s later.
		LeanTween.delayedCall(flyTime - 0.7f, delegate
		{
			GameObject explosionPrefab = Resources.Load<GameObject>("Prefabs/GameBoard/dragon_hit_explosion");
			GameObject hitExplosionObj = Object.Instantiate(explosionPrefab);
			hitExplosionObj.transform.SetParent(m_overCardsAndHudLayer.transform);
			hitExplosionObj.transform.localScale = new Vector3(1f, 1f, 1f);
			hitExplosionObj.transform.localPosition = posToFly;
			CommonFunctions.ApplayScaleToPSObjects(hitExplosionObj, m_cardsLayerScale);
			LeanTween.delayedCall(3f, delegate
			{
				Object.Destroy(hitExplosionObj);
			});
		});
		string damageTriggerName = "damage_right";
		int flyCurveDirection = -1;
		// There is a 50/50 choice of which side the dragon is hit from. It also flips the curve
		// bend between -90 and +90 degrees.
		if (Random.Range(0f, 100f) > 50f)
		{
			damageTriggerName = "damage_left";
			flyCurveDirection = 1;
		}
		SoundsManager.Instance.PlaySound("dragon_damage", 0f, false);
		Vector3[] pathVector = CommonFunctions.BuildFlyCurve(stoneToDamage.transform.position, posToFly, flyCurveDirection * 90f, 0.3f, 2f);
		LeanTween.move(stoneToDamage.gameObject, pathVector, flyTime).setEase(LeanTweenType.easeInCubic).setOnComplete(delegate
		{
			CommonFunctions.StopAllParticleSystems(stoneToDamage.gameObject, 1f, false);
			if (m_gameplayFinsihed)
			{
				// m_gameplayFinsihed is read when the stone arrives, not at launch. A stone that
				// lands after the game ends plays the death animation.
				damageTriggerName = "die";
			}
			m_dragon.GetComponent<Animator>().SetTrigger(damageTriggerName);
		});
		LeanTween.delayedCall(flyTime + 2f, delegate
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
	/// <summary>
	/// Names listed here are built as stand-alone lockers with no card. The match is exact and
	/// case-sensitive, and any other name becomes a card.
	/// </summary>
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
	/// <summary>
	/// For each name in oneRandomLockerNames, keeps one randomly chosen occurrence and removes the
	/// rest from the list in place. Other names are never touched.
	/// </summary>
	private void FilterCardsInfoList(List<CardFromXmlInfo> cardsListFromXmlInfo)
	{
		List<string> oneRandomLockerNames = new List<string>
		{
			"phoenix_snowcard_remover",
			"crystal_hammer"
		};
		Dictionary<string, int> lockersCountByName = new Dictionary<string, int>();
		for (int i = 0; i < cardsListFromXmlInfo.Count; i++)
		{
			if (!oneRandomLockerNames.Contains(cardsListFromXmlInfo[i].m_name))
			{
				continue;
			}
			if (!lockersCountByName.ContainsKey(cardsListFromXmlInfo[i].m_name))
			{
				lockersCountByName[cardsListFromXmlInfo[i].m_name] = 1;
			}
			else
			{
				lockersCountByName[cardsListFromXmlInfo[i].m_name]++;
			}
		}
		if (lockersCountByName.Count <= 0)
		{
			return;
		}
		Dictionary<string, int> keptIndexByName = new Dictionary<string, int>();
		Dictionary<string, int> foundCountByName = new Dictionary<string, int>();
		foreach (KeyValuePair<string, int> item in lockersCountByName)
		{
			// The kept index is picked from 0 to count-1. For example, with three crystal_hammer
			// entries and a pick of 1, entries 0 and 2 are removed.
			keptIndexByName[item.Key] = Random.Range(0, item.Value);
			foundCountByName[item.Key] = 0;
		}
		for (int j = 0; j < cardsListFromXmlInfo.Count; j++)
		{
			if (!lockersCountByName.ContainsKey(cardsListFromXmlInfo[j].m_name))
			{
				continue;
			}
			// Counts only matching names, in list order, so the indexes line up with the first
			// pass.
			int foundIndex = foundCountByName[cardsListFromXmlInfo[j].m_name]++;
			if (foundIndex != keptIndexByName[cardsListFromXmlInfo[j].m_name])
			{
				cardsListFromXmlInfo.RemoveAt(j);
				// Steps back after RemoveAt, so the element that shifted into slot j is not
				// skipped.
				j--;
			}
		}
	}
	public void FlowerBeeWasRemoved(GameObject gameObject)
	{
	}
	/// <summary>
	/// Builds cards and lockers from the sorted info list. Names not in IsLockerObjFromXml become
	/// cards, and some "random_card_" names also get a locker attached. Locker names get only a
	/// locker. The post-create calls at the end depend on every object having been parented.
	/// </summary>
	private void CreateCardsFromInfoList(List<CardFromXmlInfo> cardsListFromXmlInfo)
	{
		cardsListFromXmlInfo = CommonFunctions.SortCardsFromXmlInfo(cardsListFromXmlInfo);
		GameObject cardPrefab = Resources.Load("prefabs/cards/card") as GameObject;
		for (int i = 0; i < cardsListFromXmlInfo.Count; i++)
		{
			GameObject cardObj = null;
			GameObject lockerObj = null;
			bool needLocker = false;
			bool forceCantBeSkiped = false;
			string lockerPrefabName = string.Empty;
			// -1 means the locker keeps its prefab health. Any other value replaces m_health.
			int newHealthForGameplayOnly = -1;
			bool forceClosedOnStartBoard = false;
			if (!IsLockerObjFromXml(cardsListFromXmlInfo[i].m_name))
			{
				cardObj = Object.Instantiate(cardPrefab);
				Card card = cardObj.GetComponent<Card>();
				card.Init(this);
				m_cards.Add(card);
				card.SetSuitAndNameFromXml(cardsListFromXmlInfo[i].m_name, cardsListFromXmlInfo[i].m_commands);
				card.m_posFromXml = cardsListFromXmlInfo[i].m_pos;
				card.m_anglesFromXml = new Vector3(0f, 0f, cardsListFromXmlInfo[i].m_angle);
				if (cardsListFromXmlInfo[i].m_name == "random_card_swamp")
				{
					needLocker = true;
					lockerPrefabName = "swamp_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_waterfall")
				{
					needLocker = true;
					lockerPrefabName = "waterfall_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_forge" || cardsListFromXmlInfo[i].m_name == "random_card_forge_closed")
				{
					if (cardsListFromXmlInfo[i].m_name == "random_card_forge_closed")
					{
						forceClosedOnStartBoard = true;
					}
					needLocker = true;
					lockerPrefabName = "forge_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_key")
				{
					needLocker = true;
					lockerPrefabName = "key_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_stone")
				{
					needLocker = true;
					lockerPrefabName = "stone_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_exploding_barrel")
				{
					needLocker = true;
					lockerPrefabName = "exploding_barrel";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_crab")
				{
					needLocker = true;
					lockerPrefabName = "crab";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_flower_bee")
				{
					needLocker = true;
					lockerPrefabName = "flower_bee_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_leaf")
				{
					needLocker = true;
					lockerPrefabName = "leaf_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_snow")
				{
					needLocker = true;
					lockerPrefabName = "snow_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_lava")
				{
					needLocker = true;
					lockerPrefabName = "lava_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_flashlight")
				{
					needLocker = true;
					lockerPrefabName = "flashlight_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_candle")
				{
					needLocker = true;
					lockerPrefabName = "candle_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_spices")
				{
					needLocker = true;
					lockerPrefabName = "spices_card";
				}
				else if (cardsListFromXmlInfo[i].m_name == "random_card_wineskin")
				{
					needLocker = true;
					lockerPrefabName = "wineskin_card";
				}
			}
			else
			{
				if (cardsListFromXmlInfo[i].m_name == "geyser")
				{
					// Geysers are moved 546 units down from their XML position. The change is
					// written into the info entry, so the locker placement below uses it.
					cardsListFromXmlInfo[i].m_pos.y -= 546f;
				}
				needLocker = true;
				if (cardsListFromXmlInfo[i].m_name == "runa_1")
				{
					lockerPrefabName = "runa";
				}
				else if (cardsListFromXmlInfo[i].m_name == "lizzard_big")
				{
					lockerPrefabName = "lizzard";
					newHealthForGameplayOnly = 1;
				}
				else if (cardsListFromXmlInfo[i].m_name == "broom_leaf_remover_must")
				{
					lockerPrefabName = "broom_leaf_remover";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "lizzard_food_must")
				{
					lockerPrefabName = "lizzard_food";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "coral_fish_must")
				{
					lockerPrefabName = "coral_fish";
					forceCantBeSkiped = true;
				}
				else if (cardsListFromXmlInfo[i].m_name == "coral_big")
				{
					lockerPrefabName = "coral";
					newHealthForGameplayOnly = 2;
				}
			}
			if (needLocker)
			{
				GameObject lockerPrefab = null;
				// An empty prefab name means the prefab has the same name as the XML entry.
				if (lockerPrefabName.Length == 0)
				{
					lockerPrefab = Resources.Load("prefabs/cards/" + cardsListFromXmlInfo[i].m_name) as GameObject;
				}
				else
				{
					lockerPrefab = Resources.Load("prefabs/cards/" + lockerPrefabName) as GameObject;
				}
				lockerObj = Object.Instantiate(lockerPrefab);
				lockerObj.name = lockerPrefab.name;
				CardsLocker locker = lockerObj.GetComponent<CardsLocker>();
				locker.Init(this);
				locker.m_notSkipableFromXml = forceCantBeSkiped;
				m_cardLockers.Add(locker);
				if (newHealthForGameplayOnly != -1)
				{
					locker.m_health = newHealthForGameplayOnly;
				}
			}
			if ((bool)cardObj)
			{
				// Objects are parented in list order, and a card before its locker.
				// SetCardsOrderInLayerFromSybling later turns this sibling order into draw order.
				cardObj.transform.SetParent(m_cardsLayer.transform);
				cardObj.transform.localPosition = cardsListFromXmlInfo[i].m_pos;
				cardObj.transform.localScale = new Vector3(1f, 1f, 1f);
				Vector3 localEulerAngles = cardObj.transform.localEulerAngles;
				localEulerAngles.z = cardsListFromXmlInfo[i].m_angle;
				cardObj.transform.localEulerAngles = localEulerAngles;
				cardObj.GetComponent<Card>().m_forceClosedOnStartBoard = forceClosedOnStartBoard;
			}
			if ((bool)lockerObj)
			{
				lockerObj.transform.SetParent(m_cardsLayer.transform);
				lockerObj.transform.localPosition = cardsListFromXmlInfo[i].m_pos;
				// Only lockers take the XML scale. Cards always stay at unit scale.
				lockerObj.transform.localScale = new Vector3(cardsListFromXmlInfo[i].m_scale.x, cardsListFromXmlInfo[i].m_scale.y, 1f);
				CommonFunctions.ApplayScaleToPSObjects(lockerObj, m_cardsLayerScale);
				Vector3 localEulerAngles = lockerObj.transform.localEulerAngles;
				localEulerAngles.z = cardsListFromXmlInfo[i].m_angle;
				lockerObj.transform.localEulerAngles = localEulerAngles;
				CardsLocker locker = lockerObj.GetComponent<CardsLocker>();
				locker.m_scaleFromXml.x = cardsListFromXmlInfo[i].m_scale.x;
				locker.m_scaleFromXml.y = cardsListFromXmlInfo[i].m_scale.y;
				if ((bool)cardObj)
				{
					cardObj.GetComponent<Card>().AttachLocker(locker);
				}
			}
		}
		// These steps run after every card and locker exists, because they work on the complete
		// set.
		ChangePortalLockersScaleOnStart();
		SetCardsOrderInLayerFromSybling();
		MakeActionAfterCardsAndLockersWasCreated();
	}
}
