/*
 * Animates two child UI images by swapping their sprite every 0.05 seconds through a shared list
 * of frames. When the global list is empty, Awake fills it from an atlas, reading consecutively
 * numbered sprites until the first missing number; later instances reuse that list. Both images
 * always show the same frame.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class Caustic : MonoBehaviour
{
    private int m_causticImgIdx;
    List<Image> m_causticImages = new List<Image>();
    private float m_animTime = 0;
    // Use this for initialization

    private void Awake()
    {
        if (Globals.gCausticSprites.Count == 0)
        {
            // drct : 일렁이는 물빛 연출
            var causticImages = Globals.gGameApp.GetAtlasedImagesFromPrefab("caustic_atlase_images");         

            // Names run caustic_01, caustic_02 and so on; a gap stops loading, so frames after it
            // are never used.
            for (int i = 1; i < 100; ++i)
            {
                string caustic_name = string.Format("caustic_{0:00}", i);
                if (causticImages.ContainsKey(caustic_name) == true)
                {
                    Globals.gCausticSprites.Add(causticImages[caustic_name]);
                }
                else
                {
                    break;
                }
            }
        }

        // Requires at least two children, each with an Image component.
        for (int i = 0; i <= 1; ++i)
        {
            Transform imgObj = transform.GetChild(i);
            Image img = imgObj.gameObject.GetComponent<Image>();
            m_causticImages.Add(img);
        }
    }

    void Update()
    {
        m_animTime += Time.deltaTime;
        // The timer resets to zero rather than subtracting, so time past 0.05 is dropped.
        if (m_animTime >= 0.05f)
        {
            ChangeWaterCardImage();
            m_animTime = 0;
        }
    }


    private void ChangeWaterCardImage()
    {
        // Wraps before indexing: with 8 frames, index 8 goes back to 0.
        if (m_causticImgIdx > Globals.gCausticSprites.Count - 1)
            m_causticImgIdx = 0;

        for (int i = 0; i < m_causticImages.Count; ++i)
            m_causticImages[i].sprite = Globals.gCausticSprites[m_causticImgIdx];

        ++m_causticImgIdx;
    }
}
