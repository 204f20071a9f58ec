/*
 * Each time the camera finishes rendering, mainTexture is blitted through the lit material if
 * lighting is on for the active scene (a region with calculateLighting set, or the map editor with
 * its manager's flag set); otherwise it goes through the unlit material.
 */
using UnityEngine;

public class CamRender : MonoBehaviour
{
	public RenderTexture mainTexture;
	public Material lightMat;
	public Material noLightMat;
	public bool calculateLighting = true;
	private void Awake()
	{
		lightMat.mainTexture = lightMat.mainTexture;
		noLightMat.mainTexture = noLightMat.mainTexture;
	}

	private void OnPostRender()
	{
		if ((SceneDefinitions.Instance.scene == SceneDefinitions.Scene.Region && calculateLighting) || (SceneDefinitions.Instance.scene == SceneDefinitions.Scene.MapEditor && MapEditor.MapEditorManager.Instance.calculateLighting))
		{
			Graphics.Blit(mainTexture, lightMat);
		}
		else
		{
			Graphics.Blit(mainTexture, noLightMat);
		}
	}
}
