/*
 * Clears the event system's selected UI object every frame. Input fields keep their focus unless
 * the main menu's current menu has just changed, in which case the selection is cleared
 * everywhere.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using TMPro;

public class RemoveSelected : MonoBehaviour
{
    Menu lastMenu;
    void Update()
    {
        if (MainMenuManager.Instance)
        {
            RemoveUISelection(MainMenuManager.Instance.CurrentMenu != lastMenu);
            lastMenu = MainMenuManager.Instance.CurrentMenu;
        }

    }
    public void RemoveUISelection(bool fromInputsToo)
    {
        if (!fromInputsToo && IsInputFieldSelected())
            return;

        EventSystem.current.SetSelectedGameObject(null);
    }
    /// <summary>
    /// Counts both the legacy InputField and TextMeshPro's TMP_InputField as text inputs.
    /// </summary>
    public bool IsInputFieldSelected()
    {
        if (EventSystem.current.currentSelectedGameObject == null)
            return false;

        if (EventSystem.current.currentSelectedGameObject.GetComponent<InputField>() != null)
            return true;

        if (EventSystem.current.currentSelectedGameObject.GetComponent<TMP_InputField>() != null)
            return true;

        return false;
    }
}
