/*
 * Tracks quests in three lists (waiting, active, completed) behind a lazily created shared
 * instance. Trigger events move matching waiting quests to active, and objective events move
 * matching active quests to completed. Each completion sends a "QuestComplete" trigger carrying
 * the quest id, so one finished quest can start others in the same call. Until Initialize runs,
 * incoming events are held as bare strings instead of being dispatched. The class also offers name
 * lookups, indexed access, resets, force-completion and a string-driven integer comparison.
 */
using Core.Events;
using Core.Managers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

// This class is an Event – Controller. It intercepts global events and routes them to Quests
namespace Quests
{
    public class QuestSystem
    {
        /// <summary>
        /// Stays false until Activate; while false, both Send methods only record the event name.
        /// </summary>
        bool m_activated = false;
        /// <summary>
        /// Waiting quests, not yet started; the trigger path and the name-based start calls only
        /// look here.
        /// </summary>
        List<Quest> m_queuedQuests = new List<Quest>();
        List<Quest> m_activeQuests = new List<Quest>();
        List<Quest> m_completedQuests = new List<Quest>();
        /// <summary>
        /// Objective events received before activation, replayed in order by Activate; only the
        /// name is kept, so replays carry null metadata.
        /// </summary>
        List<string> m_queuedEvents = new List<string>();
        List<string> m_queuedTriggers = new List<string>();

        public string[] m_debugFilterQuest = new string[0];

        static QuestSystem s_instance = null;
        public static QuestSystem Instance
        {
            get
            {
                // Created on first access; every caller then shares the same lists.
                if (s_instance == null)
                {
                    s_instance = new QuestSystem();
                }
                return s_instance;
            }
        }

        public bool Active
        {
            get { return m_activated; }
        }

        public void Initialize()
        {
            Activate();
        }

        void Activate()
        {
            // Must be set before the replay loop, otherwise SendQuestObjectiveEvent would append
            // each replayed event back onto m_queuedEvents while it is being read.
            m_activated = true;

            for (int i = 0; i < m_queuedTriggers.Count; ++i)
            {
                SendQuestTriggerEvent(m_queuedTriggers[i]);
            }
            m_queuedTriggers.Clear();

            for (int i = 0; i < m_queuedEvents.Count; ++i)
            {
                SendQuestObjectiveEvent(m_queuedEvents[i]);
            }
            m_queuedEvents.Clear();

            Core.Events.QuestEvents.SendQuestSystemActivatedEvent();
        }

        /// <summary>
        /// Only empties the three quest lists; held events, held triggers and the activated flag
        /// are left as they are.
        /// </summary>
        public void Clear()
        {
            m_activeQuests.Clear();
            m_completedQuests.Clear();
            m_queuedQuests.Clear();
        }

        public void SendQuestTriggerEvent(string questTrigger, object metadata = null)
        {
            if (m_activated)
            {
                // Runs backwards because StartQuest removes the quest at index i, and entries
                // below i keep their positions.
                for (int i = m_queuedQuests.Count - 1; i >= 0; --i)
                {
                    Quest quest = m_queuedQuests[i];

                    bool startsQuest = quest.CheckTriggers(questTrigger, metadata);
                    if (startsQuest)
                    {
                        StartQuest(quest);
                    }
                }
            }
            else
            {
                m_queuedTriggers.Add(questTrigger);
            }
        }

        public void SendQuestObjectiveEvent(string questEvent, object metadata = null)
        {
            if (m_activated)
            {
                // Runs backwards because CompleteQuest removes the quest at index i. Quests
                // started by the chained trigger are appended past i, so they are not checked
                // against this event. Example: active [A, B] and B completes; C is started, giving
                // [A, C], and only A is checked next.
                for (int i = m_activeQuests.Count - 1; i >= 0; --i)
                {
                    Quest quest = m_activeQuests[i];

                    bool completesQuest = quest.CheckEvent(questEvent, metadata);
                    if (completesQuest)
                    {
                        CompleteQuest(quest);
                    }
                }
            }
            else
            {
                m_queuedEvents.Add(questEvent);
            }
        }

        //Event-Controller API
        public Quest StartRandomQuest()
        {
            if (m_queuedQuests.Count > 0)
            {
                // The integer upper bound is exclusive, so with 3 waiting quests the index is 0, 1
                // or 2; an empty list returns null instead.
                int questIdx = UnityEngine.Random.Range(0, m_queuedQuests.Count);

                Quest randomQuest = m_queuedQuests[questIdx];
                StartQuest(randomQuest);
                return randomQuest;
            }
            return null;
        }

        public Quest StartQuest(string questName)
        {
            // Only waiting quests are found, so an active or completed name returns null and
            // nothing changes.
            Quest quest = SearchWaitingQuestByName(questName);
            if (quest != null)
            {
                StartQuest(quest);
            }

            return quest;
        }

        public void ResetQuest(Quest quest)
        {
            // The Contains checks make a repeat call harmless: the quest ends up in the waiting
            // list exactly once.
            quest.Reset();

            if (m_activeQuests.Contains(quest))
            {
                m_activeQuests.Remove(quest);
            }
            if (m_completedQuests.Contains(quest))
            {
                m_completedQuests.Remove(quest);
            }
            if (!m_queuedQuests.Contains(quest))
            {
                m_queuedQuests.Add(quest);
            }
        }

        public void AddQuest(Quest quest)
        {
            // Placed by its own state, checking completion first, so a quest reporting both flags
            // counts as completed; duplicates are not checked.
            if (quest.IsComplete)
            {
                m_completedQuests.Add(quest);
            }
            else if (quest.IsActive)
            {
                m_activeQuests.Add(quest);
            }
            else
            {
                m_queuedQuests.Add(quest);
            }
        }

        //Act as controller

        void StartQuest(Quest quest)
        {
            quest.Start();

            m_activeQuests.Add(quest);
            m_queuedQuests.Remove(quest);
        }

        void CompleteQuest(Quest quest)
        {
            quest.Complete();

            m_activeQuests.Remove(quest);
            m_completedQuests.Add(quest);

            // Sends the chained trigger that lets waiting quests start when this quest finishes.
            SendQuestTriggerEvent("QuestComplete", new QuestFinishedMetadata(quest.Id));
        }

        public void ForceCompleteQuests(List<string> questNames)
        {
            for (int i = 0; i < questNames.Count; ++i)
            {
                string questName = questNames[i];

                // Looks up only waiting quests; unknown names and quests already complete are
                // skipped. No "QuestComplete" trigger is sent, so no chained quests start.
                Quest quest = SearchWaitingQuestByName(questName);

                if (quest != null && quest.IsComplete == false)
                {
                    quest.Complete();

                    m_queuedQuests.Remove(quest);
                    m_completedQuests.Add(quest);
                }
            }
        }

        public int GetActiveQuestCount()
        {
            return m_activeQuests.Count;
        }

        public int GetCompletedQuestCount()
        {
            return m_completedQuests.Count;
        }

        public Quest GetActiveQuest(int index)
        {
            // The list indexer throws for an index outside 0 to GetActiveQuestCount() minus 1.
            return m_activeQuests[index];
        }

        public Quest GetCompletedQuest(int index)
        {
            return m_completedQuests[index];
        }

        public bool IsQuestActive(string questName)
        {
            Quest quest = SearchActiveQuestByName(questName);
            // Requires both membership in the active list and the quest's own active flag.
            return quest != null && quest.IsActive;
        }

        public bool IsQuestCompleted(string questName)
        {
            Quest quest = SearchCompletedQuestByName(questName);
            return quest != null && quest.IsComplete;
        }

        public Quest SearchWaitingQuestByName(string questName)
        {
            for (int i = 0; i < m_queuedQuests.Count; ++i)
            {
                Quest quest = m_queuedQuests[i];
                // String == compares ordinally and is case-sensitive; the first match in list
                // order wins.
                if (quest.Id == questName)
                {
                    return quest;
                }
            }
            return null;
        }

        public Quest SearchActiveQuestByName(string questName)
        {
            for (int i = 0; i < m_activeQuests.Count; ++i)
            {
                Quest quest = m_activeQuests[i];
                if (quest.Id == questName)
                {
                    return quest;
                }
            }
            return null;
        }

        public Quest SearchCompletedQuestByName(string questName)
        {
            for (int i = 0; i < m_completedQuests.Count; ++i)
            {
                Quest quest = m_completedQuests[i];
                if (quest.Id == questName)
                {
                    return quest;
                }
            }
            return null;
        }

        public void ApplyBlackList(string[] blackList)
        {
            // A null list is accepted and does nothing.
            if (blackList != null)
            {
                for (int i = 0; i < blackList.Length; ++i)
                {
                    string questName = blackList[i];
                    Quest quest = SearchWaitingQuestByName(questName);
                    if (quest != null)
                    {
                        continue;
                    }

                    quest = SearchActiveQuestByName(questName);
                    if (quest != null)
                    {
                        continue;
                    }
                }
            }
        }

        // Debugging methods

        [Conditional("CANDIDATE_DEBUG"), Conditional("NOT_SERVER_ENVIROMENT_CANDIDATE")]
        public static void QuestDebugger(string message, string questName)
        {
        }

        public static bool IntValueComparisson(int valueA, int valueB, string comparisonType)
        {
            // Any other string, including null or "!=", falls through to equality, so (3, 5, "!=")
            // returns false.
            if (comparisonType == ">=")
            {
                return valueA >= valueB;
            }
            else if (comparisonType == "<=")
            {
                return valueA <= valueB;
            }
            else if (comparisonType == ">")
            {
                return valueA > valueB;
            }
            else if (comparisonType == "<")
            {
                return valueA < valueB;
            }
            else
            {
                return valueA == valueB;
            }
        }
    }
}
