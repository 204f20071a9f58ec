/*
 * Shows a form for naming a new city, and also its nation when the player has none yet. The game
 * state is Menu while the form is open and goes back to Playing when it closes. Open must run
 * before CreateCity, because CreateCity writes through the city flag that Open stores. CreateCity
 * checks the name lengths, then checks that the names are not taken, then labels the flag's city.
 * It registers the city with the managers, creates or joins the nation, notifies the flag,
 * refreshes the chunk city overlay and closes the form.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CreateCityWindow : Window
{
    public TMP_InputField cityNameInput;
    public TMP_InputField nationNameInput;
    /// <summary>
    /// Set by Open and dereferenced by CreateCity, so CreateCity has nothing to write to until Open
    /// has been called.
    /// </summary>
    private CityFlag cityFlag;

    protected override void Start()
    {
        base.Start();
    }

    public void Open(CityFlag cityFlag)
    {
        this.cityFlag = cityFlag;
        cityNameInput.text = "";

        // The interactable state set here is the flag CreateCity reads later: an editable field
        // means a new nation is founded, a locked field means the city joins the player's existing
        // nation.
        if (string.IsNullOrEmpty(GameManager.Instance.player.nationName))
        {
            nationNameInput.text = "";
            nationNameInput.interactable = true;
        }
        else
        {
            nationNameInput.text = GameManager.Instance.player.nationName;
            nationNameInput.interactable = false;
        }

        GameManager.Instance.State = GameState.Menu;
        // The Tab handler runs for as long as the window is open; Close ends it through
        // StopAllCoroutines.
        StartCoroutine(TabCoroutine());
        base.Open();
    }

    public override void Close()
    {
        GameManager.Instance.State = GameState.Playing;
        StopAllCoroutines();
        base.Close();
    }

    /// <summary>
    /// Runs once per frame until stopped. Tab moves focus to the Selectable found by
    /// FindSelectableOnDown, and Shift+Tab uses FindSelectableOnUp. If there is no neighbour, focus
    /// falls back to the first entry of Selectable.allSelectables. Nothing happens unless the
    /// currently selected object carries a Selectable.
    /// </summary>
    private IEnumerator TabCoroutine()
    {
        EventSystem system = EventSystem.current;
        while (true)
        {
            if (Input.GetKeyDown(KeyCode.Tab))
            {
                if (system.currentSelectedGameObject != null && system.currentSelectedGameObject.GetComponent<Selectable>() != null)
                {
                    Selectable next;
                    if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                        next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnUp();
                    else
                        next = system.currentSelectedGameObject.GetComponent<Selectable>().FindSelectableOnDown();

                    if (next != null)
                    {
                        // A legacy InputField target receives a synthetic pointer click before it
                        // is selected.
                        InputField inputfield = next.GetComponent<InputField>();
                        if (inputfield != null)
                        {
                            inputfield.OnPointerClick(new PointerEventData(system));
                        }
                        system.SetSelectedGameObject(next.gameObject);
                    }
                    else
                    {
                        next = Selectable.allSelectables[0];
                        system.SetSelectedGameObject(next.gameObject);
                    }
                }
            }
            yield return null;
        }
    }

    public void CreateCity()
    {
        // Both names need at least three characters; for example "Ab" is rejected. The nation is
        // checked first, so only one message appears per attempt.
        if (nationNameInput.text.Length < 3)
        {
            MessageManager.Instance.AddLangMessage("Invalid Nation");
            return;
        }

        if (cityNameInput.text.Length < 3)
        {
            MessageManager.Instance.AddLangMessage("Invalid City");
            return;
        }

        // Every rejection below returns before anything is written, so a refused attempt leaves
        // the city, the managers and the player unchanged.
        Nation nation;

        // Se pode editar o nome de Nação, é prq está criando uma Nação
        if (nationNameInput.interactable)
        {
            // Checa se já Existe
            foreach (var n in NationManager.Instance.nations)
            {
                // The duplicate check runs only when a new nation is being founded. It uses exact,
                // case-sensitive string equality, so "Rome" and "rome" count as different names.
                if (n.nationName == nationNameInput.text)
                {
                    // Exist Nation
                    MessageManager.Instance.AddLangMessage("Exist Nation");
                    return;
                }
            }
        }

        // Checa se já Existe
        foreach (var n in CityManager.Instance.Cities)
        {
            // City names must be unique across every registered city, using the same
            // case-sensitive comparison as the nation check.
            if (n.cityName == cityNameInput.text)
            {
                // Exist City
                MessageManager.Instance.AddLangMessage("Exist City");
                return;
            }
        }

        // Coloca o nome na cidade
        cityFlag.City.cityName = cityNameInput.text;

        // Se o nome está liberado, ta criando nova Nação
        if (nationNameInput.interactable)
        {
            // After this branch the player's nationName is set, so the next Open locks the nation
            // field and this path is not taken again.
            nation = new Nation();
            nation.nationName = nationNameInput.text;
            cityFlag.City.nationName = nation.nationName;
            NationManager.Instance.AddNation(nation);

            // O jogador fica da nação
            GameManager.Instance.player.nationName = nation.nationName;
        }
        else
        {
            // Está pertencendo a uma Nação existente
            nation = NationManager.Instance.GetNation(GameManager.Instance.player.nationName);
            // The existing nation is looked up by the player's stored nation name.
            cityFlag.City.nationName = nation.nationName;
        }

        // The city is fully labelled with its name, nation and region before it is handed to
        // CityManager and added to the nation. The flag is notified only after both of those
        // steps.
        cityFlag.City.regionName = Region.Instance.regionName;

        // Add a Cidade ao Manager
        CityManager.Instance.AddCity(cityFlag.City);

        // Adiciona a cidade a Nação
        nation.AddCity(cityFlag.City.cityName);

        // Registra que a cidade foi criada
        cityFlag.CityCreated();

        // Atualiza os chunks para atualizar o overlay global de Cidades
        Region.Instance.UpdateChunkCity();

        // Mensagem de cidade fundada
        MessageManager.Instance.AddCityFoundedMessage(cityFlag.City.cityName);

        // Fecha
        Close();
    }
}
