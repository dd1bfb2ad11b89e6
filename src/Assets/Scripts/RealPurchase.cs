/// <summary>
/// Store product known by SKU, with display name, count and price text. Purchaser later fills in
/// the localized price, currency code and numeric price, which defaults to 0.1 until then.
/// </summary>
public class RealPurchase 
{
  public string m_sku = string.Empty;
  public string m_name = string.Empty;
  public int m_count = 1;
  public string m_priceStr = string.Empty;
  public string m_isoCurrencyCode = string.Empty;
  
  public decimal m_isoPrice = 0.1m;

  public RealPurchase(string bundleName, string name, int count, string priceStr)
  {
    m_sku = bundleName;
    m_name = name;
    m_count = count;
    m_priceStr = priceStr;
  }
}
