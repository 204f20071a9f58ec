/*
 * Binds a slider to the exposed AudioMixer parameter named by mixerGroup and keeps the value in
 * PlayerPrefs under that same key. Start applies the saved value (0 if none), reads it back into
 * the slider and registers for default resets with the main-menu or in-game menu manager.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class AudioSlider : MonoBehaviour, IDefaultValue
{
    public AudioMixer audioMixer;
    public Slider slider;
    public string mixerGroup;

    void Start()
    {
        audioMixer.SetFloat(mixerGroup, PlayerPrefs.GetFloat(mixerGroup, 0f));
        float val;
        // GetFloat returns false when the parameter is not exposed on the mixer, and then the
        // slider keeps its own value.
        if (audioMixer.GetFloat(mixerGroup, out val))
        {
            slider.value = val;
        }

        if (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Menu)
        {
            MainMenuManager.Instance.RegisterDefault(this);
        }
        else
        {
            MenuManager.Instance.RegisterDefault(this);
        }
    }

    public void ChangeValue()
    {
        audioMixer.SetFloat(mixerGroup, slider.value);
        PlayerPrefs.SetFloat(mixerGroup, slider.value);
    }

    /// <summary>
    /// Restores 0 in the mixer, in storage and on the slider together.
    /// </summary>
    public void SetDefault()
    {
        audioMixer.SetFloat(mixerGroup, 0f);
        PlayerPrefs.SetFloat(mixerGroup, 0f);
        slider.value = 0f;
    }
}
