/*
 * The UI cell for one ender shows its two texts and keeps an id, a value and an enabled flag. A
 * mask object is shown whenever the cell is disabled. SetEnderCell fills the labels and always
 * leaves the cell disabled, and EnableEnder and DisableEnder switch the mask and the flag together
 * so the two stay in step.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ProjectParadise{
	public class EnderCell : MonoBehaviour {
		[SerializeField]
		private Text _enderText;
		[SerializeField]
		private string _id;
		[SerializeField]
		private int _valueEnder;
		public Image IconReource;
		[SerializeField]
		private Text _resourceText;
		[SerializeField]
		private string _resourceName;
		[SerializeField]
		private GameObject _maskDisable;
		private bool _enabledEnder;
		
		/// <summary>
		/// This is set only in the inspector. EndersScreen matches it by substring to pick the icon
		/// and by exact lowercase name to add the value.
		/// </summary>
		public string ResourceName{
			get{ return _resourceName; }
		}
		public string IdEnder{
			set{ _id = value; }
			get{ return _id; }
		}
		public int ValueEnder{
			set{ _valueEnder = value; }
			get{ return _valueEnder; }
		}
		/// <summary>
		/// Reads and writes the Text component directly, so _resourceText must be assigned in the
		/// inspector.
		/// </summary>
		public string ResourceText{
			set{ _resourceText.text = value; }
			get{ return _resourceText.text; }
		}
		public bool IsEnabledEnder{
			set{ _enabledEnder = value; }
			get{ return _enabledEnder; }
		}
		
		public void SetEnderCell(string id,string enderText, string resourceText){
			
			_enderText.text = enderText;
			
			_resourceText.text = resourceText;
			
			_id = id;
			
			_maskDisable.SetActive(true);
			
			_enabledEnder = false;
		}
		
		public void EnableEnder(){
			 
			 _maskDisable.SetActive(false);
			 
			 _enabledEnder = true;
		}
		
		public void DisableEnder(){
			
			_maskDisable.SetActive(true);
			
			_enabledEnder = false;
			
		}
		
	}
}
