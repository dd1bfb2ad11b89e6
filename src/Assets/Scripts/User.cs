/*
 * Keeps the player's profile in memory: coins, hearts, timers and a dictionary of string flags
 * that stores level results, boosters, purchases and adventure state. Most changes go through
 * SetFlag or the Add/Dec methods, which only mark the profile dirty; Update, called with elapsed
 * seconds, advances the timers and writes the XML profile at most once per call when that mark is
 * set or a minute has passed. Load must run first: it reads profile.xml, or falls back to one of
 * two alternating backups, and sets m_loadingCompleted, without which Save refuses to write.
 */
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Xml;
using System;

public class User 
{
	/// <summary>
	/// Real coin balance; m_coinsToDraw trails it so the shown number can animate toward it.
	/// </summary>
	public int m_coins = 50;
	public int m_hearts = Globals.gMaxHeartsCount;
	private Dictionary<string, string> m_flags = new Dictionary<string, string>();
	private Dictionary<string, int> m_needChangeItemsCount = new Dictionary<string, int>();
	private bool m_needSave = false;
	/// <summary>
	/// Seconds left until the next heart is added; reset to Globals.gHeartChargeTime whenever
	/// hearts are full.
	/// </summary>
	public float m_timeToChargeHeart = Globals.gHeartChargeTime;
	public float m_timeToFreeSpin = 900.0f; // изначально 15минут
	/// <summary>
	/// Seconds since the last file write; Update forces a write once it passes 60.
	/// </summary>
	private float m_timeFromLastSave = 0.0f;
	private float m_timeFromLastBackup = 0.0f;
    public bool m_loadingCompleted = false;
	public bool m_loadingFromServerStarted = false;
	public int m_unlimitedHeartsTimeLeft = 0;
	public int m_unlimitedHeartsTimeLeftFromServer = 0;

	/// <summary>
	/// Ad coin value, kept in the range 0 to 4 in steps of 0.35 by ChangeAdCoinsDecValue.
	/// </summary>
	public float m_adCoinsDecVal = 0.0f;
	public int m_timeFromChangeAdCoinsDecValue = 0; // генерируем по секунде проверку на падение или возрастание дешевизны цен

	/// <summary>
	/// Next backup file to write; Save switches it between profile_backup.xml and
	/// profile_backup_2.xml after each backup, so the two backups hold the two most recent backups.
	/// </summary>
	private string m_backupFileName = "profile_backup.xml";

    public float m_timeFromLastAdventure = 10000000.0f; // изначально ставим сильно больше чем н аДешбоард выходят предложения

	private bool m_lockedByWrongSession = false;
	/// <summary>
	/// Fraction of a second not yet added to the whole-second counters;
	/// UpdateIngameAndOfferTimeAndUnlimitedHeartsTime only moves whole seconds out of it.
	/// </summary>
	public float m_ingameTimeDelta = 0.0f;

	public int m_inGameTime = 0; //  внутриигровое время

	// ПОЛЯ для оффера
	public int m_ingameTimeFromLastEnabledOffer = 999999; // внутриигровое время с момента последнего включения оффера

	public int m_ingameTimeWithLowCoinsCount = 0; // сколько времени коинов меньше 50

	/// <summary>
	/// Shown coin value, moved toward m_coins in Update at the speed held in m_coinsToDrawDelta;
	/// that speed is 0 when no animation is running.
	/// </summary>
	public float m_coinsToDraw = 0.0f;
	public float m_coinsToDrawDelta = 0.0f;

	private float m_musicVolume = Globals.gDefaultMusicVolume;
	private float m_soundsVolume = Globals.gDefaultSoundVolume;

    private int m_sessionId = UnityEngine.Random.Range(0, 100000);

    public User()
	{
		// Starts equal to m_coins so no count animation plays before the profile is loaded.
		m_coinsToDraw = m_coins;

		// Default flags; LoadFromFile overwrites them only when the file holds the same names.
		m_flags[ "level_win_sequence"] = "0";
		m_flags[ "level_los_sequence"] = "0";
		
		m_flags[ "notiff_enabled"] = "yes";
	}

	public float MusicVolume
	{
		get
		{
			return m_musicVolume;
		}
		set
		{
			// The field is stored before the manager is notified; Save() here only marks the
			// profile dirty, and the file is written later by Update.
			m_musicVolume = value;
			MusicManager.Instance.UpdateMusicVolume();
			
			Save();

		}
	}
	public float SoundsVolume
	{
		get
		{
			return m_soundsVolume;
		}
		set
		{
			// Same pattern as MusicVolume: store, apply to the sound manager, then schedule a
			// delayed save.
			m_soundsVolume = value;
			
			SoundsManager.Instance.SetVolume( m_soundsVolume );
			
			Save();
			
		}
	}

	// вызывается, когда мы закончили или забросили адвенчуру. удаляем все инфо о ней
	public void DeleteAdventureInfo( bool adventureWasCompleted )
	{
		// Each SetFlag call with an empty value removes the flag, so GetFlag and GetIntFlag return
		// their defaults for these names afterwards.
		SetFlag( "adventure_levels", string.Empty );
		SetFlag( "adventure_tasks", string.Empty );
		// Clears stored results for levels 1 to 30 of location 1000, the location id LevelStarted
		// treats as the adventure map.
		for ( int i=1;i<=30;i++)
		{
			SetFlag( "lr_1000_" + i.ToString(), string.Empty );
		}

		// Completing an adventure raises this counter by one and abandoning it lowers it by one;
		// no lower bound is applied here.
		int addLevelsCount = GetIntFlag( "adv_add_levels" );
		if ( adventureWasCompleted )
		{
			addLevelsCount += 1;
		}
		else
		{
			addLevelsCount -= 1;
		}
		SetFlag( "adv_add_levels", addLevelsCount.ToString() );
	}

	public int GetRealPurchasesCount()
	{
		// Counter raised by one in AddRealPurchaseInfo for each recorded purchase; unlike the
		// real_purchase_ slots it is never trimmed to ten.
		int purchasesCount = GetIntFlag( "real_pc" );

		return purchasesCount;
	}

	// последний офер, который когда-либо был активен
	public string GetLastEnabledOfferInfo( out int ingameTimeFromLastEnabledOffer )
	{
		// Update resets this to 0 on every frame an offer is active, so the value counts in-game
		// seconds since an offer was last seen active.
		ingameTimeFromLastEnabledOffer = m_ingameTimeFromLastEnabledOffer;

		string lastEnabledOfferSKU = GetFlag( "last_enabled_offer" );

		return lastEnabledOfferSKU;
	}


	public string GetLastPurchaseInfo( out int ingameTimeFromPurchase )
	{
		// Returned when no purchase is stored or the stored entry is malformed.
		ingameTimeFromPurchase = 99999999;

		string lastInAppPurchaseInfo = GetFlag( "real_purchase_0" );
		if ( lastInAppPurchaseInfo.Length == 0 )
		{
			return string.Empty;
		}

		// Entries are stored by AddRealPurchaseInfo as sku|inGameTime; for example "pack|1200"
		// with m_inGameTime 1500 returns "pack" with 300 seconds since the purchase.
		string[] lastInAppPurchaseInfoParts = lastInAppPurchaseInfo.Split( '|' );
		if ( lastInAppPurchaseInfoParts.Length == 2 )
		{
			int inAppPurchaseTime = 0;
			CommonFunctions.myassert( int.TryParse( lastInAppPurchaseInfoParts[1], out inAppPurchaseTime ), string.Empty );

			ingameTimeFromPurchase = m_inGameTime - inAppPurchaseTime;

			return lastInAppPurchaseInfoParts[0]; // возвращаем id покупки
		}
		else
		{
			CommonFunctions.myassert( false, string.Empty );
		}

		return string.Empty;
	}

	public bool IsWasRealPurchase( string sku )
	{
		// Checks the ten slots real_purchase_0 to real_purchase_9 and matches when sku appears
		// anywhere in the stored sku|time text.
		for ( int i=0;i<10;i++ )
		{
			string lastInAppPurchaseInfo = GetFlag( "real_purchase_" + i.ToString() );
			if ( lastInAppPurchaseInfo.IndexOf( sku ) != -1 )
			{
				return true;
			}
		}

		return false;
	}

	public void AddRealPurchaseInfo( string purchaseSKU )
	{
		// сдвигаем все влево
		int freeIndex = 0;
		// Finds the first empty slot. Slots fill from 0 upward with no gaps, because new entries
		// always go to slot 0 and older ones shift up by one.
		while ( GetFlag( "real_purchase_" + freeIndex.ToString()).Length > 0 )
		{
			freeIndex++;
			if ( freeIndex > 10 )
			{
				CommonFunctions.myassert( false, string.Empty );
				break;
			}
		}

		// When all ten slots are full, the scan stops at 10; clamping to 9 makes the shift below
		// overwrite slot 9, so the oldest entry is dropped.
		if ( freeIndex > 9 )
		{
			freeIndex = 9;
		}

		// Shifts entries up one slot, starting from the top so nothing is overwritten before it is
		// copied. With slots 0 to 2 filled, freeIndex is 3 and the copies go 2 to 3, 1 to 2, then
		// 0 to 1.
		for ( int i=freeIndex-1;i>=0;i--)
		{
			string lastInAppPurchaseInfo = GetFlag( "real_purchase_" + i.ToString() );
			SetFlag( "real_purchase_" + (i+1).ToString(), lastInAppPurchaseInfo );
		}
		
		// Slot 0 always holds the newest purchase, stamped with the current in-game second count.
		string newPurchaseInfo = purchaseSKU + "|" + m_inGameTime.ToString();
		SetFlag( "real_purchase_0", newPurchaseInfo );

		int realPurchasesCount = GetRealPurchasesCount();
		SetFlag( "real_pc", (realPurchasesCount + 1).ToString() );
	}
	
	public void Update( float deltaTime, bool afterLoad = false )
	{
		// Coin counter animation: when an animation starts, its speed is fixed at the whole gap
		// per second, or a third of it when the gap exceeds 100. For example, drawn 50 and real
		// 350 gives a gap of 300 and a speed of 100 per second, so the count reaches the target in
		// about three seconds.
		if ( m_coinsToDraw != m_coins )
		{
			if ( m_coinsToDrawDelta <= 0.0f )
			{
				m_coinsToDrawDelta = System.Math.Abs( m_coinsToDraw - m_coins );
				if ( m_coinsToDrawDelta > 100 )
				{
					m_coinsToDrawDelta = m_coinsToDrawDelta / 3.0f;
				}
				else
				{
					m_coinsToDrawDelta = m_coinsToDrawDelta / 1.0f;
				}
			}

			// Uses Unity's frame time rather than the deltaTime argument, so the animation runs at
			// real frame speed even when Update is passed a larger value, such as with afterLoad.
			m_coinsToDraw = CommonFunctions.MoveFloat( m_coinsToDraw, m_coins, m_coinsToDrawDelta * Time.deltaTime );
		}
		else
		{
			// Resetting the speed to 0 makes the next balance change compute a fresh speed.
			m_coinsToDrawDelta = 0.0f;
		}

		// Hearts first, then the whole-second counters; the hearts call also advances the free
		// spin and adventure timers.
		UpdateTimeToAddHeart( deltaTime, false );

		UpdateIngameAndOfferTimeAndUnlimitedHeartsTime( deltaTime, afterLoad );

		m_timeFromLastSave += Time.deltaTime;
		m_timeFromLastBackup += Time.deltaTime;

		// Keeps the offer-time counter at 0 while an offer is active;
		// UpdateIngameAndOfferTimeAndUnlimitedHeartsTime also stops raising it in that state.
		if ( Globals.gActiveOffer != null )
		{
			m_ingameTimeFromLastEnabledOffer = 0;
		}

		if ( Globals.gActiveAdventure != null )
		{
			Globals.gActiveAdventure.m_activeTimeLeft -= deltaTime;
			if ( Globals.gActiveAdventure.m_activeTimeLeft <= 0.0f )
			{
				Globals.gActiveAdventure.m_activeTimeLeft = 0.0f;
			}
		}

		// A task's countdown stops once the task is complete; both countdowns stop at 0.
		if ( Globals.gActiveTask != null && !Globals.gActiveTask.IsTaskComplete() )
		{
			Globals.gActiveTask.m_activeTimeLeft -= deltaTime;
			if ( Globals.gActiveTask.m_activeTimeLeft <= 0.0f )
			{
				Globals.gActiveTask.m_activeTimeLeft = 0.0f;
			}
		}

		// Negative hearts break the heart timer logic below, so one heart is added, which also
		// schedules a save.
		if ( m_hearts < 0 )
		{
			CommonFunctions.myassert( false, string.Empty );
			AddHearts( 1 );
		}

		// Delayed saves requested through Save() are written here; the 60-second rule writes the
		// profile at least once a minute, even when nothing was marked dirty.
		if ( m_needSave || m_timeFromLastSave > 60.0f ) // не реже раза в минуту
		{
			Save( false );
		}
	}

	// прошло deltaTime секунд после того, как началась игра или загрузился профиль
	void UpdateIngameAndOfferTimeAndUnlimitedHeartsTime( float deltaTime, bool afterLoad )
	{
		// Only whole seconds are applied. For example, an accumulated 2.7 applies 2 seconds and
		// leaves 0.7 for the next call.
		m_ingameTimeDelta += deltaTime;
		if ( m_ingameTimeDelta >= 1.0f )
		{
			int addInteger = (int)m_ingameTimeDelta;

			m_ingameTimeDelta -= addInteger;

			if ( m_unlimitedHeartsTimeLeft > 0 )
			{
				m_unlimitedHeartsTimeLeft -= addInteger;
				if ( m_unlimitedHeartsTimeLeft <= 0 )
				{
					m_unlimitedHeartsTimeLeft = 0;
				}

				// When unlimited hearts run out while the map is shown, the chest button text on
				// the map board is refreshed.
				if ( m_unlimitedHeartsTimeLeft <= 0 && Globals.gGameApp != null && Globals.gGameApp.m_board != null && Globals.gGameApp.m_board.GetBoardType() == BoardType.MAP_BOARD )
				{
					MapBoard mapBoard = Globals.gGameApp.m_board as MapBoard;
					if ( mapBoard != null )
					{
						mapBoard.UpdateChestButtonText(false);
					}
				}
				
			}

			// With afterLoad set, only unlimited hearts and the ad value timer advance; in-game
			// time, offer time and low-coin time do not.
			if ( !afterLoad )
			{
				m_inGameTime += addInteger;

				if ( Globals.gActiveOffer == null )
				{
					m_ingameTimeFromLastEnabledOffer += addInteger;
				}

				m_ingameTimeWithLowCoinsCount += addInteger;
				// The low-coin timer keeps counting only while the balance stays at or below
				// Globals.gLowLimitCoinfForOfferValue; any higher balance resets it to 0.
				if ( m_coins > Globals.gLowLimitCoinfForOfferValue )
				{
					m_ingameTimeWithLowCoinsCount = 0;
				}
			}

			m_timeFromChangeAdCoinsDecValue += addInteger;
			int changeValTime = 600; // каждые 10 минут меняется дешевизна
			// Each full 600 seconds above the limit lowers the ad value by one 0.35 step. For
			// example, a value of 1.05 with the timer at 1300 goes through two steps: the timer
			// drops to 700 and then 100, and the value drops to 0.70 and then 0.35. Reaching 0
			// also resets the timer, which ends the loop.
			while ( m_timeFromChangeAdCoinsDecValue > changeValTime )
			{
				m_timeFromChangeAdCoinsDecValue -= changeValTime;
				ChangeAdCoinsDecValue( -1 , false );
				if ( m_adCoinsDecVal == 0.0f )
				{
					m_timeFromChangeAdCoinsDecValue = 0;
				}
			}

			// Keeps the timer non-negative, for example when a negative value was loaded from the
			// profile.
			if ( m_timeFromChangeAdCoinsDecValue < 0 )
			{
				m_timeFromChangeAdCoinsDecValue = 0;
			}
		}
		
	}

	public void ChangeAdCoinsDecValue( int sign, bool resetTimer )
	{
		// sign is +1 or -1 at the call sites shown; the result is clamped to 0..4, so repeated
		// calls at a bound have no effect.
		m_adCoinsDecVal += sign * 0.35f; // 0.35f чтобы плавно дебафф уходил
		m_adCoinsDecVal = CommonFunctions.Clamp( m_adCoinsDecVal, 0.0f, 4.0f );
		if ( resetTimer )
		{
			m_timeFromChangeAdCoinsDecValue = 0;
		}
	}

	// updateOnlyHeartsTime - когда вызывается рекурсивно из самой функции
	void UpdateTimeToAddHeart( float deltaTime, bool updateOnlyHeartsTime )
	{
		if ( m_hearts < Globals.gMaxHeartsCount )
		{
			bool needUpdateHeartTimer = false;

			// With exactly one heart missing, the timer pauses while a game board is shown, so a
			// heart spent on a level does not start charging until the player leaves it. With no
			// board loaded, the timer runs.
			if ( m_hearts == Globals.gMaxHeartsCount - 1 )
			{
                if (Globals.gGameApp.m_board != null) { // может быть, что доска не загружена = null
                    if (Globals.gGameApp.m_board.GetBoardType() != BoardType.GAME_BOARD) // и мы не уровне
                    {
                        needUpdateHeartTimer = true; // то нужно обновить таймер получения сердат
                    }
                }
                else
                {
                    needUpdateHeartTimer = true;
                }
			}
			else
			{
				needUpdateHeartTimer = true;
			}

			if ( needUpdateHeartTimer )
			{
				// The timer must not exceed a full charge, for example after the charge time
				// constant was lowered between sessions.
				if ( m_timeToChargeHeart > Globals.gHeartChargeTime )
				{
					CommonFunctions.myassert( false, string.Empty );
					m_timeToChargeHeart = Globals.gHeartChargeTime;
				}
				
				if ( m_timeToChargeHeart > deltaTime )
				{
					m_timeToChargeHeart -= deltaTime;
				}
				else
				{
					// Leftover time after a heart is granted carries into a recursive call, so a
					// large deltaTime can grant several hearts. For example, with timer 100,
					// charge time T and deltaTime 100 + T + 50, two hearts are added if two are
					// missing, and the remaining 50 seconds then reset the timer once hearts are
					// full.
					deltaTime -= m_timeToChargeHeart;
					m_timeToChargeHeart = Globals.gHeartChargeTime;
					AddHearts( 1 );
					
					UpdateTimeToAddHeart( deltaTime, true );
				}
			}
		}
		else
		{
			// At full hearts the timer stays at a full charge, so the first heart spent starts a
			// complete charge period.
			m_timeToChargeHeart = Globals.gHeartChargeTime; // не дадим ему, чтобы начинался свеже с полной зарядки = так будет если потратим сердце на уровне
		}

		// Recursive calls stop here so that the free spin and adventure timers are advanced only
		// once per Update.
		if ( updateOnlyHeartsTime )
		{
			return;
		}
		
		
		if ( m_timeToFreeSpin > Globals.gFreeSpinChargeTime )
		{
			CommonFunctions.myassert( false, string.Empty );
			m_timeToFreeSpin = Globals.gFreeSpinChargeTime;
		}
		
		// The free spin timer counts down to 0 and stays there.
		m_timeToFreeSpin -= deltaTime;
		if ( m_timeToFreeSpin < 0.0f )
		{
			m_timeToFreeSpin = 0.0f;
		}
		
		// Time since the last adventure grows only while no adventure is active.
		if ( Globals.gActiveAdventure == null) // если нет текущей адвенчуры, накапливаем время до генерации адвенчуры
		{
			m_timeFromLastAdventure += deltaTime;
		}
		else
		{
			m_timeFromLastAdventure = 0.0f; // если есть текущая адвенчура, то чтобы это время не накапливалось
		}
	}

	public void CheckAbName( string abName )
	{
		// Only these seven names are valid ability keys; any other name asserts, but the caller
		// still goes on to read or write the flag.
		if ( abName != "show_cards" && abName != "replace_cards" && abName != "remove_cards" && abName != "mix_cards" && abName != "booster_jokers" && abName != "booster_bomb" && abName != "booster_rocket" )
		{
			CommonFunctions.myassert( false, string.Empty );
		}
	}
	
	public void ChangeAbilitiesCount( string abName, int delta  )
	{
		CheckAbName( abName );

		if ( delta < 0 )
		{
			// Spending, shown by a negative delta, is recorded for level statistics as a positive
			// amount.
			CommonFunctions.AddSpendInLevelResourcesForStat( abName, (-1) * delta );
		}
		
		// Uses the raw stored count, not the count minus boosters reserved for the board, so the
		// reserved amounts are not subtracted twice.
		int currCount = GetAbilitiesCount( abName, false ) + delta;
		if ( currCount < 0 )
		{
			CommonFunctions.myassert( false, string.Empty );
			currCount = 0;
		}
		SetFlag( abName, currCount.ToString() );
	}
	
	public int GetAbilitiesCount( string abName, bool subSelectedAb = true )
	{
		CheckAbName( abName );
		
		// A missing flag reads as 0.
		int abCount = GetIntFlag( abName );
		// By default, boosters reserved for the current game board through the
		// Globals.gNeed...OnGameBoard counts are subtracted, so callers see what is still free to
		// use; the result can be negative if more are reserved than stored.
		if ( subSelectedAb )
		{
			if ( abName == "booster_bomb" )
			{
				abCount -= Globals.gNeedBombCardsOnGameBoard;
			}
			else if ( abName == "booster_jokers" )
			{
				abCount -= Globals.gNeedJockerCardsOnGameBoard;
			}
			else if ( abName == "booster_rocket" )
			{
				abCount -= Globals.gNeedRocketCardsOnGameBoard;
			}
		}
		
		return abCount;
	}
	
	// отрицательное coinsCount если добавляем монеты
	public void DecCoins( int coinsCount, string purchaseName )
	{
		// Coins spent while a game board is shown count as spending in the level statistics.
		if ( Globals.gGameApp.m_board != null && Globals.gGameApp.m_board.GetBoardType() == BoardType.GAME_BOARD )
		{
			CommonFunctions.AddSpendInLevelResourcesForStat( "coins", coinsCount ); // если на игровом поле то считаем потраченные монеты
		}

		if ( coinsCount != 0 )
		{
			DevToDevRealization.InAppPurchase( purchaseName, coinsCount );
		}

		// A negative coinsCount adds coins; a balance that would fall below 0 asserts and is
		// clamped to 0.
		m_coins -= coinsCount;

		if ( m_coins < 0 )
		{
			CommonFunctions.myassert( false, string.Empty );
			m_coins = 0;
		}
		
		Save( true );
	}

	public void AddUnlimitedHeartsHours( float hoursCount )
	{
		if ( m_unlimitedHeartsTimeLeft < 0 )
		{
			m_unlimitedHeartsTimeLeft = 0;
		}

		// Converts hours to seconds and adds one extra minute. For example, 1.5 hours adds 5400 +
		// 60 = 5460 seconds to any time already left.
		int hoursToSec = (int)(hoursCount * 60.0f * 60.0f) + 60; // + 1 минута

		m_unlimitedHeartsTimeLeft += hoursToSec;

		Save();
	}

	public void AddCoins( int coinsCount )
	{
		m_coins += coinsCount;
		Save();
	}
	
	public void AddHearts( int heartsCount )
	{
		m_hearts += heartsCount;

		Save();

		// Uses the Unity object truth test, so a destroyed board is skipped as well as a null one.
		if ( Globals.gGameApp.m_board )
		{
			Globals.gGameApp.m_board.UpdateHeartsCountText();
		}
	}

	public void SkipTutorAndFirstLevels()
	{
		// Marks every level of location 1 as won with three stars; flag names follow the
		// lr_map_level pattern read by GetLevelResult.
		int levelsCount = CommonFunctions.GetLevelsInLocationCount( 1 );

		for ( int i=1;i<=levelsCount;i++)
		{
			string lrFlagName = string.Format( "lr_{0}_{1}", 1, i );
			SetFlag( lrFlagName, "3" );
		}
		SetFlag( "skip_tutor_and_levels", "yes" );
		SetFlag( "level_chest", "1" );

		SetFlag( "was_undo_tutor", "yes" );
		SetFlag( "was_add_star_tutor", "yes" );

		SetFlag( "update_str", Globals.gUpdateString.ToString() );

		// The profile changes above only mark the profile dirty; the scene load at the end moves
		// the player to the map.
		CommonFunctions.ReturnHeartAfterWinLevel();

		Globals.gLastLevelInfo.Reset();

		Globals.gGameApp.StartLoadScene( "map" );
	}
	
	public void DecreaseHeart()
	{
		// Only spends a heart when one is available; at 0 it asserts and leaves the count
		// unchanged.
		if ( m_hearts > 0 )
		{
			m_hearts --;
			Save();
			Globals.gGameApp.m_board.UpdateHeartsCountText();
		}
		else
		{
			CommonFunctions.myassert( false, string.Empty );
		}
	}
	
	public bool IsHaveCoins( int coinsCount )
	{
		if ( m_coins >= coinsCount )
		{
			return true;
		}
		
		// Failure has a visible side effect: a not-enough-coins particle is spawned, so call this
		// only when the player actually tries to pay.
		Globals.gGameApp.SpawnNotEnoughtCoinsParticle();
		return false;
	}
	
	public int GetUnpassedLevelLoseCount( int mapBackId, int levelId )
	{
		int levelResult = GetLevelResult( mapBackId, levelId );
		// Passed levels always report 0 losses; LevelFinsihed also clears the counter on a win.
		if ( levelResult > 0 )
		{
			return 0;
		}
		
		string levelLoseFlagName = "lose_level_count_" + mapBackId.ToString() + "_" + levelId.ToString();

		return GetIntFlag( levelLoseFlagName );
	}
	
	public bool IsHaveHeart()
	{
		if ( m_hearts > 0 )
		{
			return true;
		}

		// Active unlimited hearts allow play even at 0 hearts; only when both checks fail is the
		// not-enough-hearts particle spawned.
		if ( m_unlimitedHeartsTimeLeft > 0.0f )
		{
			return true;
		}

		Globals.gGameApp.SpawnNotEnoughtHeartsParticle();
		return false;
	}

	public void Save( bool delay = true )
	{
		// The default only marks the profile dirty; the file is written by Update with delay
		// false.
		if ( delay )
		{
			m_needSave = true;
			return;
		}

		// Writing before Load has finished would replace the stored profile with constructor
		// defaults, so the call is refused and reported instead.
		if ( !m_loadingCompleted )
		{
			CommonFunctions.myassert( false, string.Empty );
            DevToDevRealization.CustomEvent("save_error_type_1");
            return;
		}

		m_timeFromLastSave = 0.0f;
		m_needSave = false;
		
		XmlDocument xmlDoc = new XmlDocument();
		XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
		xmlDoc.AppendChild(docNode);
		
		XmlNode rootElement = xmlDoc.CreateElement("root");
		xmlDoc.AppendChild(rootElement);

		XmlAttribute timeStamp = xmlDoc.CreateAttribute( "time_stamp" );
		// DateTime ticks are 100-nanosecond units, so dividing by 10000 gives milliseconds;
		// LoadFromFile divides the difference by 1000 to get seconds.
		timeStamp.Value = (UnbiasedTime.Instance.Now().Ticks / 10000).ToString();
		rootElement.Attributes.Append( timeStamp );
		
		XmlAttribute nodeCoins = xmlDoc.CreateAttribute( "coins" );
		nodeCoins.Value = m_coins.ToString();
		rootElement.Attributes.Append( nodeCoins );
		
		XmlAttribute nodeHearts = xmlDoc.CreateAttribute( "hearts" );
		nodeHearts.Value = m_hearts.ToString();
		rootElement.Attributes.Append( nodeHearts );

		XmlAttribute nodeIngameTime = xmlDoc.CreateAttribute( "ingame_time" );
		nodeIngameTime.Value = m_inGameTime.ToString();
		rootElement.Attributes.Append( nodeIngameTime );

		XmlAttribute nodeUnlimitedHeartsTimeLeft = xmlDoc.CreateAttribute( "unlimited_hearts_time" );
		nodeUnlimitedHeartsTimeLeft.Value = m_unlimitedHeartsTimeLeft.ToString();
		rootElement.Attributes.Append( nodeUnlimitedHeartsTimeLeft );
		
		XmlAttribute nodeAdCoinsDecVal = xmlDoc.CreateAttribute( "ad_coins_dec_val" );
		nodeAdCoinsDecVal.Value = m_adCoinsDecVal.ToString();
		rootElement.Attributes.Append( nodeAdCoinsDecVal );
		
		XmlAttribute nodeAdCoinsDecTime = xmlDoc.CreateAttribute( "ad_coins_dec_time" );
		nodeAdCoinsDecTime.Value = m_timeFromChangeAdCoinsDecValue.ToString();
		rootElement.Attributes.Append( nodeAdCoinsDecTime );

		XmlAttribute nodeOfferTime = xmlDoc.CreateAttribute( "ingame_time_from_offer" );
		nodeOfferTime.Value = m_ingameTimeFromLastEnabledOffer.ToString();
		rootElement.Attributes.Append( nodeOfferTime );

		XmlAttribute nodelowCoinTime = xmlDoc.CreateAttribute( "ingame_time_low_coins" );
		nodelowCoinTime.Value = m_ingameTimeWithLowCoinsCount.ToString();
		rootElement.Attributes.Append( nodelowCoinTime );

		XmlAttribute nodeMusicVolume = xmlDoc.CreateAttribute( "music_volume" );
		nodeMusicVolume.Value = m_musicVolume.ToString();
		rootElement.Attributes.Append( nodeMusicVolume );
		
		XmlAttribute nodeSoundsVolume = xmlDoc.CreateAttribute( "sounds_volume" );
		nodeSoundsVolume.Value = m_soundsVolume.ToString();
		rootElement.Attributes.Append( nodeSoundsVolume );
		
		XmlAttribute nodeTimeForHeart = xmlDoc.CreateAttribute( "time_to_heart" );
		nodeTimeForHeart.Value = m_timeToChargeHeart.ToString();
		rootElement.Attributes.Append( nodeTimeForHeart );

		XmlAttribute nodeTimeToFreeSpin = xmlDoc.CreateAttribute( "time_to_free_spin" );
		nodeTimeToFreeSpin.Value = m_timeToFreeSpin.ToString();
		rootElement.Attributes.Append( nodeTimeToFreeSpin );

        XmlAttribute nodeTimeFromLastAdventure = xmlDoc.CreateAttribute("time_from_adventure");
        // Written with one decimal place, unlike the other float attributes.
        nodeTimeFromLastAdventure.Value = m_timeFromLastAdventure.ToString("F1");
        rootElement.Attributes.Append(nodeTimeFromLastAdventure);

        //** OfferInfo****

		if ( Globals.gActiveOffer != null )
		{
			// Offer, adventure and task state are copied into the flags just before writing. These
			// writes go straight to the dictionary, not through SetFlag, so they cause no save
			// request and empty values stay as entries with an empty value.
			m_flags[ "active_offer" ] = Globals.gActiveOffer.m_sku + "|" + ( (int)Globals.gActiveOffer.m_workTimeLeft ).ToString();
			
			m_flags[ "last_enabled_offer" ] = Globals.gActiveOffer.m_sku;
			
			DevToDevRealization.SetCustomProperty( "active_offer", Globals.gActiveOffer.m_sku );
		}
		else
		{
			m_flags[ "active_offer" ] = string.Empty;
			
			DevToDevRealization.SetCustomProperty( "active_offer", "none" );
		}

		//**OfferInfo****

		//***AdventureInfo***

		if ( Globals.gActiveAdventure != null )
		{
			m_flags[ "adventure_time_left" ] = ( (int)Globals.gActiveAdventure.m_activeTimeLeft ).ToString();
		}
		else
		{
			m_flags[ "adventure_time_left" ] = string.Empty;
		}
		if ( Globals.gActiveTask != null )
		{
			m_flags[ "task_info" ] = Globals.gActiveTask.GetSerializeStr();
		}
		else
		{
			m_flags[ "task_info" ] = string.Empty;
		}
		//****AdventureInfo***

		XmlNode flagsNode = xmlDoc.CreateElement( "flags" );
		rootElement.AppendChild( flagsNode );

		foreach ( KeyValuePair<string, string> pair in m_flags )
		{
			XmlNode flagNode = xmlDoc.CreateElement( "flag" );
			flagsNode.AppendChild( flagNode );
			
			XmlAttribute xmlAttrName = xmlDoc.CreateAttribute( "name" );
			flagNode.Attributes.Append( xmlAttrName );
			xmlAttrName.Value = pair.Key;
			
			XmlAttribute xmlAttrVal = xmlDoc.CreateAttribute( "value" );
			flagNode.Attributes.Append( xmlAttrVal );
			xmlAttrVal.Value = pair.Value;
		}
		
		SaveXmlToFile( "profile.xml", xmlDoc );
		
		// A backup is written at most once per minute, using the same document as the main file,
		// and then the target file switches.
		if ( m_timeFromLastBackup > 60.0f ) // каждую минуту делаем бэкап сейва
		{
			m_timeFromLastBackup = 0;
			
			SaveXmlToFile( m_backupFileName, xmlDoc );
			
			if ( m_backupFileName == "profile_backup.xml")
			{
				m_backupFileName = "profile_backup_2.xml";
			}
			else
			{
				m_backupFileName = "profile_backup.xml";
			}
		}

	}
	
	void SaveXmlToFile( string fileToSaveName, XmlDocument doc )
	{
		try
		{
			string path = System.IO.Path.Combine( Application.persistentDataPath, fileToSaveName );
			// The old file is deleted first because File.OpenWrite does not truncate; a shorter
			// document would otherwise leave old bytes at the end.
			System.IO.File.Delete( path );
			using ( StreamWriter outStream = new StreamWriter( File.OpenWrite( path ) ) )
			{
				doc.Save( outStream );
				outStream.Flush();
			}
		}
		catch ( System.Exception ex )
		{
			// Write errors are not rethrown: they are reported through an analytics event and
			// Globals.gWasSaveProfileException.
			DevToDevRealization.CustomEventWithParams( "save_exception", "info" , ex.Message );
			Globals.gWasSaveProfileException = true;
		}
	}
	
	// положительная или отрицательная
	public void ChangeChestStarsCount( int delta )
	{
		int starsCount = GetChestStarsCount();
		starsCount += delta;

		// The total cannot fall below 0; a larger spend asserts and leaves 0.
		if ( starsCount < 0 )
		{
			CommonFunctions.myassert( false, string.Empty );
			starsCount = 0;
		}

		SetFlag( "chest_stars", starsCount.ToString() );

		// Only gains are passed to the active task.
		if ( delta > 0 && Globals.gActiveTask != null )
		{
			Globals.gActiveTask.WasEarnedStars( delta );
		}
	}

	public int GetChestStarsCount()
	{
		return GetIntFlag( "chest_stars" );
	}

	public void LevelStarted( int mapId, int levelId )
	{
		// за все время игры, сколько раз начали уровень
		int levelStartCount = GetIntFlag( "levels_start_count" );
		levelStartCount ++;
		SetFlag( "levels_start_count", levelStartCount.ToString() );
		DevToDevRealization.SetCustomProperty( "levels_start_count", levelStartCount.ToString() );

		DevToDevRealization.StartProgressionEvent( mapId, levelId );

		CommonFunctions.ClearUsedBoostersInGameForStat();

		int levelsInMapBackCount = CommonFunctions.GetLevelsInLocationCount( mapId );
		// Levels numbered above the location's regular level count are reported as separate level
		// kinds: dragon levels in location 1000 and chest levels elsewhere.
		if ( mapId == 1000 )
		{
			if ( levelId > levelsInMapBackCount )
			{
				DevToDevRealization.CustomEvent( "dragon_level_started" );
			}
			else
			{
				DevToDevRealization.CustomEvent( "adventure_level_started" );
			}
		}
		else
		{
			if ( levelId > levelsInMapBackCount )
			{
				DevToDevRealization.CustomEvent( "chest_level_started" );
			}
			else
			{
				DevToDevRealization.CustomEvent( "level_started" );
			}
		}
	}

	public int GetLevelDifficulty()
	{
		// Level tester mode always uses difficulty 0; outside it, LevelLoss and LevelFinsihed keep
		// the stored value between 0 and 2.
		if ( Globals.gLevelTesterInfo.m_active ) // в режиме теста уровеней мы берем исходный уровень
		{
			return 0;
		}

		int difficulty = GetIntFlag( "difficulty" );
		return difficulty;
	}

	public string GetDifficultyString()
	{
		return GetLevelDifficulty().ToString() + " w" + GetFlag( "level_win_sequence" ) + " l" + GetFlag( "level_los_sequence" );
	}

	public void LevelLoss( int mapId, int levelId ) // в message box мы выбирает continue ( вернулись в игру ) или подтвердили что нам поражение
	{
		if( Globals.gLevelTesterInfo.m_active ) // в режиме теста уровеней мы ничего не обновляем
		{
			return;
		}

		int levelResult = GetLevelResult( mapId, levelId ); // считаем проигрыши только если уровень еще не пройден
		// Loss counters are kept only for levels not yet won; GetLevelResult returns -1 for a
		// level never played.
		if ( levelResult <= 0 )
		{
			string unpassedLevelLoseFlagName = "lose_level_count_" + mapId.ToString() + "_" + levelId.ToString();
			ChangeIntFlag( unpassedLevelLoseFlagName, 1 );
		}

		// Unlike level_los_sequence, this losing streak is reset only by a win, in LevelFinsihed.
		ChangeIntFlag( "level_los_row", 1 );

		SetFlag( "level_win_sequence", "0" );

		int currSeqLosLevel = ChangeIntFlag( "level_los_sequence", 1 );

		// Three losses in a row lower the difficulty by one, with a floor of 0. For example,
		// difficulty 1 with a sequence of 2 becomes difficulty 0 with the sequence reset to 0.
		if ( currSeqLosLevel >= 3 )
		{
			SetFlag( "level_los_sequence", "0" );

			int difficulty = ChangeIntFlag( "difficulty", -1 );
			
			if ( difficulty < 0 )
			{
				SetFlag( "difficulty", "0" );
			}
		}
	}

	public void LevelFinsihed( int mapId, int levelId, int starsCount ) // кол-во звезд, которые получили
	{	
		if ( !Globals.gLevelTesterInfo.m_active )
		{
			SetFlag( "level_los_sequence", "0" );

			SetFlag( "level_los_row", "0" );

			// Three wins in a row raise the difficulty by one, capped at 2. The sequence restarts
			// at 0 after each raise.
			int currSeqWinLevel = ChangeIntFlag( "level_win_sequence", 1 );
			if ( currSeqWinLevel >= 3 )
			{
				SetFlag( "level_win_sequence", "0" );

				int difficulty = ChangeIntFlag( "difficulty", 1 );

				if ( difficulty >= 2 )
				{
					SetFlag( "difficulty", "2" ); // максимум 2
				}
				
			}
		}

		// Clears the loss counter even in level tester mode.
		string unpassedLevelLoseFlagName = "lose_level_count_" + mapId.ToString() + "_" + levelId.ToString();
		SetFlag( unpassedLevelLoseFlagName, string.Empty ); // при выигрыше уровня он удаляет количество проигрышей на этом уровне, так как он пройден и количество монет на нем должно быть стандартов

		// A level never played reads -1 and is treated as 0 stars.
		int levelResult = GetLevelResult( mapId, levelId );
		if ( levelResult < 0 )
		{
			levelResult = 0;
		}
		
		// Stars are recorded only when they beat the stored best, and the chest gets only the
		// difference. For example, a previous best of 1 and a new result of 3 adds 2 chest stars.
		if ( starsCount > levelResult ) // только если уровень выигран, отмечаем выигрыш
		{
			// The available progress is read before and after the result is written, so the
			// comparison below can tell whether this win opened a new location or level.
			int oldMaxBackId = CommonFunctions.GetMaxAvailableBackId();
			int oldMaxLevelOnOldBackId = CommonFunctions.GetMaxAvailableLevelOnBack( oldMaxBackId );

			string lrFlagName = string.Format( "lr_{0}_{1}", mapId, levelId );
			SetFlag( lrFlagName, starsCount.ToString() );

			if ( Globals.gLastLevelInfo.m_levelId == levelId && Globals.gLastLevelInfo.m_mapBackId == mapId )
			{
				Globals.gLastLevelInfo.m_nowResult = starsCount; // меняем результат, который нужно будет показать на карте
			}

			ChangeChestStarsCount( starsCount - levelResult );

			// ПЕРВОЕ ПРОХОЖДЕНИЕ УРОВНЯ
			int maxBackId = CommonFunctions.GetMaxAvailableBackId();

			int maxLevelOnOldBackId = CommonFunctions.GetMaxAvailableLevelOnBack( maxBackId );

			if ( maxBackId > oldMaxBackId || maxLevelOnOldBackId > oldMaxLevelOnOldBackId || levelResult <= 0 ) // или открыть новую локацию или новый уровень
			{
				{
					int userLevel = CommonFunctions.GetUserLinearLevel();
					
					DevToDevRealization.LevelUp( userLevel );

					DevToDevRealization.SetUserLevel( userLevel );
				}
			}

			// ПЕРВОЕ ПРОХОЖДЕНИЕ УРОВНЯ ПЕРВЫМ РАЗОМ
			if ( levelResult <= 0 )
			{
				// On a first win, the rate dialog is requested at fixed levels (location 1 levels
				// 12 and 18, location 2 level 5) until the was_rate flag is "yes".
				if ( Globals.gGameApp.User.GetFlag( "was_rate" ) != "yes" )
				{
					if ( mapId == 1 )
					{
						if ( levelId == 12 || levelId == 18 )
						{
							Globals.gNeedRateDialog = true;
						}
					}
					if ( mapId == 2 )
					{
						if ( levelId == 5 )
						{
							Globals.gNeedRateDialog = true;
						}
					}
				}
				
				// The constructor sets notiff_enabled to "yes", so this request happens only after
				// the flag has been changed to another value.
				if ( Globals.gGameApp.User.GetFlag( "notiff_enabled" ) != "yes" )
				{
					if ( mapId == 2||mapId == 3||mapId == 4 )
					{
						if ( levelId == 10 )
						{
							Globals.gNeedNotificationRequestDialog = true;
						}
					}
				}
			}
		}
	}

	public int GetMapBackStarsCount( int mapId )
	{
		int mapBackStarsCount = 0;

		int levelsInLocationCount = CommonFunctions.GetLevelsInLocationCount( mapId );

		// Sums best results for levels 1 to the location's level count; unplayed levels read -1
		// and are skipped.
		for ( int levelId = 1; levelId <= levelsInLocationCount; levelId ++ )
		{
			int levelResult = GetLevelResult( mapId, levelId );

			if ( levelResult > 0 )
			{
				mapBackStarsCount += levelResult;
			}
		}

		return mapBackStarsCount;
	}

	public int GetLevelResult( int mapId, int levelId )
	{		
		string lrFlagName = string.Format( "lr_{0}_{1}", mapId, levelId );
		// -1 means no result stored; stored values above 3 are reported as 3.
		int result = GetIntFlag( lrFlagName, -1 );
		
		if ( result > 3 )
		{
			result = 3;
		}
		
		return result;
	}

	public void SetFlag( string flagName, string flagVal )
	{
		m_flags[ flagName ] = flagVal;
		
		// An empty value deletes the flag instead of storing it, so GetFlag returns empty for both
		// missing and cleared flags.
		if ( flagVal.Length == 0 )
		{
			m_flags.Remove( flagName );
		}
		
		// Every flag change only marks the profile dirty, so several SetFlag calls in a row lead
		// to a single file write.
		Save();
	}

	public string GetFlag( string flagName )
	{
		if ( m_flags.ContainsKey( flagName ) )
		{
			return m_flags[ flagName ];
		}
		
		return string.Empty;
	}
	
	public int ChangeIntFlag( string flagName, int delta )
	{
		int flagVal = GetIntFlag( flagName );
		flagVal += delta;

		SetFlag( flagName, flagVal.ToString() );

		return flagVal;
	}
	
	public int GetIntFlag( string flagName, int defaultVal = 0 )
	{
		string flagVal = GetFlag( flagName );
		
		if ( flagVal.Length == 0 )
		{
			return defaultVal;
		}

		int flagResult = 0;
		// A missing or empty flag returns defaultVal; an unparsable one asserts and returns 0, the
		// value TryParse leaves on failure.
		CommonFunctions.myassert( int.TryParse( flagVal, out flagResult ), string.Empty );
		
		return flagResult;
	}
	
	public void Load()
	{
		bool loadFailed = false;
		
		string path = System.IO.Path.Combine( Application.persistentDataPath, "profile.xml" );
		// Files are tried in order: profile.xml, then profile_backup.xml, then
		// profile_backup_2.xml. Each must exist and parse as XML before it is read.
		if ( System.IO.File.Exists( path ) && IsFileValidXml( path ) )
		{
			LoadFromFile( path );
		}
		else
		{
			loadFailed = true;
		}
		
		if ( loadFailed )
		{
			string path1 = System.IO.Path.Combine( Application.persistentDataPath, "profile_backup.xml" );
			if ( System.IO.File.Exists( path1 ) && IsFileValidXml( path1 ) )
			{
				LoadFromFile( path1 );
				loadFailed = false;
                DevToDevRealization.CustomEvent("load_from_backup");
            }
		}
		
		if ( loadFailed )
		{
			string path2 = System.IO.Path.Combine( Application.persistentDataPath, "profile_backup_2.xml" );
			if ( System.IO.File.Exists( path2 ) && IsFileValidXml( path2 ) )
			{
				LoadFromFile( path2 );
                DevToDevRealization.CustomEvent("load_from_backup_2");
            }
		}
		
		// Set even when no file could be loaded, so a new player starts with the constructor
		// defaults and Save is allowed to write them.
		m_loadingCompleted = true;
	}
	
	bool IsFileValidXml( string fileName )
	{
		try
		{
			XmlDocument doc = new XmlDocument();
			// Without a resolver, external resources referenced by the file are not fetched during
			// the check.
			doc.XmlResolver = null;
			doc.Load( fileName );
			
			return true;
		}
		catch ( XmlException )
		{
			DevToDevRealization.CustomEvent( "save_file_broken" ); // файлы профилей не валидны
			
			Debug.Log( "Save file broken!!!!!" );
			CommonFunctions.myassert( false, string.Empty );
			
			return false;
		}
	}
	
	void LoadFromFile( string fileName )
	{
		if ( !File.Exists( fileName ) )
		{
			m_loadingCompleted = true;
			return;
		}
		
		XmlDocument doc = new XmlDocument();
		doc.XmlResolver = null;
		doc.Load( fileName );

		XmlNode root = doc.DocumentElement;
		if ( root == null )
		{
			CommonFunctions.myassert( false, "Root element not found or xml doesn't load!" );
			return;
		}
		
		// Each root attribute maps to one field; an unknown attribute name asserts and is ignored.
		foreach( XmlAttribute attr in root.Attributes )
		{
			if ( attr.Name == "coins" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_coins ), string.Empty );
				m_coinsToDraw = m_coins;
			}
			else if ( attr.Name == "hearts" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_hearts ), string.Empty );
			}
			else if ( attr.Name == "time_to_heart" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out m_timeToChargeHeart ), string.Empty );
			}
			else if ( attr.Name == "time_to_free_spin" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out m_timeToFreeSpin ), string.Empty );
			}
			else if ( attr.Name == "time_from_adventure" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out m_timeFromLastAdventure ), string.Empty );
            }
			else if ( attr.Name == "ingame_time_from_offer" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_ingameTimeFromLastEnabledOffer ), string.Empty );
			}
			else if ( attr.Name == "ingame_time_low_coins" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_ingameTimeWithLowCoinsCount ), string.Empty );
			}
			else if ( attr.Name == "ingame_time" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_inGameTime ), string.Empty );
			}
			else if ( attr.Name == "ad_coins_dec_time" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_timeFromChangeAdCoinsDecValue ), string.Empty );
			}
			else if ( attr.Name == "unlimited_hearts_time" )
			{
				CommonFunctions.myassert( int.TryParse ( attr.Value, out m_unlimitedHeartsTimeLeft ), string.Empty );
			}
			else if ( attr.Name == "ad_coins_dec_val" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, Globals.gTryParseNumberStyle, Globals.gTryParseCulture, out m_adCoinsDecVal ), string.Empty );
			}
			else if ( attr.Name == "time_stamp" )
			{
				long timeStampVal = 0;
				CommonFunctions.myassert( long.TryParse( attr.Value, out timeStampVal ), string.Empty );
				
				long timeNowVal = UnbiasedTime.Instance.Now().Ticks / 10000;
				
				// Real seconds between the last save and now, published for other code. A negative
				// gap, such as one caused by a clock moved back, is replaced by 1 second.
				Globals.gDeltaTimeFromLastSave = ( timeNowVal - timeStampVal ) / 1000.0f;
				
				if ( Globals.gDeltaTimeFromLastSave < 0 )
				{
					Globals.gDeltaTimeFromLastSave = 1.0f;
				}
			}
			else if ( attr.Name == "music_volume" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, out m_musicVolume ), string.Empty );
			}
			else if ( attr.Name == "sounds_volume" )
			{
				CommonFunctions.myassert( float.TryParse ( attr.Value, out m_soundsVolume ), string.Empty );
			}
			else
			{
				CommonFunctions.myassert( false, string.Empty );
			}
		}
		
		XmlNode flagsNode = root.SelectSingleNode( "flags" );
		
		// Each flag element adds or overwrites one dictionary entry, keeping constructor defaults
		// that the file does not mention.
		foreach( XmlNode node in flagsNode.ChildNodes )
		{
			string flagName = string.Empty;
			string flagValue = string.Empty;
			
			foreach( XmlAttribute attr in node.Attributes )
			{
				if ( attr.Name == "name" )
				{
					flagName = attr.Value;
				}
				else if ( attr.Name == "value" )
				{
					flagValue = attr.Value;
				}
			}
			
			m_flags[ flagName ] = flagValue;
		}

		m_loadingCompleted = true;
        
	}
}
