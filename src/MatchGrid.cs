/*
 * Each frame sets its RectTransform height to the start height plus multiplier for every child,
 * keeping the width.
 */
using UnityEngine;

public class MatchGrid : MonoBehaviour
{
	[SerializeField]
	float multiplier;
	float initialy;

	void Start () 
	{
		Debug.Log (transform.name);
		// Captured once, so the base never includes earlier growth.
		initialy = GetComponent<RectTransform>().sizeDelta.y;
	}
	
	// Update is called once per frame
	void Update()
	{		
		GetComponent<RectTransform>().sizeDelta = new Vector2 (GetComponent<RectTransform>().sizeDelta.x, initialy + transform.childCount * multiplier);		
	}}
