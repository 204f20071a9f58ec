/*
 * At startup loads the Menu scene when graphicsShaderLevel is at least 35, otherwise shows the
 * canvas; Quit exits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class TestShader : MonoBehaviour
{

	public Canvas canvas;

	void Start ()
	{
		if (SystemInfo.graphicsShaderLevel >= 35)
		{
			SceneManager.LoadScene("Menu");
		}
		else
		{
			canvas.enabled = true;
		}
	}

	public void Quit()
	{
		Application.Quit();
	}
}
