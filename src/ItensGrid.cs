/*
 * Widens this RectTransform once at start by 300 units for every started pair of children.
 */
using UnityEngine;

public class ItensGrid : MonoBehaviour {

	private const int offSet = 300;
	private const int initialSize = 635;

	private int numberOfRows;

	private void Start () {
	
		for(int i = 0; i < transform.childCount; i++)
		{
			// Rows are counted at even indices, so five children give three rows and the width
			// grows by 900.
			if(i % 2 == 0)
				numberOfRows++;
		}

        GetComponent<RectTransform>().sizeDelta = new Vector2 (GetComponent<RectTransform>().sizeDelta.x + (numberOfRows * offSet), GetComponent<RectTransform>().sizeDelta.y);
	}
}
