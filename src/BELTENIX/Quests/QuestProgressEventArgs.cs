/*
 * Pairs a quest event type with a string key, both set through the constructor.
 */
using UnityEngine;

namespace BELTENIX.Quests
{
    public class QuestProgressEventArgs
    {
        public QuestEventType QuestType;
        public string Key;

        public QuestProgressEventArgs(QuestEventType questType, string key)
        {
            QuestType = questType;
            Key = key;
        }
    }
}
