/// <summary>
/// Node kinds with fixed values 0 to 8; None is 0.
/// </summary>
public enum NodeType
{
    None = 0,
    TextNode = 1,
    RandomNode = 2,
    ChoiceNode = 3,
    VariableNode = 4,
    ConditionNode = 5,
    QuestNode = 6,
    TechNode = 7,
    CodeNode = 8
}
