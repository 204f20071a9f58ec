/*
 * Character creation screen with a male and a female SpineCharacter, of which only the one
 * matching GenderSelect's current gender is shown. Each Next/Previous button and each Selected
 * property is routed by CurrentGender to that same character. Choices made for one gender stay on
 * that character and are not copied across. Show and Hide play the intro or out state and keep the
 * Animator enabled only for a short time through AnimTimer.
 */
using UnityEngine;
using TMPro;
using System.Collections;
using static SpineCharacter;

public class CharCreation : MonoBehaviour
{
    public SpineCharacter maleChar;
    public SpineCharacter femaleChar;
    public GenderSelect genderSelect;
    public TMP_InputField inputName;
    public Animator anim;

    /// <summary>
    /// Pending coroutine that disables the Animator; kept so a later call can cancel it.
    /// </summary>
    IEnumerator animTimer;

    /// <summary>
    /// State names passed to Animator.Play.
    /// </summary>
    private const string l_MenuIntro = "MenuIntro";
    private const string l_MenuOut = "MenuOut";

    void Start()
    {
        // Called directly before subscribing so the visible model matches the starting gender; the
        // handler ignores its arguments.
        OnGenderChange(null, null);

        genderSelect.GenderChanged += OnGenderChange;

        // Enables the Animator only briefly at startup before turning it off again.
        AnimTimer(.01f);
    }

    public void Show()
    {
        anim.Play(l_MenuIntro);
        AnimTimer(0.3f);
    }

    public void Hide()
    {
        anim.Play(l_MenuOut);
        AnimTimer(.3f);
    }

    /// <summary>
    /// Cancels an earlier disable timer so it cannot switch the Animator off during a newer
    /// animation. For example, Hide 0.1 s after Show keeps the Animator running until 0.3 s after
    /// Hide.
    /// </summary>
    void AnimTimer(float time)
    {
        anim.enabled = true;
        if (animTimer != null)
        {
            StopCoroutine(animTimer);
        }
        animTimer = DoAnimTimer(time);
        StartCoroutine(animTimer);
    }

    IEnumerator DoAnimTimer(float time)
    {
        yield return new WaitForSeconds(time);
        anim.enabled = false;
    }

    /// <summary>
    /// A gender other than Male or Female leaves both models as they are.
    /// </summary>
    void OnGenderChange(object sender, System.EventArgs args)
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.gameObject.SetActive(true);
                femaleChar.gameObject.SetActive(false);
                break;
            case Gender.Female:
                maleChar.gameObject.SetActive(false);
                femaleChar.gameObject.SetActive(true);
                break;
        } 
    }

    #region Buttons

    /// <summary>
    /// Like every button below, this forwards to the visible character; nothing happens for any
    /// other gender.
    /// </summary>
    public void NextFace()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextFace();
                break;
            case Gender.Female:
                femaleChar.NextFace();
                break;
        }
    }

    public void PreviousFace()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousFace();
                break;
            case Gender.Female:
                femaleChar.PreviousFace();
                break;
        }
    }

    public void NextHair()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextHair();
                break;
            case Gender.Female:
                femaleChar.NextHair();
                break;
        }
    }

    public void PreviousHair()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousHair();
                break;
            case Gender.Female:
                femaleChar.PreviousHair();
                break;
        }
    }

    public void NextHairColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextHairColor();
                break;
            case Gender.Female:
                femaleChar.NextHairColor();
                break;
        }
    }

    public void PreviousHairColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousHairColor();
                break;
            case Gender.Female:
                femaleChar.PreviousHairColor();
                break;
        }
    }

    /// <summary>
    /// Facial-hair buttons forward for the female character as well; this class does not filter
    /// them.
    /// </summary>
    public void NextFacialHair()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextFacialHair();
                break;
            case Gender.Female:
                femaleChar.NextFacialHair();
                break;
        }
    }

    public void PreviousFacialHair()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousFacialHair();
                break;
            case Gender.Female:
                femaleChar.PreviousFacialHair();
                break;
        }
    }

    public void NextFacialHairColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextFacialHairColor();
                break;
            case Gender.Female:
                femaleChar.NextFacialHairColor();
                break;
        }
    }

    public void PreviousFacialHairColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousFacialHairColor();
                break;
            case Gender.Female:
                femaleChar.PreviousFacialHairColor();
                break;
        }
    }

    public void NextSkinColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.NextSkinColor();
                break;
            case Gender.Female:
                femaleChar.NextSkinColor();
                break;
        }
    }

    public void PreviousSkinColor()
    {
        switch (genderSelect.CurrentGender)
        {
            case Gender.Male:
                maleChar.PreviousSkinColor();
                break;
            case Gender.Female:
                femaleChar.PreviousSkinColor();
                break;
        }
    }
    #endregion

    /// <summary>
    /// Reads from the current gender's character and falls back to 0 when the gender matches
    /// neither.
    /// </summary>
    public int SelectedFace
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedFace;
                case Gender.Female:
                    return femaleChar.selectedFace;
            }

            return 0;
        }
    }

    public int SelectedHair
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedHair;
                case Gender.Female:
                    return femaleChar.selectedHair;
            }

            return 0;
        }
    }

    /// <summary>
    /// Falls back to Black when the gender matches neither case.
    /// </summary>
    public HairColor SelectedHairColor
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedHairColor;
                case Gender.Female:
                    return femaleChar.selectedHairColor;
            }

            return HairColor.Black;
        }
    }

    public int SelectedFacialHair
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedFacialHair;
                case Gender.Female:
                    return femaleChar.selectedFacialHair;
            }
            return 0;
        }
    }

    public HairColor SelectedFacialHairColor
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedFacialHairColor;
                case Gender.Female:
                    return femaleChar.selectedFacialHairColor;
            }
            return HairColor.Black;
        }
    }

    /// <summary>
    /// Falls back to White when the gender matches neither case.
    /// </summary>
    public SkinColor SelectedSkinColor
    {
        get
        {
            switch (genderSelect.CurrentGender)
            {
                case Gender.Male:
                    return maleChar.selectedSkinColor;
                case Gender.Female:
                    return femaleChar.selectedSkinColor;
            }
            return SkinColor.White;
        }
    }

    /// <summary>
    /// Returns the raw input text with no trimming or checks here, so it can be empty.
    /// </summary>
    public string CharName
    {
        get
        {
            return inputName.text;
        }
    }


}
