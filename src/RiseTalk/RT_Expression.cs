using System;
using RiseQuest;

namespace RiseTalk
{
    /// <summary>
    /// One test of a condition node. expressionType: 0 = variable, 1 = has quest, 2 = quest
    /// stage, 3 = quest objective, 4 = all objectives, 5 = has item, 6 = has technology.
    /// </summary>
    public struct RT_Expression
    {
        private static readonly string[] comparators = { "=", "!=", ">", "<", ">=", "<=" };

        public byte expressionType;
        public string varName;
        /// <summary>
        /// 0 = string, 1 = bool, 2 = int, 3 = float, 4 = event, 5 = time.
        /// </summary>
        public byte varType;
        public object varValue;
        public string comparator;
        public string auxName;

        /// <summary>
        /// The comparator as the condition operator of the same index; unknown text reads as "=".
        /// </summary>
        private Condition.OperatorType Operator
        {
            get
            {
                int i = Array.IndexOf(comparators, comparator);
                return i < 0 ? Condition.OperatorType.Equals : (Condition.OperatorType)i;
            }
        }

        private bool Compare<T>(T a, T b) where T : IComparable<T>
        {
            int c = a.CompareTo(b);
            switch (Operator)
            {
                case Condition.OperatorType.Equals:
                default:
                    return c == 0;
                case Condition.OperatorType.NotEquals:
                    return c != 0;
                case Condition.OperatorType.GreaterThan:
                    return c > 0;
                case Condition.OperatorType.LessThan:
                    return c < 0;
                case Condition.OperatorType.GreaterOrEqual:
                    return c >= 0;
                case Condition.OperatorType.LessOrEqual:
                    return c <= 0;
            }
        }

        /// <summary>
        /// Applies "=" or "!=" to a test that is true or false.
        /// </summary>
        private bool Is(bool value)
        {
            return Operator == Condition.OperatorType.NotEquals ? !value : value;
        }

        public bool Evaluate(RT_Dialogue dialogue)
        {
            switch (expressionType)
            {
                case 0:
                    switch (varType)
                    {
                        case 0:
                            return Is(dialogue.GetString(varName) == (string)varValue);
                        case 1:
                            return Is(dialogue.GetBool(varName) == (bool)varValue);
                        case 2:
                            return Compare(dialogue.GetInt(varName), (int)varValue);
                        case 3:
                            return Compare(dialogue.GetFloat(varName), (float)varValue);
                        case 5:
                            // A time variable holds no value here: "=" means its time has come,
                            // as the Time condition. An unset time never comes.
                            return Is(TimeManager.Instance.CurrentTime >= dialogue.GetTime(varName));
                    }
                    // Event variables hold nothing to compare.
                    return false;
                case 1:
                    return Is(GameManager.Instance.player.HasQuest(varName));
                case 2:
                    return Is(GameManager.Instance.player.GetQuestStage(varName) == auxName);
                case 3:
                    QuestStatus quest = GameManager.Instance.player.GetQuest(varName);
                    bool completed = quest != null && quest.objectives.TryGetValue(auxName, out ObjectiveStatus objective) && objective.completed;
                    return Is(completed);
                case 4:
                    quest = GameManager.Instance.player.GetQuest(varName);
                    // A quest the player lacks fails both "=" and "!=", as the condition does.
                    if (quest == null)
                        return false;
                    return Is(quest.IsAllOjectivesCompleted());
                case 5:
                    return MenuManager.Instance.inventory.HasItem(varName, (int)varValue, Operator);
                case 6:
                    Technology technology = TechnologyDatabase.Instance.Get(varName);
                    if (technology == null)
                        return false;
                    return Is(GameManager.Instance.player.HasTechnology(technology));
            }
            return false;
        }
    }
}
