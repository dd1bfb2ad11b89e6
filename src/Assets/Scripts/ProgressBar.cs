/*
 * Shows a value by setting the fill amount of a child Image named imageProgress, which is found in
 * Awake. The change can be tweened over 0.4 s, and any running tween is cancelled first. For the
 * reversed horizontal type, the image also slides left as the value drops. Setting Type captures
 * the image width and start position for this, so it must happen after Awake and while the image
 * sits at its full-value position.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class ProgressBar : MonoBehaviour
{
  public Image m_progressImage;
  public float m_progressImageSize = 0;
  private Vector2 m_startPos = new Vector2();
  private LTDescr m_activeTweenDesc = null;
  public ProgressBarType Type
  {
    get
    {
      return m_type;
    }
    set
    {
      m_type = value;
      if (m_type == ProgressBarType.HORIZONTAL_REVERS)
      {
        Rect imageRect = m_progressImage.rectTransform.rect;
        m_progressImageSize = imageRect.width;
        m_startPos = m_progressImage.rectTransform.localPosition;
      }
    }
  }

  private ProgressBarType m_type;

  public void SetProgress(float progress, bool needTween = false, float progressCoeff = 1)
  {
    float valueFrom = m_progressImage.fillAmount;
    float valueTo = progress * progressCoeff;
    if (needTween)
    {
      // The tween starts from the current fill, so a new call mid-tween continues from what the
      // bar shows now.
      if (m_activeTweenDesc != null)
        LeanTween.cancel(m_activeTweenDesc.id);

      m_activeTweenDesc = LeanTween.value(m_progressImage.gameObject, valueFrom, valueTo, 0.4f).setOnUpdate((float value) =>
      {
        UpdateClipRect(value);
      }).setOnComplete(() =>
      {
        m_activeTweenDesc = null;
      });
    }
    else
    {
      UpdateClipRect(valueTo);
    }
  }

  private void Awake()
  {
    InitProgressImage();
  }

  private void InitProgressImage()
  {
    // находим progress image объект
    foreach (Transform child in transform)
    {
      if (child.gameObject.name == "imageProgress")
      {
        m_progressImage = child.gameObject.GetComponent<Image>();
        break;
      }
    }
    if (!m_progressImage)
      CommonFunctions.myassert(false, "ImageProgress object not found");
  }
  
  private void UpdateClipRect(float valueTo)
  {
    if (m_type == ProgressBarType.HORIZONTAL_REVERS)
    {
      Vector2 pos = m_startPos;
      // The shift is the empty share of the width, e.g. width 200 at 0.25 moves the image 150 left
      // of its start.
      pos.x -= m_progressImageSize - (m_progressImageSize * valueTo);
      m_progressImage.rectTransform.localPosition = pos;
    }
    m_progressImage.fillAmount = valueTo;
  }
}
