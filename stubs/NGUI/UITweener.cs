// Stand-in for NGUI's UITweener (NGUI is not shipped): a MonoBehaviour that, while enabled, moves a
// factor from 0 to 1 over `duration` after `delay` (game time), eases it and hands it to OnUpdate.
// A Once tween ends on exactly `to`, disables itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut }
    public enum Style { Once, Loop, PingPong }

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public AnimationCurve animationCurve;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float mFactor;
    float mDirection = 1f;
    bool mStarted;
    float mStartTime;

    protected abstract void OnUpdate(float factor, bool isFinished);

    protected virtual void Update()
    {
        if (!mStarted)
        {
            mStarted = true;
            mStartTime = Time.time + delay;
        }
        if (Time.time < mStartTime)
        {
            return;
        }

        mFactor += (duration > 0f ? Time.deltaTime / duration : 1f) * mDirection;

        if (style == Style.Loop)
        {
            if (mFactor > 1f)
            {
                mFactor -= Mathf.Floor(mFactor);
            }
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 2f - mFactor;
                mDirection = -mDirection;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mDirection = -mDirection;
            }
        }
        else if (mDirection > 0f ? mFactor >= 1f : mFactor <= 0f)
        {
            mFactor = mDirection > 0f ? 1f : 0f;
            OnUpdate(mFactor, true);
            enabled = false;
            EventDelegate.Execute(onFinished);
            return;
        }
        Sample(mFactor);
    }

    protected virtual void OnDisable()
    {
        mStarted = false;
    }

    void Sample(float factor)
    {
        float f = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
        {
            f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - f));
        }
        else if (method == Method.EaseOut)
        {
            f = Mathf.Sin(0.5f * Mathf.PI * f);
        }
        else if (method == Method.EaseInOut)
        {
            f = f - Mathf.Sin(2f * Mathf.PI * f) / (2f * Mathf.PI);
        }
        if (animationCurve != null)
        {
            f = animationCurve.Evaluate(f);
        }
        OnUpdate(f, false);
    }

    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor);
    }

    public void PlayForward()
    {
        mDirection = 1f;
        enabled = true;
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        SetOnFinished(new EventDelegate(del));
    }

    public void SetOnFinished(EventDelegate del)
    {
        onFinished.Clear();
        onFinished.Add(del);
    }

    // Gets or adds the tween on go and restarts it (forward, Once) over duration.
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null)
        {
            comp = go.AddComponent<T>();
        }
        UITweener tw = comp;
        tw.mStarted = false;
        tw.mFactor = 0f;
        tw.mDirection = 1f;
        tw.duration = duration;
        tw.style = Style.Once;
        tw.enabled = true;
        return comp;
    }

    // A zero duration puts the target value in place at once and leaves the tween disabled.
    protected void EndIfInstant()
    {
        if (duration <= 0f)
        {
            mFactor = 1f;
            OnUpdate(1f, true);
            enabled = false;
        }
    }
}
