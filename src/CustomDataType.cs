/// <summary>
/// Save-format tag written as a ushort before each custom data record of a world item. The numbers
/// are part of the file format: never change or reuse one.
/// </summary>
public enum CustomDataType : ushort
{
    Chest = 0,
    ItemExit = 1,
    Door = 2,
    AssignSpot = 3,
    Cooker = 4,
    Dryer = 5,
    Heater = 6,
    CityFlag = 7
}
