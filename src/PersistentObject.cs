/*
 * Keeps this object alive across scene loads once its Start has run.
 */
using UnityEngine;

public class PersistentObject : MonoBehaviour
{
    private void Start()
    {
        DontDestroyOnLoad(this);
    }
}
