/*
 * Drives the region loading screen. It picks the region generator whose name matches the saved
 * region choice, instantiates it with a link back to this manager and the save name, and shows its
 * loading image and default biome. If no generator matches, it returns to the world map.
 * GoToRegionScene fades out and opens the region scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RegionGeneratorManager : MonoBehaviour {
	public TextMeshProUGUI message;
	public ProgressBar progressBar;
	public ScreenFade screenFade;

	public Image regionImage;

	public Background background;
	public LightTransitions lightTransitions;

	public RegionGenerator[] regions;

	void Awake() {
		// The background is initialised here so it is ready when Start sets the biome.
		background.Init();
		Instance = this;
	}

	IEnumerator Start() {
		screenFade.gameObject.SetActive(true);
		screenFade.FadeOut();

		string saveName = PlayerPrefs.GetString("saveName");
		string regionName = PlayerPrefs.GetString("region");

		bool regionValidated = false;

		for (int i = 0; i < regions.Length; i++) {
			if (regions[i].regionName == regionName) {
				regionValidated = true;

				RegionGenerator regionGenerator = Instantiate(regions[i]);
				regionGenerator.manager = this;
				regionGenerator.saveName = saveName;
				regionImage.sprite = regionGenerator.loadingImage;

				background.InstantSetBiome(regionGenerator.biomeDefault);
				break;
			}
		}

		// The half-second wait gives the fade time to run before the scene changes.
		if (!regionValidated) {
			screenFade.FadeIn();
			yield return new WaitForSeconds(0.5f);
			UnityEngine.SceneManagement.SceneManager.LoadScene("WorldMap");
		}
	}

	public static RegionGeneratorManager Instance {
		get;
		private set;
	}

	public void GoToRegionScene() {
		StartCoroutine(LoadScene());
	}

	IEnumerator LoadScene() {
		screenFade.FadeIn();

		yield return new WaitForSeconds(0.5f);

		UnityEngine.SceneManagement.SceneManager.LoadScene("Region");
	}
}
