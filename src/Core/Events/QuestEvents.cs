/*
 * A static event raised on request; nothing happens when it has no subscribers.
 */
using System;

namespace Core.Events
{
    public static class QuestEvents
    {
        public static event Action QuestSystemActivated;
        public static void SendQuestSystemActivatedEvent()
        {
            if (QuestSystemActivated != null)
                QuestSystemActivated();
        }
    }
}
