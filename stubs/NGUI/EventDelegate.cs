// Stand-in for NGUI's EventDelegate (NGUI is not shipped): a callback in a list that can run once
// (oneShot) or every time the list is executed.
using System.Collections.Generic;

public class EventDelegate
{
    public delegate void Callback();

    public bool oneShot;
    readonly Callback mCallback;

    public EventDelegate(Callback call)
    {
        mCallback = call;
    }

    public bool isValid
    {
        get { return mCallback != null; }
    }

    public bool Execute()
    {
        if (mCallback == null)
        {
            return false;
        }
        mCallback();
        return true;
    }

    // Adds the callback unless the same one is already in the list.
    public static EventDelegate Add(List<EventDelegate> list, Callback callback, bool oneShot = false)
    {
        foreach (EventDelegate d in list)
        {
            if (d != null && d.mCallback == callback)
            {
                return d;
            }
        }
        EventDelegate ed = new EventDelegate(callback);
        ed.oneShot = oneShot;
        list.Add(ed);
        return ed;
    }

    // Runs the entries present at the call; one-shot entries are removed before they run, and an
    // entry removed by an earlier callback is skipped.
    public static void Execute(List<EventDelegate> list)
    {
        if (list == null)
        {
            return;
        }
        foreach (EventDelegate d in list.ToArray())
        {
            int i = list.IndexOf(d);
            if (d == null || i < 0)
            {
                continue;
            }
            if (d.oneShot)
            {
                list.RemoveAt(i);
            }
            d.Execute();
        }
    }

    public static bool IsValid(List<EventDelegate> list)
    {
        return list != null && list.Exists(d => d != null && d.isValid);
    }
}
