/*
 * Only stores an inspector-set list of tab objects and defines no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class MainMenuTabControl : MonoBehaviour
{
	[SerializeField]
	private List<GameObject> tabs = new List<GameObject> ();
}
