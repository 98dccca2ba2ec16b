/*
 * One row listing a business, its entrepreneur and a sprite; SetUpRow writes the labels and image,
 * and the getters read the labels back as shown.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise {
    public class RowTerritoryBusiness : MonoBehaviour {
        [SerializeField]
        private Text _businessName;
        [SerializeField]
        private Text _entrepreneurName;
        [SerializeField]
        private Image _cellSmile;


        public string BusinessName {
            get {
                return _businessName.text;
            }
        }

        public string EntrepreneurName {
            get {
                return _entrepreneurName.text;
            }
        }

        public void SetUpRow(string businessName, string entrepreneurName, Sprite sprite) {
            _businessName.text = businessName;
            _entrepreneurName.text = entrepreneurName;

            _cellSmile.sprite = sprite;
        }
    }
}
