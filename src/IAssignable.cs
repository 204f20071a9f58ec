/// <summary>
/// A world item component a city villager can be assigned to (a work station or a bed).
/// </summary>
public interface IAssignable
{
    void Init(WorldItem worldItem);
    EntityManager.NPCData NPCData { get; }
    bool CanAssign { get; }
    string AssignName { get; }
    bool NeedCaring { get; }
    Caring GetCaring();
    void AssignAction();
    void Assign(EntityManager.NPCData npcData);
    void CheckWorker();
    void RemoveAssign();
}
