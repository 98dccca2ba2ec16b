/*
 * Animates resource icons flying from one point to another. Each dictionary entry spawns one icon
 * on a three-point arc, then shows a "+N" label at the end point. Callbacks passed to
 * SendSequenceResource run when ResourceDecrement has brought the count of icons in flight back to
 * zero.
 */
namespace ProjectParadise
{
	using System.Collections;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Events;
	
	using UnityEngine.UI;
		
	public class SendResourcesManager : SingletonMonoBehaviour<SendResourcesManager>
	{
		public Camera _camera;
		public Transform initialPoint;
		public Transform finalPoint;
		public GameObject _resourcePrefab;
		UnityAction[] _action;
		[SerializeField]GameObject _numberResourceQuantity;

		int _resourcesCounter = 0;
		List<Vector3> _pathList = new List<Vector3>(); 


		/// <summary>
		/// Sends a fixed sample of five resources between the inspector points, logging when done.
		/// </summary>
		public void GenerateResourcesToTest()
		{
			Dictionary<string,int> _dic = new Dictionary<string,int>();
			_dic.Add("natural",3);
			_dic.Add("technology",2);
			_dic.Add("knowledge",4);
			_dic.Add("talent",5);
			_dic.Add("people",3);
			SendSequenceResource(_dic,initialPoint.position ,finalPoint.position,Test);
		}	

		void Test(){
			Debug.Log("ACTION");
		}


		/// <summary>
		/// This overload clears the callbacks, so ResourceDecrement runs nothing when the count
		/// reaches zero.
		/// </summary>
		public void SendSequenceResource(Dictionary<string,int> resDic,Vector3 startPosition,Vector3 endPosition){
			_action = null;
			StartCoroutine(WaitToSendSequence(resDic, startPosition,endPosition));
		}
			
		public void SendSequenceResource(Dictionary<string,int> resDic,Vector3 startPosition,Vector3 endPosition,params UnityAction[] action){
			_action = action;
			StartCoroutine(WaitToSendSequence(resDic, startPosition,endPosition));
		}
			

		IEnumerator WaitToSendSequence(Dictionary<string,int> resourcesDic,Vector3 startPosition,Vector3 endPosition)
		{
			// Starting a sequence resets the shared counter and path, which belong to the most
			// recent call.
			_resourcesCounter = 0;
			_pathList.Clear();
			_pathList.Add(startPosition);
			// The middle point is halfway between start and end, lifted 1.5 units, giving the
			// icons an arc.
			Vector3 temp = (startPosition+endPosition)/2;
			temp.y += 1.5f;
			_pathList.Add(temp);  //Middle the position 
			_pathList.Add(endPosition);

			// With an empty dictionary no icon is sent, so the callbacks run at once.
			if (resourcesDic.Count == 0)
			{
				UnityAction[] actions = _action;
				for (int i = 0; i < actions.Length; i++)
				{
					actions[i].Invoke();
				}
				yield break;
			}

			foreach (var item in resourcesDic) 
			{				
				GameObject resource = (GameObject)Instantiate(_resourcePrefab);
				resource.GetComponent<ResourcesMovement>().SetCamera(_camera);
				resource.GetComponent<ResourcesMovement>().SendSequenceToPath(_pathList,item.Key);
				AudioController.Play("0038_wire_whoosh");

				_resourcesCounter++;
				// Each entry takes 0.8 + 0.7 = 1.5 seconds, so five entries reach the panel
				// refresh after 7.5 seconds.
				yield return new WaitForSeconds(0.8f);

				GameObject resourceQty = Instantiate(_numberResourceQuantity , endPosition , gameObject.transform.rotation) as GameObject;
				resourceQty.SetActive(false);
				yield return new WaitForSeconds(0.7f);
				resourceQty.SetActive(true);
				resourceQty.GetComponent<ResourceNumberQuantity>().textValue.text = "+"+item.Value;
				resourceQty.GetComponent<ResourceNumberQuantity>().SetCamera(_camera);
				resourceQty.GetComponent<ResourceNumberQuantity>().UpValueBoard(endPosition,1f);
				AudioController.Play("0019_a_time_low");
			}	
			SingletonMonoBehaviour<TerritoryPanel>.Instance.SetTerritoryPanelValues();
		}

		/// <summary>
		/// Each call lowers the in-flight count. When it hits zero and callbacks were given, all of
		/// them run in order.
		/// </summary>
		public void ResourceDecrement()
		{
			_resourcesCounter--;
			if(_resourcesCounter == 0 && _action != null)
			{
				for (int i = 0; i < _action.Length; i++) 
				{	
					_action[i].Invoke();
				}
			}
		}
	}
}
