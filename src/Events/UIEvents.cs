/*
 * Static events for the XP reward screen: opening, closing, and equipping a reward in a named
 * category. Each Send method raises its event only when a handler is subscribed.
 */
using System;

public static class UIEvents
{
    public static event Action XPRewardClosed;
    public static void SendXPRewardClosed()
    {
        if (XPRewardClosed != null)
            XPRewardClosed();
    }

    public static event Action XPRewardOpened;
    public static void SendXPRewardOpened()
    {
        if (XPRewardOpened != null)
            XPRewardOpened();
    }

    public static event Action<string> XPRewardEquip;
    public static void SendXPRewardEquip(string category)
    {
        if (XPRewardEquip != null)
            XPRewardEquip(category);
    }
}
