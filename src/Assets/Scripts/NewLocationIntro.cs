/*
 * Animates a location title: the name types in letter by letter with the newest letter fading in,
 * a three-part backing plate widens in step, and a particle root sweeps across. The whole canvas
 * group then fades out. Init measures the name, sets everything up and returns the total duration;
 * Update advances the clock and redraws. Init must run before the first Update, because the redraw
 * uses the child references it looks up.
 */
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

public class NewLocationIntro : MonoBehaviour 
{
  private Text m_text = null;
  
  private string m_locationName = string.Empty;
  
  private float m_time = 0.0f;
  private float m_textShowTime = 1.0f;
  
  public float m_prefferedWidth = 0.0f;
  
  private GameObject m_particleRoot = null;
  private GameObject m_titleLeftBack = null;
  private GameObject m_titleRightBack = null;
  private GameObject m_titleCenterBack = null;
  private RectTransform m_titleCenterRectTransform = null;
  
  Vector2 m_titleLeftBackSize = new Vector2(0.0f, 0.0f);
  Vector2 m_titleRightBackSize = new Vector2(0.0f, 0.0f);
  Vector2 m_titleCenterBackSize = new Vector2(0.0f, 0.0f);

  public float Init(string locationName)
  {
    m_particleRoot = transform.Find("particle_root").gameObject;
    m_titleLeftBack = transform.Find("title_back_left").gameObject;
    m_titleLeftBackSize = m_titleLeftBack.GetComponent<RectTransform>().sizeDelta;
    m_titleRightBack = transform.Find("title_back_right").gameObject;
    m_titleRightBackSize = m_titleRightBack.GetComponent<RectTransform>().sizeDelta;
    
    m_titleCenterBack = transform.Find("title_back_center").gameObject;
    m_titleCenterRectTransform = m_titleCenterBack.GetComponent<RectTransform>();
    m_titleCenterBackSize = m_titleCenterBack.GetComponent<RectTransform>().sizeDelta;

    m_text = transform.Find("text_label").GetComponent<Text>();

    m_text.text = locationName;
    // The font shrinks by one point, up to 20 times, while the full name is wider than the game
    // width minus 50; the final width drives both the plate and the particle travel.
    m_prefferedWidth = m_text.preferredWidth;
    int limit_count = 0;
    while (m_prefferedWidth > Globals.gDefaultGameWidth - 50 && limit_count++ < 20)
    {
      m_text.fontSize -= 1;
      m_prefferedWidth = m_text.preferredWidth;
    }
    m_text.text = string.Empty;
    
    m_locationName = locationName;
    // Five characters per second, e.g. a 10-letter name takes 2 s. An empty name gives zero, and
    // the redraw then asserts and returns.
    m_textShowTime = m_locationName.Length / 5.0f;

    CommonFunctions.StopAllParticleSystems(m_particleRoot, 0.1f, true);
    float moveTime = m_textShowTime * 2.0f;
    float particleDelayTime = 2.0f;
    particleDelayTime = 0.0f;
    moveTime = m_textShowTime;
    LeanTween.delayedCall(particleDelayTime, () => {
        CommonFunctions.PlayAllParticleSystems(m_particleRoot);
    });
    LeanTween.moveLocal(m_particleRoot, new Vector3(m_prefferedWidth * 1.1f, 0, 0), moveTime).
      setDelay(particleDelayTime).
    setOnComplete(() => 
    {
      CommonFunctions.StopAllParticleSystems(m_particleRoot, -1.0f, false);
    });
    
    CanvasGroup canvasGroup = gameObject.GetComponent<CanvasGroup>();
    LeanTween.alphaCanvas(canvasGroup, 0.0f, 0.6f).setDelay(moveTime + particleDelayTime + 1.5f);
    
    UpdateTimeToVisual();

    // Total length, e.g. 2 s of typing + 1.5 s hold + 0.6 s fade = 4.1 s for a 10-letter name.
    return moveTime + particleDelayTime + 1.5f + 0.6f;
  }
  
  public void Update()
  {
    m_time += Time.deltaTime;
    UpdateTimeToVisual();
  }
  
  void UpdateTimeToVisual()
  {
    if (m_textShowTime <= 0)
    {
      CommonFunctions.myassert(false);
      return;
    }
    
    float partLoaded = m_time / m_textShowTime;
    if (partLoaded > 1.0f)
      partLoaded = 1.0f;
    // Example: "Forest" (6 letters) at 0.5 s of 1.2 s gives part 0.4167 and 2.5 characters, so
    // "Fo" is solid and "r" gets alpha 255 * 0.5 = 127, written as hex 7F.
    float timeStremLoaded = m_locationName.Length * partLoaded;
    int intStreamCount = (int)timeStremLoaded;
    string currentLoadedStr = m_locationName.Substring(0, intStreamCount);
    float floatStreamCount = timeStremLoaded - intStreamCount;
    if (floatStreamCount > 0)
    {
      byte opacity = (byte)(255.0f * floatStreamCount);
      // Padding to two digits keeps the rich-text color an eight-digit RGBA value.
      string opacityHex = opacity.ToString("X");
      if (opacityHex.Length == 1)
        opacityHex = "0" + opacityHex;
      currentLoadedStr = currentLoadedStr + "<color=#ffffff" + opacityHex + ">";
      currentLoadedStr += m_locationName.Substring(intStreamCount, 1);
      currentLoadedStr += "</color>";
    }
    if (m_text != null)
      m_text.text = currentLoadedStr;
    
    // Example: width 400 at half progress gives 200. With 40-wide end caps, the center stretches
    // to 160 and sits at x = 20 + 80 = 100, and the right cap sits at 20 + 160 + 20 = 200.
    float currentWidth = partLoaded * m_prefferedWidth;
    
    // считаем на основе ширин кнопок
    float buttonsWidth = currentWidth - m_titleLeftBackSize.x / 2 - m_titleRightBackSize.x / 2;
    if (buttonsWidth < 0)
      buttonsWidth = 0;
    m_titleCenterRectTransform.sizeDelta = new Vector2(buttonsWidth, m_titleCenterBackSize.y);

    m_titleCenterBack.transform.localPosition = new Vector3(m_titleLeftBackSize.x / 2 + buttonsWidth / 2, 0, 0);

    m_titleRightBack.transform.localPosition = new Vector3(m_titleLeftBackSize.x / 2 +
                                                           buttonsWidth +
                                                           m_titleRightBackSize.x / 2, 0, 0);
  }
}
