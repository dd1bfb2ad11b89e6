/// <summary>
/// Describes a timed offer identified by its store SKU. Init resets the remaining time to the full
/// work time and picks a header text id: three specific coin-offer SKUs get their own headers, SKUs
/// beginning with the store-offer prefix get a fixed id, and any other SKU keeps the starter-offer
/// header. Prefixed offers add half the store offer's coins, rounded down, e.g. 15 gives 7.
/// WasEnabled logs an analytics event, restarts the timer, flags the offer dialog for showing and
/// saves the user.
/// </summary>
public class OfferInfo
{
  public string m_sku = string.Empty;
  public float m_workTime = 7200.0f;
  public float m_workTimeLeft = 0;
  public int m_headerText = TranslateConstants.ACTIVESTARTEROFFER_HEADER;
  public bool m_needShowOfferDialog;
  public bool m_wasEnabledNeedShowOnTimeLeft;

  public void Init()
  {
    m_workTimeLeft = m_workTime;
    if (m_sku == "com.ixlera.solitaire2018coinsoffer1")
    {
      m_headerText = TranslateConstants.ACTIVECOINSOFFER1_HEADER;
    }
    else if (m_sku == "com.ixlera.solitaire2018coinsoffer2")
    {
      m_headerText = TranslateConstants.ACTIVECOINSOFFER2_HEADER;
    }
    else if (m_sku == "com.ixlera.solitaire2018coinsoffer3")
    {
      m_headerText = TranslateConstants.ACTIVECOINSOFFER3_HEADER;
    }
    else if (IsAdditionalCoinsOffer())
    {
      m_headerText = 534;
    }
  }
  
  public int GetAdditionalCoinsCount()
  {
    if (!IsAdditionalCoinsOffer())
      return 0;
    
    int storeOfferItemsCount = CommonFunctions.GetItemsCountInStoreOffer(m_sku, "coins");
    int ret = storeOfferItemsCount / 2;
    return ret;
  }
  
  public bool IsAdditionalCoinsOffer()
  {
    if (m_sku.IndexOf("com.ixlera.solitaire2018storeoffer") == 0)
      return true;
    
    return false;
  }
  
  public void WasEnabled()
  {
    DevToDevRealization.CustomEventWithParams("offer_enabled", "offer_name", m_sku);
    m_workTimeLeft = m_workTime;
    m_needShowOfferDialog = true;
    Globals.gGameApp.User.Save(true);
  }
}
