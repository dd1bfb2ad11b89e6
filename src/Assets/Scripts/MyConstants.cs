// Store product ids (GameApp.FillPurchasesInfo registers them with the store).
public static class MyConstants
{
	/// <summary>
	/// Each id is a key of StandInStore's price list. Product looks its price up by id, so an id
	/// added to the builder without a price there throws KeyNotFoundException when the store
	/// initialises.
	/// </summary>
	public const string COINS200_SKU = "com.ixlera.solitaire2018coins200";
	public const string COINS450_SKU = "com.ixlera.solitaire2018coins450";
	public const string COINS850_SKU = "com.ixlera.solitaire2018coins850";
	public const string COINS2500_SKU = "com.ixlera.solitaire2018coins2500";
	public const string COINS6000_SKU = "com.ixlera.solitaire2018coins6000";

	public const string STOREOFFER1_SKU = "com.ixlera.solitaire2018storeoffer1";
	public const string STOREOFFER2_SKU = "com.ixlera.solitaire2018storeoffer2";
	public const string STOREOFFER3_SKU = "com.ixlera.solitaire2018storeoffer3";
	public const string STOREOFFER4_SKU = "com.ixlera.solitaire2018storeoffer4";
	public const string STOREOFFER5_SKU = "com.ixlera.solitaire2018storeoffer5";
	public const string STOREOFFER6_SKU = "com.ixlera.solitaire2018storeoffer6";

	/// <summary>
	/// The numbering differs from the ids: offer 1 is the starter, and offers 2 to 4 are
	/// coinsoffer1 to 3.
	/// </summary>
	public const string SALEOFFER1_SKU = "com.ixlera.solitaire2018starter";
	public const string SALEOFFER2_SKU = "com.ixlera.solitaire2018coinsoffer1";
	public const string SALEOFFER3_SKU = "com.ixlera.solitaire2018coinsoffer2";
	public const string SALEOFFER4_SKU = "com.ixlera.solitaire2018coinsoffer3";
}
