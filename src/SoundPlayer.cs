/*
 * Plays a clip at most once per ReloadTime seconds. IsReload stays false during each cooldown, and
 * calls made in that time are dropped rather than queued.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class SoundPlayer : MonoBehaviour
{
	public bool IsReload = true;
	public AudioSource AudioSource;
	public float ReloadTime;

	public void Play(AudioClip audioClip)
	{
		if (!IsReload)
		{
			return;
		}

		StartCoroutine(PlayWithReload());
		
		IEnumerator PlayWithReload()
		{
			IsReload = false;

			AudioSource.PlayOneShot(audioClip);
			yield return new WaitForSeconds(ReloadTime);
			
			IsReload = true;
			yield return null;
		}
	}
}
