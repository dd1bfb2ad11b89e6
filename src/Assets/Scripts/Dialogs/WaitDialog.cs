/*
 * Keeps a wait dialog open until something else closes it, and closes it itself once it has been
 * open for more than 15 seconds.
 */
using UnityEngine;

public class WaitDialog : Dialog
{
    float m_lifeTime;
    bool m_startHideByLifeTime;

    void Awake()
    {
        m_dialogType = DialogTypes.WAIT_DIALOG;
    }

    // Update is called once per frame
    public override void Update()
    {
        base.Update();

        m_lifeTime += Time.deltaTime;
        // The flag makes this Close run only once; without it, every frame after 15 seconds would
        // call Close again.
        if (!m_startHideByLifeTime && m_lifeTime > 15.0f)
        {
            Close(1.0f, 0.0f);

            m_startHideByLifeTime = true;
        }
    }
}
