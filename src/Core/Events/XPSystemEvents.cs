/*
 * Static XP events. Each Send method raises its event only when it has subscribers, passing any
 * int or bool through unchanged. Handlers run synchronously on the caller.
 */
using System;

namespace Core.Events
{
    public static class XPSystemEvents
    {
        public static event Action<int> XPUpdated;
        public static void SendXPUpdatedEvent(int xp)
        {
            if (XPUpdated != null)
                XPUpdated(xp);
        }

        public static event Action LevelUp;
        public static void SendLevelUpEvent()
        {
            if (LevelUp != null)
                LevelUp();
        }

        public static event Action<bool> DoubleXPLevelUp;
        public static void SendDoubleXPLevelUpEvent(bool levelUp)
        {
            if (DoubleXPLevelUp != null)
                DoubleXPLevelUp(levelUp);
        }
    }
}
