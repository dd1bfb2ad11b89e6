/// <summary>
/// Plain record of a purchase: an item and its count, paid with m_costCount of what m_costName
/// names.
/// </summary>
public class PurchaseInfo
{
  public string m_itemName;
  public int m_itemsCount;
  public string m_costName;
  public float m_costCount;

  public PurchaseInfo(string itemName, int itemsCount, string costName, float costCount)
  {
    m_itemName = itemName;
    m_itemsCount = itemsCount;
    m_costName = costName;
    m_costCount = costCount;
  }
}
