/*
 * Animates a fish near a coral using LeanTween. Until StartMoveToCoral is called, Update
 * alternates between waiting a random time and swimming to a random point on the side opposite its
 * current x. While swimming, it flips its x scale to face the way it moves. StartMoveToCoral ends
 * that idle mode, cancels the idle tweens and plays a delayed out-and-back swim with a tilt.
 * StartCoralAction pushes the fish outward, triggers the action animation and fades it out.
 * m_moveTween and m_scaleTween are kept only so that these tweens can be cancelled.
 */
using UnityEngine;

public class CoralFishVis : MonoBehaviour
{
    private LTDescr m_moveTween;
    private LTDescr m_scaleTween;

    /// <summary>
    /// True while the fish waits. It is set to false when a swim starts and back to true when the
    /// move tween completes.
    /// </summary>
    private bool m_stay = true;
    private float m_stayTimeLeft = 1.0f;

    /// <summary>
    /// Cleared by StartMoveToCoral and never set again in this class, which stops the idle loop for
    /// good.
    /// </summary>
    private bool m_inStayMode = true;

    public void Start()
    {
        GetComponent<Animator>().speed = Random.Range(0.8f, 1.2f);
        // The first wait lasts 2.5 to 5 seconds. Each later wait lasts 3 to 6 seconds and is set
        // when the swim before it starts.
        m_stayTimeLeft = Random.Range(2.5f, 5.0f);
    }

    void Update()
    {
        if (! gameObject.activeInHierarchy)
            return;

        if (! m_inStayMode)
            return;

        if (m_stay)
        {
            m_stayTimeLeft -= Time.deltaTime;

            if (m_stayTimeLeft < 0)
            {
                m_stay = false;
                m_stayTimeLeft = Random.Range(3.0f, 6.0f);

                // The integer Random.Range excludes its maximum, so x is 0 to 79 and y is -120 to
                // 119. x is mirrored when the fish is on the right, so it always heads toward the
                // other side.
                Vector3 dest = new Vector3(Random.Range(0, 80), Random.Range(-120, 120), 0);
                if (transform.localPosition.x > 0)
                {
                    dest.x = -dest.x;
                }

                Vector3 vecToDest = dest - transform.localPosition;
                float distToDest = vecToDest.magnitude;

                // The base speed is 100 units per second, then the time is stretched by up to 1.5
                // times. For example, 150 units gives 1.5 seconds, which becomes 1.5 to 2.25
                // seconds.
                float moveTime = distToDest / 100.0f;
                moveTime *= Random.Range(1.0f, 1.5f);

                m_moveTween = LeanTween.moveLocal(gameObject, dest, moveTime).setEase(LeanTweenType.easeOutSine).setOnComplete(() =>
                {
                    // The tween can finish after the object has been destroyed. Unity's overloaded
                    // == makes this check true in that case.
                    if (this == null)
                        return;

                    m_moveTween = null;
                    m_stay = true;
                });

                float scaleTo = 1;
                // The x scale becomes negative when moving right and positive when moving left,
                // applied after a 0.35 second delay.
                if (vecToDest.x > 0)
                    scaleTo = -1;
                m_scaleTween = LeanTween.scaleX(gameObject, scaleTo, 0.25f).setDelay(0.35f).setOnComplete(() =>
                {
                    if (this == null)
                        return;
                    m_scaleTween = null;
                });
            }
        }
    }

    public void StartCoralAction()
    {
        if (transform.localPosition.x > 0)
            LeanTween.scaleX(gameObject, 1, 0.25f).setDelay(Random.Range(0.0f, 0.4f));
        else
            LeanTween.scaleX(gameObject, -1, 0.25f).setDelay(Random.Range(0.0f, 0.4f));

        Vector3 pos = transform.localPosition;
        float newAngle = Vector3.Angle(pos, new Vector3(-1, 0.0f, 0.0f));
        if (pos.x > 0.0f)
            newAngle = -Vector3.Angle(pos, new Vector3(1.0f, 0.0f, 0.0f));
        if (pos.y > 0.0f)
            newAngle = -newAngle;
        newAngle = 0;
        Vector3 fromToEuler = transform.localEulerAngles;
        fromToEuler.z = newAngle;
        LeanTween.rotate(gameObject, fromToEuler, 0.25f).setEase(LeanTweenType.easeInOutSine);

        Vector3 dest = transform.localPosition;
        // Keeps the fish's direction from the local origin but moves it to a random distance of 50
        // to 100 units.
        dest = dest.normalized * Random.Range(50.0f, 100.0f);

        LeanTween.moveLocal(gameObject, dest, 0.2f).setEase(LeanTweenType.easeOutSine);

        GetComponent<Animator>().SetTrigger("action");

        float delay = Random.Range(1.5f, 2.5f);
        var cg = GetComponent<CanvasGroup>();

        // After 1.5 to 2.5 seconds, the canvas group fades to zero over 0.5 seconds. Its particle
        // systems are stopped as the fade starts.
        LeanTween.alphaCanvas(cg, 0.0f, 0.5f).setDelay(delay).setOnStart(() =>
        {
            CommonFunctions.StopAllParticleSystems(gameObject, 0.5f, false);
        });
    }

    public void StartMoveToCoral(Vector3 moveDir, float moveDelay, float moveTime)
    {
        CommonFunctions.PlayAllParticleSystems(gameObject);
        m_inStayMode = false;

        if (m_moveTween != null)
        {
            LeanTween.cancel(m_moveTween.id);
            m_moveTween = null;
        }
        if (m_scaleTween != null)
        {
            LeanTween.cancel(m_scaleTween.id);
            m_scaleTween = null;
        }

        float newAngle = Vector3.Angle(moveDir, new Vector3(-1, 0.0f, 0.0f));
        if (moveDir.x > 0)
            newAngle = -Vector3.Angle(moveDir, new Vector3(1.0f, 0.0f, 0.0f));
        if (moveDir.y > 0.0f)
            newAngle = -newAngle;
        // The tilt toward moveDir is limited to between -45 and 45 degrees.
        newAngle = CommonFunctions.Clamp(newAngle, -45.0f, 45.0f);
        Vector3 fromToEuler = transform.localEulerAngles;
        fromToEuler.z = newAngle;

        if (moveDir.x > 0)
            LeanTween.scaleX(gameObject, -1, 0.25f).setDelay(Random.Range(0.2f, 0.4f));
        else
            LeanTween.scaleX(gameObject, 1, 0.25f).setDelay(Random.Range(0.2f, 0.4f));

        // After moveDelay the swim starts. During the first half of moveTime the fish moves to a
        // random offset within 50 units and tilts; during the second half it returns to where it
        // started.
        LeanTween.delayedCall(moveDelay, () =>
        {
            if (this == null)
                return;

            Vector3 startLocalPos = transform.localPosition;

            this.GetComponent<Animator>().SetTrigger("move");

            Vector3 upDest = this.transform.localPosition + new Vector3(Random.Range(-50.0f, 50.0f), Random.Range(-50.0f, 50.0f), 0);

            LeanTween.moveLocal(this.gameObject, upDest, moveTime / 2.0f).setEase(LeanTweenType.easeOutSine);
            LeanTween.moveLocal(this.gameObject, startLocalPos, moveTime / 2.0f).setEase(LeanTweenType.easeOutSine).setDelay(moveTime / 2.0f);
            LeanTween.rotate(this.gameObject, fromToEuler, moveTime / 2.0f).setEase(LeanTweenType.easeInOutSine);
        });
    }
}
