/// <summary>
/// Jobs an NPC can hold in a city; saved as a byte in JobLevel.
/// </summary>
public enum Job
{
    None,
    Guard,
    Farmer,
    Blacksmith,
    Teacher,
    Researcher,
    Builder,
    Rancher,
    Banker,
    Medic,
    Lumberjack,
    Miner
}
