/*
 * Base screen whose entry and exit transitions show and hide its GameObject; subclasses may
 * override both.
 */
namespace ProjectParadise
{
    using UnityEngine;

    public class Screen : MonoBehaviour
    {
        public virtual void EntryTransition()
        {
            this.gameObject.SetActive(true);
        }

        public virtual void ExitTransition()
        {
            this.gameObject.SetActive(false);
        }
    }
}
