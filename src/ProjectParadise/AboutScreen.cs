/*
 * Screen for about information that lets other code show or hide its top object by switching that
 * object active or inactive.
 */
using UnityEngine;

namespace ProjectParadise
{    
    ///<summary>
	///======================================================= 
	///		Screen where is show about informations          
	///======================================================= 
	///</summary>
    public class AboutScreen : Screen
    {
        [SerializeField]
        private GameObject credits;
        [SerializeField]
        private GameObject top;

        public AboutScreen()
        {
        }

        private void Start()
        {
        }

        /// <summary>
        /// Turns the serialized top object on; it must be assigned in the inspector.
        /// </summary>
        public void ShowTop()
        {            
            top.SetActive(true);
        }

        /// <summary>
        /// Turns off the same object that ShowTop turns on.
        /// </summary>
        public void HideTop()
        {            
            top.SetActive(false);
        }
    }
}
