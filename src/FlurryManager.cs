using UnityEngine;

/// <summary>
/// Persists across scene loads so the analytics session outlives the first scene.
/// </summary>
public class FlurryManager : MonoBehaviour {

	private const string FLURRY_API_KEY_ANDROID 		= "YOUR_FLURRY_API_KEY_ANDROID";
	private const string FLURRY_API_KEY_IOS 		= "YOUR_FLURRY_API_KEY_IOS";


	// Use this for initialization
	void Start () {
		DontDestroyOnLoad (gameObject);
		// The Android key is used on every platform.
		Prime31.FlurryAnalytics.startSession(FLURRY_API_KEY_ANDROID, true);
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
