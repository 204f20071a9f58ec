/*
 * Shows a progress fraction on a slider with a percent label, and on Finish fills the bar and
 * shows the text LanguageManager returns for finishMessage.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class ProgressBar : MonoBehaviour 
{
    public Slider           bar;
    public TextMeshProUGUI  barText;

    public string           finishMessage;

    
    public void SetProgress(float progress)
    {
        bar.value       = progress;
        // N0 rounds to a whole number, so 0.456 displays as "46 %".
        barText.text    = (progress * 100).ToString("N0") + " %";
    }


    public void Finish()
    {
        bar.value       = 1;
        barText.text    = LanguageManager.Instance.GetString(finishMessage);
    }
}
