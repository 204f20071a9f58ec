/*
 * Drives the gender step of character creation. Selecting a gender recolors the two portraits,
 * mirrors the background, enables the beard buttons only for male, plays the matching animator
 * state and raises GenderChanged; Start sets Male without raising the event.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GenderSelect : MonoBehaviour {

    public Image background;
    public Image male;
    public Image female;
    public Button leftBeard;
    public Button rightBeard;
    public Button leftBeardColor;
    public Button rightBeardColor;
    public Button okButton;
    public Color genderUnselected = Color.white;
    public Animator charCreationAnim;

    public Gender CurrentGender
    {
        get { return currentGender; }
    }

    public event EventHandler GenderChanged;
    public void OnGenderChanged()
    {
        if (GenderChanged != null)
            GenderChanged(this, EventArgs.Empty);
    }

    private Gender currentGender;

    void Start () {
        currentGender = Gender.Male;
        male.color = Color.white;
        female.color = genderUnselected;
    }

    public void SelectMale(){
        // Clicking the current gender does nothing, so the animation and event fire only on an
        // actual change.
        if(currentGender != Gender.Male){
            currentGender = Gender.Male;
            background.transform.localScale = Vector3.one;
            male.color = Color.white;
            female.color = genderUnselected;
            leftBeard.interactable = true;
            rightBeard.interactable = true;
            leftBeardColor.interactable = true;
            rightBeardColor.interactable = true;
            charCreationAnim.Play ("Select Male");
            OnGenderChanged();
        }
    }

    public void SelectFemale(){
        if(currentGender != Gender.Female){
            currentGender = Gender.Female;
            // A negative x scale mirrors the background horizontally; SelectMale restores
            // Vector3.one.
            background.transform.localScale = new Vector3(-1, 1, 1);
            male.color = genderUnselected;
            female.color = Color.white;
            leftBeard.interactable = false;
            rightBeard.interactable = false;
            leftBeardColor.interactable = false;
            rightBeardColor.interactable = false;
            charCreationAnim.Play ("Select Female");
            OnGenderChanged();
        }
    }
}
