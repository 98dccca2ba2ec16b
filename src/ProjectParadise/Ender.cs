/*
 * A plain holder for one ender's text, resource text, id, integer value and active flag. Each is a
 * get/set property over a private field, and there is no other logic.
 */
using UnityEngine;

namespace ProjectParadise {
	public class Ender : MonoBehaviour {
		
		private string _enderText;
		private string _resourceText;
		private string _id;
		private int _valueEnder;
		private bool _enderActive;
		
		public string EnderText{
			set{ _enderText = value; }
			get{ return _enderText; }
		}
		public string ResourceText{
			set{ _resourceText = value; }
			get{ return _resourceText; }
		}
		public string Id{
			set{ _id = value; }
			get{ return _id; }
		}
		
		public int ValueEnder{
			set{ _valueEnder = value; }
			get{ return _valueEnder; }
		}
		public bool EnderActive{
			set{ _enderActive = value; }
			get{ return _enderActive; }
		}
	}
}
