/*
 * Fills one row of the business-completion table and reads its values back from the labels.
 * SetUpRow keeps the percentage both as an int and as text, so callers can compare
 * PorcentageNumber without parsing; 75 is stored as 75 and shown as "75%".
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise {
    public class RowBusinessComplete : MonoBehaviour {
        [SerializeField]
        private Text _name;
        [SerializeField]
        private Text _businessName;
        [SerializeField]
        private Text _porcentage;

        /// <summary>
        /// Set only by SetUpRow; 0 until then.
        /// </summary>
        int _porcentageNumber;

        [SerializeField]
        private Text _type;


        public string Name {
            get {
                return _name.text;
            }
        }

        public string BusinessName {
            get {
                return _businessName.text;
            }
        }

        public int PorcentageNumber {
            get {
                return _porcentageNumber;
            }
        }

        public string Porcentage {
            get {
                return _porcentage.text;
            }
        }

        public string Type {
            get {
                return _type.text;
            }
        }

        public void SetUpRow(string name, string businessName, int porcentage, string type) {
            _name.text = name;
            _businessName.text = businessName;
            _porcentageNumber = porcentage;
            _porcentage.text = string.Empty + porcentage + "%";
            _type.text = type;
        }
    }
}
