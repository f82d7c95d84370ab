// Stands in for iTween, the tweening library: Hash builds the argument table and ValueTo adds
// a tween to the object that sends eased values from "from" to "to" over "time" seconds.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// iTween's ValueTo also tweens Vector2, Vector3, Color and Rect values. This stub converts "from"
/// and "to" with Convert.ToSingle, so only numbers work here.
/// </summary>
public class iTween : MonoBehaviour
{
    public enum EaseType
    {
        linear,
        easeOutCubic,
    }

    object mFrom;
    object mTo;
    float mTime;
    float mDelay;
    float mElapsed;
    EaseType mEase;
    GameObject mUpdateTarget;
    string mOnUpdate;
    GameObject mCompleteTarget;
    string mOnComplete;
    object mCompleteParams;
    bool mDone;

    // Pairs of key and value, as iTween.Hash("from", 0, "to", 10, ...).
    public static Hashtable Hash(params object[] args)
    {
        if (args.Length % 2 != 0)
        {
            throw new ArgumentException("iTween.Hash needs pairs of key and value.");
        }
        Hashtable table = new Hashtable();
        for (int i = 0; i < args.Length; i += 2)
        {
            table[args[i]] = args[i + 1];
        }
        return table;
    }

    // Keys (case-insensitive): from, to (numbers), time (default 1), delay, easetype
    // (default linear), onupdate, onupdatetarget, oncomplete, oncompletetarget, oncompleteparams.
    // The values sent are floats. A new tween replaces one still running
    // on the object that sends to the same receiver and method.
    public static void ValueTo(GameObject target, Hashtable args)
    {
        Dictionary<string, object> a = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        foreach (DictionaryEntry entry in args)
        {
            a[entry.Key.ToString()] = entry.Value;
        }
        if (!a.ContainsKey("from") || !a.ContainsKey("to"))
        {
            throw new ArgumentException("iTween.ValueTo needs \"from\" and \"to\".");
        }

        GameObject updateTarget = a.ContainsKey("onupdatetarget") ? (GameObject)a["onupdatetarget"] : target;
        string onUpdate = a.ContainsKey("onupdate") ? (string)a["onupdate"] : null;
        foreach (iTween old in target.GetComponents<iTween>())
        {
            if (!old.mDone && old.mUpdateTarget == updateTarget && old.mOnUpdate == onUpdate)
            {
                old.Stop();
            }
        }

        iTween tween = target.AddComponent<iTween>();
        tween.mFrom = a["from"];
        tween.mTo = a["to"];
        tween.mTime = a.ContainsKey("time") ? Convert.ToSingle(a["time"]) : 1f;
        tween.mDelay = a.ContainsKey("delay") ? Convert.ToSingle(a["delay"]) : 0f;
        // With no easetype this stub eases linearly, while iTween defaults to easeOutExpo.
        tween.mEase = a.ContainsKey("easetype") ? (EaseType)a["easetype"] : EaseType.linear;
        tween.mUpdateTarget = updateTarget;
        tween.mOnUpdate = onUpdate;
        tween.mCompleteTarget = a.ContainsKey("oncompletetarget") ? (GameObject)a["oncompletetarget"] : target;
        tween.mOnComplete = a.ContainsKey("oncomplete") ? (string)a["oncomplete"] : null;
        tween.mCompleteParams = a.ContainsKey("oncompleteparams") ? a["oncompleteparams"] : null;
    }

    void Update()
    {
        if (mDone)
        {
            return;
        }
        if (mDelay > 0f)
        {
            mDelay -= Time.deltaTime;
            return;
        }
        mElapsed += Time.deltaTime;
        float t = mTime > 0f ? Mathf.Clamp01(mElapsed / mTime) : 1f;
        if (mOnUpdate != null && mUpdateTarget != null)
        {
            mUpdateTarget.SendMessage(mOnUpdate, Value(Ease(t)), SendMessageOptions.DontRequireReceiver);
        }
        if (t >= 1f)
        {
            Stop();
            if (mOnComplete != null && mCompleteTarget != null)
            {
                mCompleteTarget.SendMessage(mOnComplete, mCompleteParams, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    void Stop()
    {
        mDone = true;
        Destroy(this);
    }

    float Ease(float t)
    {
        switch (mEase)
        {
            case EaseType.easeOutCubic:
                t -= 1f;
                return t * t * t + 1f;
            default:
                return t;
        }
    }

    object Value(float e)
    {
        float f = Convert.ToSingle(mFrom);
        return f + (Convert.ToSingle(mTo) - f) * e;
    }
}
