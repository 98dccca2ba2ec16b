/*
 * Base ScriptableObject for cards: an Id kept in a serialized field, plus Name, Description and an
 * overridable Init that does nothing.
 */
namespace ProjectParadise
{
	using System.Xml.Serialization;
	
	using UnityEngine;

	public class BaseCard : ScriptableObject {

		[SerializeField] protected string _id;
		
		public string Id 
		{
			get{ return _id;}
			set{ _id = value;}
		}
		
		public string Name { get; set; }
		public string Description{ get; set; }  

		public virtual void Init()
		{

		}
	}
}
