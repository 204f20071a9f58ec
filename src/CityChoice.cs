/*
 * One city entry in a selection list. SetCity fills in the name and the "population / max" text
 * and enables the button only while room remains. Select passes the city back to the owning
 * SelectCity; for example, a city at 10 / 10 has no room and its button is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CityChoice : MonoBehaviour
{
    public TextMeshProUGUI cityName;
    public TextMeshProUGUI population;

    public Button button;

    public Animator anim;

    City city;

    SelectCity selectCity;

    public City City
    {
        get
        {
            return city;
        }
    }

    public void SetCity(City city, SelectCity selectCity)
    {
        this.city = city;
        this.selectCity = selectCity;
        cityName.text = city.cityName;
        population.text = city.Population + " / " + city.MaxPopulation;
        // Interactable only if at least one place is free; 9 / 10 leaves 1 and enables the button.
        button.interactable = city.MaxPopulation - city.Population > 0;
    }

    public void Select()
    {
        selectCity.OnSelectCity(city);
    }
}
