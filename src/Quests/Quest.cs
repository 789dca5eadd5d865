using Core.Managers;

namespace Quests
{
    /// <summary>
    /// A quest waits until its trigger arrives (for the trigger "QuestComplete", only the one
    /// naming the quest it follows), is then active until its objective event arrives, and is
    /// then complete.
    /// </summary>
    public class Quest
    {
        private string m_id;
        private string m_trigger;
        private string m_objective;
        private string m_afterQuestId;
        private bool m_active = false;
        private bool m_complete = false;

        /// <summary>
        /// afterQuestId: with the trigger "QuestComplete", the quest whose completion starts this one.
        /// </summary>
        public Quest(string id, string trigger, string objective, string afterQuestId = null)
        {
            m_id = id;
            m_trigger = trigger;
            m_objective = objective;
            m_afterQuestId = afterQuestId;
        }

        public string Id
        {
            get { return m_id; }
        }

        public bool IsActive
        {
            get { return m_active; }
        }

        public bool IsComplete
        {
            get { return m_complete; }
        }

        public bool CheckTriggers(string trigger, object metadata)
        {
            if (m_active || m_complete || trigger != m_trigger)
            {
                return false;
            }
            if (m_afterQuestId != null)
            {
                QuestFinishedMetadata finished = metadata as QuestFinishedMetadata;
                return finished != null && finished.QuestId == m_afterQuestId;
            }
            return true;
        }

        public bool CheckEvent(string evt, object metadata)
        {
            return m_active && !m_complete && evt == m_objective;
        }

        public void Start()
        {
            m_active = true;
        }

        public void Complete()
        {
            m_active = false;
            m_complete = true;
        }

        public void Reset()
        {
            m_active = false;
            m_complete = false;
        }
    }
}
