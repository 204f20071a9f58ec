/*
 * Plays an intro: after waitToEmit seconds it starts particle emission with a stronger first
 * manipulator and turbulence, then after waitLogoFade more seconds loads sceneToLoad
 * asynchronously.
 */
using System.Collections;
using ParticlePlayground;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LogoEffect : MonoBehaviour
{
	public float waitToEmit;

	public float waitLogoFade;

	public string sceneToLoad;

	private PlaygroundParticlesC particles;

	private bool ready;

	private IEnumerator Start()
	{
		particles = GetComponent<PlaygroundParticlesC>();
		yield return new WaitForSeconds(waitToEmit);
		particles.emit = true;
		// Requires at least one manipulator on the particle system.
		particles.manipulators[0].strength = 7f;
		particles.turbulenceStrength = 30f;
		yield return new WaitForSeconds(waitLogoFade);
		yield return SceneManager.LoadSceneAsync(sceneToLoad);
	}
}
