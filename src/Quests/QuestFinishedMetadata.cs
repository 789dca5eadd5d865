namespace Core.Managers
{
    /// <summary>
    /// Sent with the "QuestComplete" trigger: the quest that finished.
    /// </summary>
    public class QuestFinishedMetadata
    {
        private string m_questId;

        public QuestFinishedMetadata(string questId)
        {
            m_questId = questId;
        }

        public string QuestId
        {
            get { return m_questId; }
        }
    }
}
