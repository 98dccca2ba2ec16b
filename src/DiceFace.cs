/*
 * Attaches an integer face value, defaulting to 1, to a game object.
 */
using UnityEngine;

public class DiceFace : MonoBehaviour
{
    public int numberFace = 1;

}
