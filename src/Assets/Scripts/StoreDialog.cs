/*
 * Runs a store dialog with offer-pack tiles and coin-pack tiles. Each tile's buy button is matched
 * by list index to a purchase SKU, which is passed to the purchaser on click. PreInit picks the
 * animation triggers and captures a pending global offer. Init then finds the tiles root, computes
 * a rotation shift from past purchases, builds the tile, SKU, marker and button lists in matching
 * order, and fills in counts and prices. The dialog opens minimized with three tiles per row; the
 * more button reveals the rest, resets the SKUs to a fixed order and refreshes all texts. Update
 * handles horizontal dragging with soft limits and inertia, the offer countdown and the periodic
 * shine on the buy buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Сейчас делаем это в самом диалоге. У каждого тайла есть кнопка - она служит кнопкой покупки.
/// Через неё происходит покупка, и получение и другие операции.
/// Цены устанавливаются на основе настоящих цен, думаю так будет правильно. 
/// </summary>
public class StoreDialog : Dialog 
{
	/// <summary>
	/// Compared by reference in HandleButtonPress to recognise a close press.
	/// </summary>
	GameObject m_closeButton;

	//Организация свайпов диалогов
	bool m_inDragMode = false;
	/// <summary>
	/// Pointer position on the previous frame. Each frame's movement is measured from it, and drag
	/// mode turns on once it is more than 10 units from m_swipeStartPos.
	/// </summary>
	Vector3 m_swipePrevPos = new Vector3(0, 0, 0);
	Vector3 m_swipeStartPos = new Vector3(0, 0, 0);
	/// <summary>
	/// Seconds since the last frame that moved more than one unit horizontally, and the speed
	/// measured on that frame in units per second. Inertia is applied only if the release comes
	/// within 0.15 s of that move.
	/// </summary>
	float m_timeFromLastSwipe = 0;
	float m_lastSwipeMoveSpeed = 0;

	/// <summary>
	/// The three coin lists are appended together in InitBuyCoinsTiles, so index i in each refers
	/// to the same tile, and HandleButtonPress relies on that.
	/// </summary>
	List<GameObject> m_buyCoinsTiles = new List<GameObject>(); //Тайлы для покупки одного предмета - 
	List<string> m_buyCoinsSKU = new List<string>(); //Sku предметов, под порядку отсортированы, чтобы соответствовать одной сумме.
	List<GameObject> m_buyCoinsButtons = new List<GameObject>(); //Кнопки, с покупкой предметов sku

	/// <summary>
	/// Filled together in InitBuyOfferTiles with the marker and infinity lists below, so one index
	/// addresses one offer tile across all of them.
	/// </summary>
	List<GameObject> m_buyOfferTiles = new List<GameObject>(); //Тайлы для покупки 
	List<string> m_buyOfferSKU = new List<string>(); //Sku предметов, под порядку отсортированы, чтобы соответствовать одной сумме.
	List<GameObject> m_buyOfferButtons = new List<GameObject>(); //Кнопки, с покупкой предметов sku

	/// <summary>
	/// Indexed by offer tile index in SetBuyOfferTilesTextAndImages; the back and text objects are
	/// always switched on or off as a pair.
	/// </summary>
	List<GameObject> m_markerBackObjects = new List<GameObject>();	//Значки типа "хит продаж", (могут быть нулем.)
	List<GameObject> m_markerTextObjects = new List<GameObject>();  //Тексты на значках "хит продаж" (могут быть нулем)
	List<GameObject> m_heartInfinityObjects = new List<GameObject>(); //Значки с изображением бесконечности для сердец (могут быть нулем)

	/// <summary>
	/// Starts at 1.0, which is already above the 0.5 s threshold, so the first Update with an
	/// active offer writes the timer text at once.
	/// </summary>
	float m_timeFromLastUpdateOfferTimeLeft = 1.0f; //Время с последенего обновления счётчика предложения, для оптимизации (обновлять не каждый кадр)
	
	/// <summary>
	/// Added to each tile's store index, which wraps after 6 for offers and after 5 for coins. With
	/// a shift of 2, offer tile 5 shows pack 7 - 6 = 1.
	/// </summary>
	int m_offerIdShift = 0; //Смещение предложения в пакетном предложении. Пример -смотрим плерез интернет, активных предложений пока нет,
	                        //в игре последняя покупка была storeoffer_3, используем для ORGANICA-игроков. тогда значение должно быть 2.
							//нужно показвать оставшиеся пакеты от storeoffer_3, то есть 3,4,5,6,1

	/// <summary>
	/// Активное предложение, отображаемое в первом тайле.
	/// </summary>
	OfferInfo m_activeOffer;

	/// <summary>
	/// Текст таймера предложения.
	/// </summary>
	Text m_offerTimeLeftText;

	/// <summary>
	/// Частицы первого тайла предложения.
	/// </summary>
	GameObject m_offerParticelObj;

	/// <summary>
	/// Главный объект - содержит все тайлы.
	/// </summary>
	GameObject m_tilesRootObj;

	/// <summary>
	/// Флаг, используем, чтобы определить расположение диалога(так как положение центра диалога отличается для состояний свёрнутого и развёрнутого диалога)
	/// </summary>
	bool m_maximized = false;

	/// <summary>
	/// Тяга на позицию, после смены экрана (на  минимал - макс.)
	/// </summary>
	LTDescr m_moveTilesTween = null;

	Text m_coinsCountText; //Текст, отображающий текущее колличество монет в магазине. После покупки.
	float m_timeFromButtonBlink = 0; //Время с последнего перемигивания кнопок покупки.
	/// <summary>
	/// Set to 0.25 s when a drag ends. HandleButtonPress ignores presses while it is positive, so
	/// lifting a finger over a button after a swipe does not buy anything.
	/// </summary>
	float m_ignoreInputTimeLeft = 0; //escли не 0 - то значит, в диалоге было перетаскование диалога, и типа кнопки нажимать не нужно.
 
	/// <summary>
	/// The first shine comes after 1.5 s. MakeButtonsBlink then resets this to 6 s, and
	/// MakeToMaximalAction may shorten it to 3 s.
	/// </summary>
	float m_timeToButtonsBlink = 1.5f; //Время через которое сработает перемигивание кнопок покупки, вначале - делаем раньше.

	/// <summary>
	/// Для кнопок поккупки, кнопка-родитель, для неё - маска.
	/// </summary>
	Dictionary<GameObject, GameObject> m_maskRootObjects = new Dictionary<GameObject, GameObject>();

	/// <summary>
	/// Left and right extents of the tile strip relative to m_tilesRootObj. The visible edge is
	/// this value plus the root x, compared against plus or minus gGameWidth/2. The right extent is
	/// widened to 1610 on maximize; the left one stays the same.
	/// </summary>
	float m_dialogLeftPoint =  -550f; //Limits of swipe move
	float m_dialogRightPoint = 550f; //Limits of swipe move

	/// <summary>
	/// Checks the global offer, not m_activeOffer, and runs only when the global is null. The first
	/// matching real purchase in this order sets the shift; with no match it stays 0. Example: a
	/// user whose only purchase is COINS850 gets a shift of 2. storeoffer4 to storeoffer6,
	/// COINS2500 and COINS6000 each give 3.
	/// </summary>
	void CalcOfferIdShift()
	{
		if (Globals.gActiveOffer != null)
			return;

		User user = Globals.gGameApp.User;

		if (user.IsWasRealPurchase(MyConstants.STOREOFFER2_SKU) || user.IsWasRealPurchase(MyConstants.COINS450_SKU))
		{
			m_offerIdShift = 1;
		}
		else if (user.IsWasRealPurchase(MyConstants.STOREOFFER3_SKU) || user.IsWasRealPurchase(MyConstants.COINS850_SKU))
		{
			m_offerIdShift = 2;
		}
		else if (user.IsWasRealPurchase(MyConstants.STOREOFFER4_SKU) || user.IsWasRealPurchase(MyConstants.COINS2500_SKU))
		{
			m_offerIdShift = 3;
		}
		else if (user.IsWasRealPurchase(MyConstants.STOREOFFER5_SKU) || user.IsWasRealPurchase(MyConstants.COINS6000_SKU))
		{
			m_offerIdShift = 3;
		}
		else if (user.IsWasRealPurchase(MyConstants.STOREOFFER6_SKU))
		{
			m_offerIdShift = 3;
		}
	}

	/// <summary>
	/// The order matters. The tiles root must be found first because InitButtons and both tile
	/// initializers search under it. The shift must be known before the tiles take their SKUs. Text
	/// and price setup reads the lists the initializers fill.
	/// </summary>
	public void Init()
	{
		m_tilesRootObj = transform.Find("tiles_root").gameObject;

		CalcOfferIdShift();

		InitButtons();

		InitBuyCoinsTiles();

		InitBuyOfferTiles();

		// Passing onStartBoard as true lets the second offer tile get its special marker on this
		// first fill only.
		SetBuyOfferTilesTextAndImages(false, true);

		SetBuyCoinsTilesTextAndImages(false);

		UpdateCoinsCountText();

		SetCostTextOnButtons();

		// Must come after InitButtons, which sets m_moreButton, and after both tile initializers,
		// because it registers every button they collected.
		InitBuyButtonBlinkImages();
		if (Globals.gGameApp.m_board != null)
		{
			// Level icon particles are stopped while the store is open; Close starts them again.
			Globals.gGameApp.m_board.StopActiveLevelIconPatricles(false);
		}
	}

	void Awake()
	{
		m_dialogType = DialogTypes.STORE_DIALOG;
	}

	/// <summary>
	/// Shows the button's mask and sweeps its "blink_image" child diagonally from (-60,100) to
	/// (60,-100) over 1.1 s, then hides the mask again.
	/// </summary>
	void BlinkBuyButton(GameObject buttonObj)
	{
		GameObject maskRootObj = null;
		// A button never registered by SetupButtonBlinkImages has no mask entry, so it triggers
		// the assert and gets no shine.
		if (m_maskRootObjects.ContainsKey(buttonObj))
		{
			maskRootObj = m_maskRootObjects[buttonObj];
		}
		if (maskRootObj == null)
		{
			CommonFunctions.myassert(false);
			return;
		}

		Transform blinkImageTr = maskRootObj.transform.Find("blink_image");
		if (blinkImageTr == null)
		{
			CommonFunctions.myassert(false);
			return;
		}
		maskRootObj.SetActive(true);
		blinkImageTr.localPosition = new Vector3(-60, 100, 0);

		LeanTween.moveLocal(blinkImageTr.gameObject, new Vector3(60, -100, 0), 1.1f).setEase(LeanTweenType.easeInOutSine).
			setOnComplete(() => 
		              {
			maskRootObj.SetActive(false);
		});
	}

	/// <summary>
	/// Defaults to the minimal show and hide triggers. When a global offer is pending, the dialog
	/// takes it as m_activeOffer and uses the offer triggers instead.
	/// </summary>
	public override void PreInit()
	{
		m_showAnimTriggerName = "show";
		m_closeAnimTriggerName = "hide_minimal";

		if (Globals.gActiveOffer != null)
		{
			m_activeOffer = Globals.gActiveOffer;
			m_activeOffer.m_needShowOfferDialog = false;
			m_showAnimTriggerName = "show_offer";
			m_closeAnimTriggerName = "hide_offer";

			DevToDevRealization.CustomEvent("opened_offer_dialog");

			// If the offer has already run out, the global is cleared and the user is saved.
			// m_activeOffer still holds the offer, so the first tile still shows it and Update
			// clamps its timer at 0.
			if (Globals.gActiveOffer.m_workTimeLeft <= 0)
			{
				Globals.gActiveOffer = null;
				Globals.gGameApp.User.Save(true);
			}
		}
	}

	/// <summary>
	/// Hides the button's "mask_root" child and records it for BlinkBuyButton. Without that child
	/// the button only triggers the assert and stays unregistered.
	/// </summary>
	void SetupButtonBlinkImages(GameObject buttonObj)
	{
		Transform maskRootTr = buttonObj.transform.Find("mask_root");
		if (maskRootTr != null)
		{
			maskRootTr.gameObject.SetActive(false);
			m_maskRootObjects[buttonObj] = maskRootTr.gameObject;
		}
		else
		{
			CommonFunctions.myassert(false);
		}
	}

	/// <summary>
	/// Registers all six offer buttons, all five coin buttons and the more button.
	/// </summary>
	void InitBuyButtonBlinkImages()
	{
		for(int i = 0; i < m_buyOfferButtons.Count; ++i)
		{
			SetupButtonBlinkImages(m_buyOfferButtons[i]);
		}
		for(int i = 0; i < m_buyCoinsButtons.Count; ++i)
		{
			SetupButtonBlinkImages(m_buyCoinsButtons[i]);
		}
		SetupButtonBlinkImages(m_moreButton);
	}

	/// <summary>
	/// Writes each purchase's m_priceStr onto the button at the same index. If a SKU list is
	/// shorter than its button list, the assert fires and the method returns early. It is called
	/// again after SortSkuOnMaximize so that prices follow the new SKU order.
	/// </summary>
	public void SetCostTextOnButtons()
	{
		for(int i = 0; i < m_buyCoinsButtons.Count; ++i)
		{
			if(m_buyCoinsSKU.Count <= i)
			{
				CommonFunctions.myassert(false);
				return;
			}

			// A SKU with no RealPurchase leaves that button's text unchanged.
			RealPurchase purchase = CommonFunctions.GetRealPurchaseBySKU(m_buyCoinsSKU[i]);

			if(purchase != null)
			{
				CommonFunctions.SetButtonText(m_buyCoinsButtons[i], purchase.m_priceStr);
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}

		for(int i = 0; i < m_buyOfferButtons.Count; ++i)
		{
			if(m_buyOfferSKU.Count <= i)
			{
				CommonFunctions.myassert(false);
				return;
			}

			RealPurchase purchase = CommonFunctions.GetRealPurchaseBySKU(m_buyOfferSKU[i]);
			
			if(purchase != null)
			{
				CommonFunctions.SetButtonText(m_buyOfferButtons[i], purchase.m_priceStr);
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
	}

	/// <summary>
	/// Finds each tile by the name "store_dialog_tile_coins_" plus (i+1) instead of through
	/// m_buyCoinsTiles, and writes the purchase's m_count with digit grouping.
	/// </summary>
	void SetBuyCoinsTilesTextAndImages(bool smooth)
	{
		for (int i = 0; i < m_buyCoinsTiles.Count; ++i)
		{
			RealPurchase purchase = CommonFunctions.GetRealPurchaseBySKU(m_buyCoinsSKU[i]);
			if (purchase != null)
			{
				GameObject tile = m_tilesRootObj.transform.Find("store_dialog_tile_coins_"+(i+1).ToString()).gameObject; 
				GameObject countTextObj = tile.transform.Find("count_text").gameObject;
				countTextObj.GetComponent<Text>().text = CommonFunctions.SeparateDigits("" + purchase.m_count);
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
	}
	
	/// <summary>
	/// Maps each known store, coin or sale SKU to its localized name. An unknown SKU triggers the
	/// assert and returns an empty string.
	/// </summary>
	string GetOfferDrawNameBySku(string offerSKU)
	{
		if(offerSKU == MyConstants.STOREOFFER1_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK1);
		}
		else if(offerSKU == MyConstants.STOREOFFER2_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK2);
		}
		else if(offerSKU == MyConstants.STOREOFFER3_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK3);
		}
		else if(offerSKU == MyConstants.STOREOFFER4_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK4);
		}
		else if(offerSKU == MyConstants.STOREOFFER5_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK5);
		}
		else if(offerSKU == MyConstants.STOREOFFER6_SKU)
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK6);
		}
		else if (offerSKU == MyConstants.COINS200_SKU )
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.COINS200_TEXT);
		}
		else if (offerSKU == MyConstants.COINS450_SKU) {
			return Globals.gGameApp.GetGameText(TranslateConstants.COINS450_TEXT);
		}
		else if (offerSKU == MyConstants.COINS850_SKU) {
			return Globals.gGameApp.GetGameText(TranslateConstants.COINS850_TEXT);
		}
		else if (offerSKU == MyConstants.COINS2500_SKU) {
			return Globals.gGameApp.GetGameText(TranslateConstants.COINS2500_TEXT);
		}
		else if (offerSKU == MyConstants.COINS6000_SKU) {
			return Globals.gGameApp.GetGameText(TranslateConstants.COINS6000_TEXT);
		}
		else if (offerSKU == MyConstants.SALEOFFER1_SKU) {
			return Globals.gGameApp.GetGameText(TranslateConstants.ACTIVESTARTEROFFER_HEADER);
		}
		else if (offerSKU == MyConstants.SALEOFFER2_SKU) 
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.ACTIVECOINSOFFER1_HEADER);
		}
		else if (offerSKU == MyConstants.SALEOFFER3_SKU) 
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.ACTIVECOINSOFFER2_HEADER);
		}
		else if (offerSKU == MyConstants.SALEOFFER4_SKU) 
		{
			return Globals.gGameApp.GetGameText(TranslateConstants.ACTIVECOINSOFFER3_HEADER);
		}
		CommonFunctions.myassert(false);
		return "";
	}

	/// <summary>
	/// For each offer tile, reads the coin, heart, booster and item counts of its SKU, sets the
	/// header name and decides whether the marker badge is shown. smooth fades the header text in
	/// over 1 s. onStartBoard adds the extra marker to the second tile.
	/// </summary>
	void SetBuyOfferTilesTextAndImages(bool smooth, bool onStartBoard)
	{
		for(int i = 0; i < m_buyOfferTiles.Count; ++i)
		{
			GameObject tileObj = m_buyOfferTiles[i];
			string sku = m_buyOfferSKU[i];
			RealPurchase purchase = CommonFunctions.GetRealPurchaseBySKU(sku);

			if(purchase != null)
			{
				//Настройка монет
				int coinsCount = CommonFunctions.GetItemsCountInStoreOffer(sku, "coins");
				// This reference is captured by the bonus-coin tween closures further down.
				Text tileCoinsCountText = tileObj.transform.Find("coins_count_text").gameObject.GetComponent<Text>();
				tileCoinsCountText.text = CommonFunctions.SeparateDigits("" + coinsCount);

				//Настройки сердец
				int heartsSeconds = CommonFunctions.GetItemsCountInStoreOffer(sku, "hearts");
				// Values under 30 are shown as a count, such as "x5". Larger values are taken as
				// seconds and shown in whole hours by integer division: 7200 gives 2, and 5400
				// gives 1.
				if (heartsSeconds < 30)
				{
					m_heartInfinityObjects[i].gameObject.SetActive(false);
					tileObj.transform.Find("hearts_count_text").gameObject.GetComponent<Text>().text = "x" + heartsSeconds;
				}
				else
				{
					m_heartInfinityObjects[i].SetActive(true);
					int hours = heartsSeconds / 3600;
					tileObj.transform.Find("hearts_count_text").gameObject.GetComponent<Text>().text = hours.ToString() + " " + Globals.gGameApp.GetGameText(TranslateConstants.HOURS_TEXT);
				}

				//Настройки бустеров
				int boostersCount = CommonFunctions.GetItemsCountInStoreOffer(sku, "boosters");
				tileObj.transform.Find("boostest_count_text").gameObject.GetComponent<Text>().text = "x" + boostersCount;

				//Настройки живых бустеров
				int itemsCount = CommonFunctions.GetItemsCountInStoreOffer(sku, "items");
				Text itemsCountText = tileObj.transform.Find("items_count_text").gameObject.GetComponent<Text>();
				itemsCountText.text = "x" + itemsCount;

				//Значок хита продаж/скидка - настройка
				bool needEnableMarker = false;

				//Установка имени выгодного предложения
				GameObject offerHeaderTextObj = tileObj.transform.Find("pack_header").gameObject;

				// The four sale SKUs always show a marker. SALEOFFER1 keeps the default marker and
				// header ids, and the other three replace them.
				if (sku == MyConstants.SALEOFFER1_SKU
				    || sku == MyConstants.SALEOFFER2_SKU
				    || sku == MyConstants.SALEOFFER3_SKU
				    || sku == MyConstants.SALEOFFER4_SKU
				    )
				{
					needEnableMarker = true;
					int markerStringId = TranslateConstants.COINS200_MARKER;
					int packNameStringId = TranslateConstants.ACTIVESTARTEROFFER_HEADER;

					if (sku == MyConstants.SALEOFFER2_SKU)
					{
						markerStringId = TranslateConstants.COINS450_MARKER;
						packNameStringId = TranslateConstants.ACTIVECOINSOFFER1_HEADER;
					}else
					if (sku == MyConstants.SALEOFFER3_SKU)
					{
						markerStringId = TranslateConstants.COINS850_MARKER;
						packNameStringId = TranslateConstants.ACTIVECOINSOFFER2_HEADER;
					}
					else if (sku == MyConstants.SALEOFFER4_SKU)
					{
						markerStringId = TranslateConstants.COINS2500_MARKER;
						packNameStringId = TranslateConstants.ACTIVECOINSOFFER3_HEADER;
					}

					m_markerTextObjects[i].GetComponent<Text>().text = Globals.gGameApp.GetGameText(markerStringId);
					string packName = Globals.gGameApp.GetGameText(packNameStringId);
					if (!smooth)
					{
						offerHeaderTextObj.GetComponent<Text>().text = packName;
					}
					else
					{
						CommonFunctions.SmoothChangeTextComponentText(offerHeaderTextObj.GetComponent<Text>(), packName, 1f);
					}
				}
				else
				{
					// For the other SKUs, the last character is parsed as the pack number and used
					// as an offset from OFFERPACK1. This relies on the pack text ids being
					// consecutive: "...storeoffer4" gives OFFERPACK1 + 3.
					string idStr = sku.Substring(sku.Length - 1);
					int id = 1;
					CommonFunctions.myassert(int.TryParse(idStr, out id));
					string packName = Globals.gGameApp.GetGameText(TranslateConstants.OFFERPACK1 + id - 1);
					if (!smooth)
					{
						offerHeaderTextObj.GetComponent<Text>().text = packName;
					}
					else
					{
						CommonFunctions.SmoothChangeTextComponentText(offerHeaderTextObj.GetComponent<Text>(), packName, 1f);
					}
				}

				// Packs 3 and 6 always get a marker with their own text, whichever tile shows
				// them.
				if (sku == MyConstants.STOREOFFER3_SKU)
				{
					needEnableMarker = true;
					m_markerTextObjects[i].GetComponent<Text>().text = Globals.gGameApp.GetGameText(TranslateConstants.OFFER3PACK_TEXT);
				}else 
				if (sku == MyConstants.STOREOFFER6_SKU)
				{
					needEnableMarker = true;
					m_markerTextObjects[i].GetComponent<Text>().text = Globals.gGameApp.GetGameText(TranslateConstants.OFFER6PACK_TEXT);
				}
				
				if(!needEnableMarker)
				{
					// Applies only on the first fill and only when no marker is set yet. The
					// maximize refresh passes false, so this marker disappears after maximizing.
					if(i == 1 && onStartBoard) //Совсем спец обработка для акционного предложения.
					{
						needEnableMarker = true;
						m_markerTextObjects[i].GetComponent<Text>().text = Globals.gGameApp.GetGameText(TranslateConstants.OFFER6PACK_TEXT);
					}
				}
				
				//Дополнительные монеты за предложение
				if (i == 0 && m_activeOffer != null && m_activeOffer.IsAdditionalCoinsOffer())
				{
					// On the first tile, an active offer with bonus coins shows "+N" on the
					// marker. After a 1 s delay, the coin count counts up from the base to base +
					// N over 1 s. The completion handler writes the exact total, because the
					// per-frame value is truncated to an int. Example: 1000 + 200 ends on 1200.
					needEnableMarker = true;
					int addCoinsCount = m_activeOffer.GetAdditionalCoinsCount();
					m_markerTextObjects[i].GetComponent<Text>().text = "+" + addCoinsCount + " " + Globals.gGameApp.GetGameText(TranslateConstants.ADDITIONALSTARTERMARKER);
					LeanTween.value(coinsCount, coinsCount + addCoinsCount, 1f)
						.setDelay(1f)
						.setOnUpdate((float value) =>
						             {
						if (tileCoinsCountText != null)
							tileCoinsCountText.text = CommonFunctions.SeparateDigits(((int) value).ToString());
					})
						.setOnComplete(() =>
						               {
						if (tileCoinsCountText != null)
							tileCoinsCountText.text = CommonFunctions.SeparateDigits((coinsCount + addCoinsCount).ToString());
					});
				}
				
				if (needEnableMarker)
				{
					m_markerTextObjects[i].SetActive(true);
					m_markerBackObjects[i].SetActive(true);
				}
				else
				{
					m_markerTextObjects[i].SetActive(false);
					m_markerBackObjects[i].SetActive(false);
				}
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
	}
		
	/// <summary>
	/// Builds the six offer tiles. Each tile's SKU comes from a display position, rotated by
	/// m_offerIdShift and wrapped at 6; an active offer replaces the SKU of the first tile. Tiles 4
	/// to 6 start hidden.
	/// </summary>
	void InitBuyOfferTiles()
	{
		for (int i = 1; i <= 6; ++i)
		{
			GameObject tile = m_tilesRootObj.transform.Find("store_dialog_tile_" + i.ToString()).gameObject;

			//На тайле отображаем предложения со смещением.
			int offerTileIndexInStore = i;
			// Display order: tile 2 shows pack 3 and tile 3 shows pack 2; the other tiles show
			// their own number. SortSkuOnMaximize uses the same order.
			if (i == 1)
			{
				offerTileIndexInStore = 1;
			}
			if (i == 2)
			{
				offerTileIndexInStore = 3;
			}
			if (i == 3)
			{
				offerTileIndexInStore = 2;
			}
			if (i == 4)
			{
				offerTileIndexInStore = 4;
			}
			if (i == 5)
			{
				offerTileIndexInStore = 5;
			}
			if (i == 6)
			{
				offerTileIndexInStore = 6;
			}

			// Example with shift 2: tile 2 gives 3 + 2 = 5, which is storeoffer5; tile 6 gives 8 -
			// 6 = 2.
			int actualOfferTileIndexInStore = offerTileIndexInStore + m_offerIdShift;
			if (actualOfferTileIndexInStore > 6)
			{
				actualOfferTileIndexInStore -= 6;
			}

			// The SKU is the fixed prefix followed by the rotated pack number.
			string sku = "com.ixlera.solitaire2018storeoffer" + actualOfferTileIndexInStore.ToString();

			// This test uses the unshifted index, so the timer and particle references always come
			// from the first tile.
			if (offerTileIndexInStore == 1) //Самый первый тайл предложения - статичен, отображаем таймер и частицы
			{
				m_offerTimeLeftText = tile.transform.Find("timer_text").GetComponent<Text>();
				m_offerParticelObj = tile.transform.Find("particle_glow").gameObject;
				if (m_activeOffer != null)
				{
					sku = m_activeOffer.m_sku;
					tile.transform.Find("image_header").gameObject.SetActive(false); //Убираем верхнюю заставку
					// With gNewYearEffects set, snow sprites are added to the two top corner
					// frames. Both sprites must exist, otherwise the assert fires and neither is
					// added.
					if (Globals.gNewYearEffects)
					{
						Dictionary<string, Sprite> atlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_dialog_images");
						if (atlasedImages.ContainsKey("buy_button_snow_02") && atlasedImages.ContainsKey("buy_button_snow_01"))
						{
							GameObject buttonSnowLeft = new GameObject("buy_button_snow_01");
							Image im = buttonSnowLeft.AddComponent<Image>();
							im.sprite = atlasedImages["buy_button_snow_01"];
							im.SetNativeSize();

							buttonSnowLeft.transform.SetParent(tile.transform.Find("ramka_left_top"));
							buttonSnowLeft.transform.localPosition = new Vector3(22f, 99f, 0f);

							GameObject buttonSnowRight = new GameObject("buy_button_snow_02");
							im = buttonSnowRight.AddComponent<Image>();
							im.sprite = atlasedImages["buy_button_snow_02"];
							im.SetNativeSize();

							buttonSnowRight.transform.SetParent(tile.transform.Find("ramka_right_top"));
							buttonSnowRight.transform.localPosition = new Vector3(6f, 94f, 0f);
						}
						else
						{
							CommonFunctions.myassert(false);
						}
					}
				}
				else
				{
					// With no active offer, the first tile drops its timer, particles, corner
					// frames and offer header, and looks like a regular pack.
					m_offerTimeLeftText.gameObject.SetActive(false);
					m_offerParticelObj.gameObject.SetActive(false);
					tile.transform.Find("ramka_left_top").gameObject.SetActive(false);
					tile.transform.Find("ramka_right_top").gameObject.SetActive(false);
					tile.transform.Find("ramka_right_bottom").gameObject.SetActive(false);
					tile.transform.Find("ramka_left_bottom").gameObject.SetActive(false);
					tile.transform.Find("timer_podl").gameObject.SetActive(false);
					tile.transform.Find("offer_header").gameObject.SetActive(false);
				}
			}

			// All per-tile lists are appended in the same step, which keeps their indices aligned.
			m_buyOfferTiles.Add(tile);
			m_markerBackObjects.Add(tile.transform.Find("marker").gameObject);
			m_markerTextObjects.Add(tile.transform.Find("marker_text").gameObject);
			m_heartInfinityObjects.Add(tile.transform.Find("infinity_symbol").gameObject);
			m_buyOfferSKU.Add(sku);
			GameObject buyButtonObj = tile.transform.Find("button_buy_1").gameObject;
			Button buyButton = buyButtonObj.GetComponent<Button>();
			buyButton.onClick.AddListener(ButtonPress);
			CommonFunctions.DisableButtonOverDownColors(buyButton);
			m_buyOfferButtons.Add(buyButtonObj);

			// Tiles 4 to 6 stay hidden until MakeToMaximalAction turns every tile back on.
			if(i > 3)
			{
				tile.SetActive(false);
			}
		}

		if (Globals.gNewYearEffects)
		{
			Dictionary<string, Sprite> atlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_dialog_images");
			if (atlasedImages.ContainsKey("buy_button_big_snow"))
			{
				for (int i = 0; i < m_buyOfferButtons.Count; ++i)
				{
					// Adds a snow image to each offer button at sibling index 1, which places it
					// just above the button's first child.
					GameObject buttonSnow = new GameObject("new_year_dialog_images");
					Image im = buttonSnow.AddComponent<Image>();
					im.sprite = atlasedImages["buy_button_big_snow"];
					im.SetNativeSize();
					buttonSnow.transform.SetParent(m_buyOfferButtons[i].transform);
					if (Globals.gNewYearEffects)
					{
						buttonSnow.transform.localPosition = new Vector3(1, -45, 0);
						buttonSnow.transform.localScale = new Vector3(1, 1, 1);
						buttonSnow.transform.SetSiblingIndex(1);
					}
				}
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
	}
	
	/// <summary>
	/// Builds the five coin tiles. Each tile's SKU is rotated by m_offerIdShift, wrapping at 5.
	/// Counts and prices are filled in later from Init.
	/// </summary>
	void InitBuyCoinsTiles()
	{
		for (int i = 1; i <= 5; ++i)
		{
			GameObject tile = m_tilesRootObj.transform.Find("store_dialog_tile_coins_" + i.ToString()).gameObject;

			string sku = ""; //В этой функции инициализируем только кнопки и тайлы, поля с текстами устанавливаем в начале функции Init.
			// Example with shift 2: tile 1 gives 3, which is COINS850; tile 4 gives 6 - 5 = 1,
			// which is COINS200.
			int actualOfferTileIndexInCoinsStore = i + m_offerIdShift;
			if (actualOfferTileIndexInCoinsStore > 5)
			{
				actualOfferTileIndexInCoinsStore -= 5;
			}

			if (actualOfferTileIndexInCoinsStore == 1)
			{
				sku = MyConstants.COINS200_SKU;
			}else
			if (actualOfferTileIndexInCoinsStore == 2)
			{
				sku = MyConstants.COINS450_SKU;
			}else
			if (actualOfferTileIndexInCoinsStore == 3)
			{
				sku = MyConstants.COINS850_SKU;
			}else
			if (actualOfferTileIndexInCoinsStore == 4)
			{
				sku = MyConstants.COINS2500_SKU;
			}else
			if (actualOfferTileIndexInCoinsStore == 5)
			{
				sku = MyConstants.COINS6000_SKU;
			}


			m_buyCoinsSKU.Add(sku);
			m_buyCoinsTiles.Add(tile);
			GameObject buyButtonObj = tile.transform.Find("button_buy").gameObject;
			Button buyButton = buyButtonObj.GetComponent<Button>();
			buyButton.onClick.AddListener(ButtonPress);
			CommonFunctions.DisableButtonOverDownColors(buyButton);
			m_buyCoinsButtons.Add(buyButtonObj);
			// Tiles 4 and 5 stay hidden until maximize.
			if(i > 3)
			{
				tile.SetActive(false);
			}
		}

		if (Globals.gNewYearEffects)
		{
			Dictionary<string, Sprite> atlasedImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("new_year_dialog_images");
			if (atlasedImages.ContainsKey("buy_button_big_snow"))
			{
				for (int i = 0; i < m_buyCoinsButtons.Count; ++i)
				{
					GameObject buttonSnow = new GameObject("new_year_dialog_images");
					Image im = buttonSnow.AddComponent<Image>();
					im.sprite = atlasedImages["buy_button_big_snow"];
					im.SetNativeSize();
					buttonSnow.transform.SetParent(m_buyCoinsButtons[i].transform);
					if (Globals.gNewYearEffects)
					{
						float mul = 1;
						// Snow on even-indexed buttons is mirrored horizontally, so neighbouring
						// buttons alternate. All of them are drawn at 0.8 scale.
						if (i % 2 == 0)
						{
							mul = -1;
						}
						buttonSnow.transform.localPosition = new Vector3(1, -45, 0);
						buttonSnow.transform.localScale = new Vector3(mul * 0.8f, 0.8f, 1);
						buttonSnow.transform.SetSiblingIndex(1);
					}
				}
			}
			else
			{
				CommonFunctions.myassert(false);
			}
		}
	}
	
	/// <summary>
	/// Needs m_tilesRootObj to be set already, because the more button lives inside the
	/// "store_dialog_tile_more" tile.
	/// </summary>
	void InitButtons()
	{
		m_closeButton = transform.Find("button_close").gameObject;
		Button closeButton = m_closeButton.GetComponent<Button>();
		closeButton.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(closeButton);

		m_moreButton = m_tilesRootObj.transform.Find("store_dialog_tile_more").Find("button_buy").gameObject;
		Button moreButton = m_moreButton.GetComponent<Button>();
		moreButton.onClick.AddListener(ButtonPress);
		CommonFunctions.DisableButtonOverDownColors(moreButton);
		m_tilesRootObj.transform.Find("store_dialog_tile_more").Find("count_text").gameObject.GetComponent<Text>().text = Globals.gGameApp.GetGameText(TranslateConstants.ORGANICA_MORE_BUTTON_TEXT);

		transform.Find("header_back").Find("header_text_label").GetComponent<Text>().text = Globals.gGameApp.GetGameText(TranslateConstants.STORE_HEADER_TEXT);

		m_coinsCountText = transform.Find("coins_count_back").Find("text_label").gameObject.GetComponent<Text>();
	}

	/// <summary>
	/// Public so that the dialog's own coin total can be refreshed from User.m_coins after a
	/// purchase.
	/// </summary>
	public void UpdateCoinsCountText()
	{
		m_coinsCountText.text = CommonFunctions.SeparateDigits("" + Globals.gGameApp.User.m_coins);
	}
	
	/// <summary>
	/// First eases the strip left to reveal the extra tiles, then bounces it back to the left
	/// limit. With a width of 1080, the root moves to -770 + 540 = -230 and then back to 550 - 540
	/// = 10.
	/// </summary>
	void MakeMovementAfterMaximaze()
	{
		Vector3 pos = m_tilesRootObj.transform.localPosition;
		float middleX = m_dialogLeftPoint * 1.4f + Globals.gGameWidth / 2;
		float maxX = -m_dialogLeftPoint - Globals.gGameWidth / 2;

		StopTilesMoveTween();
		// The second tween is chained in the completion handler and also stored in
		// m_moveTilesTween, so a drag can cancel either stage.
		m_moveTilesTween = LeanTween.moveLocal(m_tilesRootObj, new Vector3(middleX, pos.y, pos.z), 1f).setEase(LeanTweenType.easeOutQuad).setOnComplete(() =>
		                                                   {
			m_moveTilesTween = LeanTween.moveLocal(m_tilesRootObj, new Vector3(maxX, pos.y, pos.z), 1.6f).setEase(LeanTweenType.easeOutBounce).setOnComplete(() =>
			                                                   {
				m_moveTilesTween = null;
			});
		});
	}

	/// <summary>
	/// Every new tween on the root calls this first, so at most one tracked tween moves the strip
	/// at a time.
	/// </summary>
	void StopTilesMoveTween()
	{
		if (m_moveTilesTween == null)
		{
			return;
		}

		LeanTween.cancel(m_moveTilesTween.id);
		m_moveTilesTween.reset();
		m_moveTilesTween = null;
	}

	/// <summary>
	/// After a fast release, carries the strip on by a tenth of the last measured speed. Example:
	/// 3000 units/s moves it 300 units. The target is clamped so that a strip edge stops at the
	/// screen edge.
	/// </summary>
	void TryApplaySwipeInertion()
	{
		if (m_timeFromLastSwipe > 0.15f)
		{
			return;
		}

		float coef = 10f;

		float delta = m_lastSwipeMoveSpeed / coef;

		Vector3 pos = m_tilesRootObj.transform.localPosition;

		pos.x += delta;

		if (delta < 0 && m_dialogRightPoint + pos.x < Globals.gGameWidth / 2)
		{
			pos.x = -m_dialogRightPoint + Globals.gGameWidth / 2;
		}

		if (delta > 0 && m_dialogLeftPoint + pos.x > -Globals.gGameWidth / 2)
		{
			pos.x = -m_dialogLeftPoint - Globals.gGameWidth / 2;
		}
		
		// The duration grows with the distance relative to the screen width and is capped at 1.2
		// s.
		float time = Mathf.Abs(delta) / Globals.gGameWidth;
		if (time > 1.2f)
		{
			time = 1.2f;
		}

		StopTilesMoveTween();
		m_moveTilesTween = LeanTween.moveLocal(m_tilesRootObj, new Vector3(pos.x, pos.y, pos.z), time).setEase(LeanTweenType.easeOutCubic).setOnComplete(() =>
		{
			m_moveTilesTween = null;
		});
	}

	/// <summary>
	/// Per-frame drag handling. A press records the start point; while the button is held, the
	/// strip follows the horizontal movement; on release after a drag, the strip either snaps back
	/// inside its limits or glides on.
	/// </summary>
	void UpdateSwipe()
	{
		if (Input.GetMouseButtonDown(0))
		{
			m_swipePrevPos = Input.mousePosition;
			m_swipeStartPos = Input.mousePosition;
			m_timeFromLastSwipe = 0;
			m_lastSwipeMoveSpeed = 0;
		}

		if (Input.GetMouseButton(0))
		{
			// This compares the start point with the previous frame's position, so drag mode
			// begins one frame after the pointer has moved more than 10 units.
			if ((m_swipeStartPos - m_swipePrevPos).magnitude > 10)
			{
				m_inDragMode = true;
			}

			Vector3 delta = Input.mousePosition - m_swipePrevPos;

			if (Mathf.Abs(delta.x) > 1)
			{
				// The speed is the movement divided by the time since the last significant move,
				// and that timer restarts here.
				m_lastSwipeMoveSpeed = delta.x / m_timeFromLastSwipe;
				m_timeFromLastSwipe = 0;
			}

			m_swipePrevPos = Input.mousePosition;

			Vector3 pos = m_tilesRootObj.transform.localPosition;

			const float gap = 150;
			float minX = m_dialogLeftPoint - gap;
			float maxX = m_dialogRightPoint + gap;

			// Once an edge of the strip is past the screen edge, further movement in that
			// direction is damped to a fifth, which gives the rubber-band feel.
			if (delta.x < 0 && m_dialogRightPoint + pos.x < Globals.gGameWidth / 2) //Левая граница диалога перешла за границу экрана
			{
				delta.x /= 5;
			}
			else if (delta.x > 0 && m_dialogLeftPoint + pos.x > -Globals.gGameWidth / 2) //Правая граница диалога перешла за границу экрана
			{
				delta.x /= 5;
			}

			pos.x += delta.x;

			// Hard limit: the strip cannot go more than 150 units past either extent.
			if(delta.x < 0 && maxX + pos.x < Globals.gGameWidth / 2) //Левая граница диалога перешла за границу экрана
			{
				pos.x = -maxX + Globals.gGameWidth / 2;
			}else if(delta.x > 0 && minX + pos.x > -Globals.gGameWidth / 2) //Правая граница диалога перешла за границу экрана
			{
				pos.x = -minX - Globals.gGameWidth / 2;
			}
			
			// A running tween is stopped so that it does not fight the finger for the position.
			StopTilesMoveTween();
			m_tilesRootObj.transform.localPosition = pos;

		}else
		{
			// Only the first frame after a drag does this. Input is blocked briefly, and inertia
			// is tried only when no snap-back was needed.
			if (m_inDragMode == true)
			{
				m_ignoreInputTimeLeft = 0.25f;
				m_inDragMode = false;
				if (!MoveBackOnLimitsAfterDrag())
				{
					TryApplaySwipeInertion();
				}
			}
			m_swipePrevPos = new Vector3(0, 0, 0);
			m_lastSwipeMoveSpeed = 0;
		}
	}

	/// <summary>
	/// Returns true only when it starts a tween back inside the limits. When neither edge is past
	/// the screen, or both are because the strip is narrower than the screen, it returns false and
	/// the caller may apply inertia instead.
	/// </summary>
	bool MoveBackOnLimitsAfterDrag()
	{
		Vector3 pos = m_tilesRootObj.transform.localPosition;

		float minX = 0;
		float maxX = 0;

		if (m_dialogRightPoint + pos.x < Globals.gGameWidth / 2)
		{
			minX = -m_dialogRightPoint + Globals.gGameWidth / 2;
		}
		
		if (m_dialogLeftPoint + pos.x > -Globals.gGameWidth / 2)
		{
			maxX = -m_dialogLeftPoint - Globals.gGameWidth / 2;
		}

		if (minX != 0 && maxX != 0) //Влезли по двум сторонам(значит диалог слишком узкий
		{
			return false;
		}

		if (minX == 0 && maxX == 0)  //Мы вошли в пределы экрана, ничего делать не нужно
		{
			return false;
		}

		float delta = minX;

		if (maxX != 0)
		{
			delta = maxX;
		}

		float deltaX = Mathf.Abs(delta - pos.x);

		// The duration is the distance as a fraction of the width: 270 units on a 1080 width takes
		// 0.25 s.
		float time = deltaX / Globals.gGameWidth;
		
		StopTilesMoveTween();

		m_moveTilesTween = LeanTween.moveLocal(m_tilesRootObj, new Vector3(delta, pos.y, pos.z), time).setEase(LeanTweenType.easeInOutQuad).setOnComplete(() =>
		                                                   {
			m_moveTilesTween = null;
		});

		return true;
	}
	
	public override void Update () 
	{
		base.Update();

		UpdateSwipe();

		//Обновление текста счётчика 
		if (m_activeOffer != null)
		{
			// The countdown text is rewritten at most every 0.5 s instead of every frame.
			m_timeFromLastUpdateOfferTimeLeft += Time.deltaTime;
			if (m_timeFromLastUpdateOfferTimeLeft > 0.5f)
			{
				m_timeFromLastUpdateOfferTimeLeft = 0;

				float workTimeLeft = m_activeOffer.m_workTimeLeft;
				// A negative remaining time is shown as zero.
				if (workTimeLeft < 0)
				{
					workTimeLeft = 0;
				}
				
				string timeLeftStr = CommonFunctions.ConvertSecondsToTimeStr((int)workTimeLeft);
				if (m_offerTimeLeftText != null)
				{
					m_offerTimeLeftText.text = timeLeftStr;
				}else
				{
					CommonFunctions.myassert(false);
				}
			}
		}

		if(m_ignoreInputTimeLeft > 0)
		{
			m_ignoreInputTimeLeft -= Time.deltaTime;
		}

		//Для swipe-ов, надо посчитать, как-будто пользователь с такой скоростью свайпнул.
		m_timeFromLastSwipe += Time.deltaTime;

		//Перемигавание кнопок покупки
		m_timeToButtonsBlink -= Time.deltaTime;
		// Counts time since the last shine started; MakeToMaximalAction reads it to decide whether
		// the next shine should come sooner.
		m_timeFromButtonBlink += Time.deltaTime;
		if (m_timeToButtonsBlink <= 0)
		{
			MakeButtonsBlink();
		}
	}

	/// <summary>
	/// Schedules the next shine 6 s ahead before checking m_onClose, so a closing dialog starts no
	/// new shines. Buttons shine one after another, 0.1 s apart: minimized, offers 0 to 2, then
	/// coins 0 to 2, then the more button; maximized, all six offers and then all five coins. The
	/// fixed indices rely on the 6 and 5 entries the initializers add.
	/// </summary>
	void MakeButtonsBlink()
	{
		m_timeToButtonsBlink = 6.0f;
		m_timeFromButtonBlink = 0; //Для того, чтобы когда выйдем из состояния ожидания, мы перенесли время чтобы побольше ждать.
		//теперь перемигивание должно начаться через 3 секунды, только если перемигивание кнопок было нормальным, иначе - 6 секунд.

		if (m_onClose)
		{
			return;
		}

		float delay = 0.1f;

		if (!m_maximized)
		{
			LeanTween.delayedCall(0f, () => {
				if (m_buyOfferButtons[0] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[0]);
				}
			});
			LeanTween.delayedCall(delay * 1f, () => {
				if (m_buyOfferButtons[1] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[1]);
				}
			});
			LeanTween.delayedCall(delay * 2f, () => {
				if (m_buyOfferButtons[2] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[2]);
				}
			});
			LeanTween.delayedCall(delay * 3f, () => {
				if (m_buyCoinsButtons[0] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[0]);
				}
			});
			LeanTween.delayedCall(delay * 4f, () => {
				if (m_buyCoinsButtons[1] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[1]);
				}
			});
			LeanTween.delayedCall(delay * 5f, () => {
				if (m_buyCoinsButtons[2] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[2]);
				}
			});
			LeanTween.delayedCall(delay * 6f, () => {
				if (m_moreButton != null)
				{
					BlinkBuyButton(m_moreButton);
				}
			});
		}
		else
		{
			LeanTween.delayedCall(0f, () => {
				if (m_buyOfferButtons[0] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[0]);
				}
			});
			LeanTween.delayedCall(delay * 1f, () => {
				if (m_buyOfferButtons[1] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[1]);
				}
			});
			LeanTween.delayedCall(delay * 2f, () => {
				if (m_buyOfferButtons[2] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[2]);
				}
			});
			LeanTween.delayedCall(delay * 3f, () => {
				if (m_buyOfferButtons[3] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[3]);
				}
			});
			LeanTween.delayedCall(delay * 4f, () => {
				if (m_buyOfferButtons[4] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[4]);
				}
			});
			LeanTween.delayedCall(delay * 5f, () => {
				if (m_buyOfferButtons[5] != null)
				{
					BlinkBuyButton(m_buyOfferButtons[5]);
				}
			});
			LeanTween.delayedCall(delay * 6f, () => {
				if (m_buyCoinsButtons[0] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[0]);
				}
			});
			LeanTween.delayedCall(delay * 7f, () => {
				if (m_buyCoinsButtons[1] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[1]);
				}
			});
			LeanTween.delayedCall(delay * 8f, () => {
				if (m_buyCoinsButtons[2] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[2]);
				}
			});
			LeanTween.delayedCall(delay * 9f, () => {
				if (m_buyCoinsButtons[3] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[3]);
				}
			});
			LeanTween.delayedCall(delay * 10f, () => {
				if (m_buyCoinsButtons[4] != null)
				{
					BlinkBuyButton(m_buyCoinsButtons[4]);
				}
			});
		}
	}

	/// <summary>
	/// Set in InitButtons and hidden one second after maximizing.
	/// </summary>
	GameObject m_moreButton = null;
	/// <summary>
	/// Expands the dialog. It widens the right limit, shows every tile, starts the matching
	/// Animator trigger and later slides the strip. After 1 s it reorders the SKUs and refreshes
	/// names, counts and prices.
	/// </summary>
	void MakeToMaximalAction()
	{
		// If more than 1.5 s have passed since the last shine started, the next one is moved up to
		// 3 s from now.
		if (m_timeFromButtonBlink > 1.5f)
		{
			m_timeToButtonsBlink = 3.0f;
		}

		if(m_activeOffer != null)
		{
			LeanTween.delayedCall(0.5f, () => {
				CommonFunctions.StopAllParticleSystems(m_offerParticelObj, 0.2f);
			});
		}
		m_maximized = true;
		// The right extent now covers every tile, so dragging can reach the last ones.
		m_dialogRightPoint = 1610f;
		LeanTween.delayedCall(1.3f, () => 
		{
			MakeMovementAfterMaximaze();
		});

		for (int i = 0; i < m_buyCoinsTiles.Count; ++i)
		{
			m_buyCoinsTiles[i].SetActive(true);
		}
		for (int i = 0; i < m_buyOfferTiles.Count; ++i)
		{
			m_buyOfferTiles[i].SetActive(true);
		}

		if (m_activeOffer == null)
		{
			GetComponent<Animator>().SetTrigger("minimal_to_maximal");
		}
		else
		{
			GetComponent<Animator>().SetTrigger("offer_to_maximal");
		}
        // After maximizing, closing uses the maximal hide animation.
        m_closeAnimTriggerName = "hide_maximal";
		LeanTween.delayedCall(1f, () => {
			m_moreButton.SetActive(false);
            // The SKUs are reordered before the texts and prices are refreshed, so each tile and
            // its button agree with the new list order.
            SortSkuOnMaximize();
            SetBuyOfferTilesTextAndImages(true, false);

            SetBuyCoinsTilesTextAndImages(true);

            SetCostTextOnButtons();
		});
    }
    
    //После того, как откроем магазин, нужно перемешать sku, чтобы покупки происходили в правильном порядке.
    void SortSkuOnMaximize()
    {
        // The fixed order ignores m_offerIdShift. The offer order 1, 3, 2, 4, 5, 6 matches the
        // tile layout from InitBuyOfferTiles with no shift, and the coin packs go from smallest to
        // largest.
        m_buyCoinsSKU.Clear();
        m_buyCoinsSKU.Add(MyConstants.COINS200_SKU);
        m_buyCoinsSKU.Add(MyConstants.COINS450_SKU);
        m_buyCoinsSKU.Add(MyConstants.COINS850_SKU);
        m_buyCoinsSKU.Add(MyConstants.COINS2500_SKU);
        m_buyCoinsSKU.Add(MyConstants.COINS6000_SKU);

        m_buyOfferSKU.Clear();
        if (m_activeOffer != null)
        {
            // An active offer keeps its place on the first tile in place of pack 1.
            m_buyOfferSKU.Add(m_activeOffer.m_sku);
        } else
        {
            m_buyOfferSKU.Add(MyConstants.STOREOFFER1_SKU);
        }
        m_buyOfferSKU.Add(MyConstants.STOREOFFER3_SKU);
        m_buyOfferSKU.Add(MyConstants.STOREOFFER2_SKU);
        m_buyOfferSKU.Add(MyConstants.STOREOFFER4_SKU);
        m_buyOfferSKU.Add(MyConstants.STOREOFFER5_SKU);
        m_buyOfferSKU.Add(MyConstants.STOREOFFER6_SKU);
    }

	public override void Close(float time = 1, float delay = 0)
	{
		if(Globals.gGameApp.m_board != null)
		{
			// Restarts the level icon particles that Init stopped.
			Globals.gGameApp.m_board.PlayActiveLevelIconPatricles();
		}
		base.Close(time, delay);
	}

	/// <summary>
	/// Sends a press to close, maximize or a purchase. Presses in the short window after a drag are
	/// dropped.
	/// </summary>
	public override void HandleButtonPress(GameObject gameObj)
	{
		if(m_ignoreInputTimeLeft > 0)
		{
			return;
		}
		if(gameObj == m_closeButton)
		{
			Close();
			if(m_activeOffer != null && !m_maximized)
			{
				// When closing from the minimized offer view, the offer particles are stopped
				// shortly after close starts. When maximized, MakeToMaximalAction has already
				// stopped them.
				LeanTween.delayedCall(0.4f, () => 
				                      {
					CommonFunctions.StopAllParticleSystems(m_offerParticelObj, 0.1f);
				});
			}
        }
		else if(gameObj == m_moreButton)
		{
			MakeToMaximalAction();
		}else
		{
			for(int i = 0; i < m_buyCoinsButtons.Count; ++i)
			{
				if(gameObj == m_buyCoinsButtons[i])
				{
					// The coin button's index selects the SKU at the same index in m_buyCoinsSKU.
					Globals.gGameApp.m_purchaser.BuyConsumable(m_buyCoinsSKU[i]);
					return;
				}
			}

			for(int i = 0; i < m_buyOfferButtons.Count; ++i)
			{
				if(gameObj == m_buyOfferButtons[i])
				{
					int additinalCoinsCount = 0;
					// Bonus coins are added only for the first tile, and only while its SKU is
					// still the active offer's SKU.
					if (i == 0 && m_activeOffer != null && m_activeOffer.IsAdditionalCoinsOffer() && m_activeOffer.m_sku == m_buyOfferSKU[i])
					{
						additinalCoinsCount = m_activeOffer.GetAdditionalCoinsCount();
					}
					Globals.gGameApp.m_purchaser.BuyConsumable(m_buyOfferSKU[i], additinalCoinsCount);
					return;
				}
			}

			// A button that matches none of the known ones triggers the assert.
			CommonFunctions.myassert(false);
		}
	}
}
