// Text ids (data/game_texts) of the store dialog.
public static class TranslateConstants
{
	public const int ACTIVESTARTEROFFER_HEADER = 520;
	public const int ACTIVECOINSOFFER1_HEADER = 521;
	/// <summary>
	/// Ids are not all consecutive: the second and third coins-offer headers are 532 and 533, not
	/// 522 and 523.
	/// </summary>
	public const int ACTIVECOINSOFFER2_HEADER = 532;
	public const int ACTIVECOINSOFFER3_HEADER = 533;
	public const int HOURS_TEXT = 723;

	public const int STORE_HEADER_TEXT = 1000;
	public const int ORGANICA_MORE_BUTTON_TEXT = 1001;
	public const int ADDITIONALSTARTERMARKER = 1002;
	public const int OFFER3PACK_TEXT = 1003;
	public const int OFFER6PACK_TEXT = 1004;

	public const int OFFERPACK1 = 1011;
	public const int OFFERPACK2 = 1012;
	public const int OFFERPACK3 = 1013;
	public const int OFFERPACK4 = 1014;
	public const int OFFERPACK5 = 1015;
	public const int OFFERPACK6 = 1016;

	public const int COINS200_TEXT = 1021;
	public const int COINS450_TEXT = 1022;
	public const int COINS850_TEXT = 1023;
	public const int COINS2500_TEXT = 1024;
	public const int COINS6000_TEXT = 1025;

	/// <summary>
	/// Only four markers are defined; the 6000 pack has none here.
	/// </summary>
	public const int COINS200_MARKER = 1031;
	public const int COINS450_MARKER = 1032;
	public const int COINS850_MARKER = 1033;
	public const int COINS2500_MARKER = 1034;
}
