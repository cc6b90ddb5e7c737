/*
 * Shows a looping loading indicator made of five bars. All bars are hidden, then one more appears
 * every waitTime seconds until all five show, and the cycle repeats while the object is enabled.
 */
using UnityEngine;
using System.Collections;

public class Loading : MonoBehaviour {
	public GameObject bar1;
	public GameObject bar2;
	public GameObject bar3;
	public GameObject bar4;
	public GameObject bar5;

	private float waitTime = 0.25f;

	// Use this for initialization
	public void OnEnable () {
		// Started by name so that OnDisable can stop it with StopCoroutine("animateLoading"),
		// which only stops coroutines started by name.
		StartCoroutine("animateLoading");
	}
	
	IEnumerator animateLoading(){
		while(true){
			NGUITools.SetActive(bar1, false);
			NGUITools.SetActive(bar2, false);
			NGUITools.SetActive(bar3, false);
			NGUITools.SetActive(bar4, false);
			NGUITools.SetActive(bar5, false);

			yield return new WaitForSeconds(waitTime);

			NGUITools.SetActive(bar1, true);

			yield return new WaitForSeconds(waitTime);

			NGUITools.SetActive(bar2, true);

			yield return new WaitForSeconds(waitTime);

			NGUITools.SetActive(bar3, true);

			yield return new WaitForSeconds(waitTime);

			NGUITools.SetActive(bar4, true);

			yield return new WaitForSeconds(waitTime);

			NGUITools.SetActive(bar5, true);

			yield return new WaitForSeconds(waitTime);
		}
	}

	public void OnDisable () {
		StopCoroutine("animateLoading");
		NGUITools.SetActive(bar1, false);
		NGUITools.SetActive(bar2, false);
		NGUITools.SetActive(bar3, false);
		NGUITools.SetActive(bar4, false);
		NGUITools.SetActive(bar5, false);
	}
}
