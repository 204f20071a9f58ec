/*
 * Binds a placed flag item to a City. In the region scene, Start creates a city at the flag's
 * planet position when loading gave none. Interaction is offered while that city is unnamed.
 * SaveToStream writes the names, and LoadFromStream finds the city by name through CityManager.
 */
using MapEditor;
using System.IO;
using UnityEngine;

public class CityFlag : MonoBehaviour, IInteractable, ICustomData, IInspectable
{
    [Range(1, 6)]
    public byte cityLevel = 1;

    private WorldItem worldItem;

    private const string l_createCity = "ui.CreateCity";
    private const string l_city = "ui.City";
    private const string l_cityMenu = "ui.CityMenu";

    public City City { get; set; }

    // Interactor

    public CustomDataType DataType { get { return CustomDataType.CityFlag; } }

    public void Init(WorldItem worldItem)
    {
        this.worldItem = worldItem;
    }

    public bool HaveInteraction
    {
        get
        {
            // Offered only when interaction is allowed, no menu tab is open and the city is still
            // unnamed. City must already be set, since its name is read here.
            return worldItem.allowInteraction && MenuManager.Instance.CurrentTab == MenuManager.Tab.None && string.IsNullOrEmpty(City.cityName);
        }
    }

    public string InteractName
    {
        get
        {
            if (string.IsNullOrEmpty(City.cityName))
            {
                return LanguageManager.Instance.GetString(l_createCity);
            }

            return LanguageManager.Instance.GetString(l_cityMenu);
        }
    }

    public void InteractAction()
    {
        if (string.IsNullOrEmpty(City.cityName))
        {
            // For an unnamed city, opens the menu with this flag. For a named one, opens it
            // without the flag unless it is already open.
            MenuManager.Instance.createCity.Open(this);
        }
        else
        {
            if (!MenuManager.Instance.createCity.isOpen)
            {
                MenuManager.Instance.createCity.Open();
            }
        }
    }

    public void InteractAction(EntityManager.Entity entity)
    {
        InteractAction();
    }

    public void OnGeneratePickup()
    {
    }

    private void Start()
    {
        if (City == null && SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region)
        {
            City = new City();
            City.cityLevel = cityLevel;
            City.RegionPosition = Region.Instance.GetPlanetPosition(worldItem.chunk, worldItem.x, worldItem.y);
        }
    }

    public void CityCreated()
    {
        worldItem.chunk.MarkToSave();
    }

    public void SaveToStream(BinaryWriter writer)
    {
        // Writes the ushort type tag, then the city and nation names. Two empty strings stand in
        // when there is no city or it has no name.
        writer.Write((ushort)DataType);

        if (City != null && City.cityName != null)
        {
            writer.Write(City.cityName);
            writer.Write(City.nationName);
        }
        else
        {
            writer.Write("");
            writer.Write("");
        }
    }

    public void LoadFromStream(BinaryReader reader, byte version)
    {
        string cityName = reader.ReadString();
        string nationName = reader.ReadString();

        // The map editor never resolves cities here. An empty nation name leaves City unset, so in
        // the region scene Start may create a new one.
        if (SceneDefinitions.Instance.scene != SceneDefinitions.Scene.MapEditor && !string.IsNullOrEmpty(nationName))
        {
            City = CityManager.Instance.GetCity(cityName);
        }
    }

    /// IInspectable

    public string Title
    {
        get
        {
            return worldItem.misc.itemName;
        }
    }

    public void DrawInspector(Inspector inspector)
    {
        inspector.AddField(worldItem, "allowInteraction");
    }
}
