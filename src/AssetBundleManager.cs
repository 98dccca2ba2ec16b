/*
 * Collects, once at start, the Image component of every active GameObject found in the scene into
 * the public allImages list; the per-frame update does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class AssetBundleManager : MonoBehaviour {

    private GameObject[] allGameObjects;
    public List<Image> allImages;

	// Use this for initialization
	void Start () {
        allGameObjects = (GameObject[])FindObjectsOfType(typeof(GameObject));
        for (int i = 0; i < allGameObjects.Length; i++) {
            GameObject go = allGameObjects[i];
            if (go != null) {
                if (go.GetComponent<Image>()) {
                    allImages.Add(go.GetComponent<Image>());
                }
            }
        }
	}
	
	// Update is called once per frame
	void Update () {
	}
}
