/// <summary>
/// When the Screenshot input is pressed, makes sure a screenshots folder exists beside the data
/// folder and captures a PNG named with the current time. The confirmation message is shown on the
/// next LateUpdate through the showMessage flag.
/// </summary>
public class SaveScreen : UnityEngine.MonoBehaviour {
    private bool showMessage;

    private void LateUpdate() {
        if (showMessage) {
            MessageManager.Instance.AddLangMessage("Screenshot Taken");
            showMessage = false;
        }

        if (cInput.GetKeyDown("Screenshot")) {
            if (!System.IO.Directory.Exists(UnityEngine.Application.dataPath + "/../screenshots")) {
                System.IO.Directory.CreateDirectory(UnityEngine.Application.dataPath + "/../screenshots");
            }

            // Names have one-second resolution, so two captures within the same second get the
            // same file name.
            UnityEngine.ScreenCapture.CaptureScreenshot(string.Format("../screenshots/screen_{0}.png", System.DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss")));

            showMessage = true;
        }
    }
}
