/*
 * Highlights one object in a group: the chosen one gets full alpha and every other listed object
 * half alpha.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class PersonalizedToggle : MonoBehaviour {

	public List<GameObject> toggle = new List<GameObject>();

	public void SelectThis(GameObject toggleObject)
	{
		for(int i = 0; i < toggle.Count; i++)
		{
			// An object that isn't in the list leaves every entry at half alpha.
			if(toggleObject == toggle[i])
			{
				toggle[i].GetComponent<Image>().color = new Color(255, 255, 255, 1);
			}
			else
			{
				toggle[i].GetComponent<Image>().color = new Color(255, 255, 255, 0.5f);
			}
		}
	}
}
