/*
 * Lets the player drag a copy of this resource icon straight up or down between its own spot and a
 * drop container, and on a successful drop tells the parent CustomOfferController to offer or ask
 * a value. OnBeginDrag records the start x, start y and target y, runs DisableDrag, and builds the
 * copy on the canvas. OnDrag keeps the copy on that vertical line, and OnEndDrag tweens it to the
 * container or back, depending on which side of the midpoint it was released. Whether the start
 * lies above or below the container decides which side of the controller is checked and which
 * controller call Dropped makes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

namespace ProjectParadise {
	public class DragOfferResource : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler {
		/// <summary>
		/// The floating copy. It is non-null from drag start until a tween callback or Close
		/// destroys it, and it also acts as the flag that a drag is in progress.
		/// </summary>
		private GameObject _dragResource;
		[SerializeField]
		private Transform _dropContainer;
		private CustomOfferController _controller;
		private WorldResource _resource;
		private Canvas _canvas;
		/// <summary>
		/// These are captured in OnBeginDrag and reused unchanged by ClampPosition, OnEndDrag and
		/// Dropped for the rest of that drag.
		/// </summary>
		private float _x;
		private float _initialY;
		private float _finalY;
		private float _midPoint;
		private Vector3 _dropPosition;
		
		private void Start() {
			_controller = Utils.FindInParents<CustomOfferController>(this.gameObject);
			_resource = _controller.resource;
			_canvas = Utils.FindInParents<Canvas>(this.gameObject);
		}
		
		/// <summary>
		/// Chooses the side by direction. When the start is above the container it checks the My
		/// values and the Other total, and otherwise it checks the mirrored pair. For example, if
		/// the side is not a percentage value with MyMaxValue 5, MyValue -4 and FillAmount 2, then
		/// 5 + (-4) = 1 &lt; 2, so the drag is blocked. It is also blocked when the side is already
		/// at its negative maximum, in the tutorial once |value| reaches the maximum, or when the
		/// opposite total reaches TerritoryResource.MAX_VALUE and the controller is not Limitless.
		/// </summary>
		private bool DisableDrag(){
			if (_initialY > _finalY){
				if (!_controller.IsPercentageValue) {
					if (_controller.MyMaxValue + _controller.MyValue < _controller.FillAmount) {
						return true;
					}
				}
				if (Mathf.Abs(_controller.MyValue) >= _controller.MyMaxValue && PersistentData.Instance.IsTutorial){
					return true;
				}
				if (_controller.MyValue == -_controller.MyMaxValue) {
					return true;
				}
				if (_controller.OtherValue + _controller.OtherMaxValue >= TerritoryResource.MAX_VALUE && !_controller.Limitless) {
					return true;
				}
			}
			else {
				if (!_controller.IsPercentageValue) {
					if (_controller.OtherMaxValue + _controller.OtherValue < _controller.FillAmount) {
						return true; 
					}
				}
				if (Mathf.Abs(_controller.OtherValue) >= _controller.OtherMaxValue && PersistentData.Instance.IsTutorial){
					return true;
				}
				if (_controller.OtherValue == -_controller.OtherMaxValue) {
					return true;
				}
				if (_controller.MyValue + _controller.MyMaxValue >= TerritoryResource.MAX_VALUE && !_controller.Limitless) {
					return true;
				}
			}
			return false;
		}
		
		#region IBeginDragHandler implementation
		
		public void OnBeginDrag (PointerEventData eventData)
		{
			// A second drag cannot start while the previous copy still exists, for instance during
			// its return tween.
			if (_canvas == null || _dragResource != null) {
				return;
			}
			
			if ( PersistentData.Instance.IsTutorial && !_controller.CanBeUpdated ){
				return;
			}
			
			_x = transform.position.x;
			_initialY = transform.position.y;
			_finalY = _dropContainer.position.y;
			
			// A blocked drag only plays a sound and creates no copy, so OnDrag and OnEndDrag do
			// nothing afterwards.
			if ( DisableDrag() ){	
				AudioController.Play("0024_ui_selection_20");
				return;
			}
			
			AudioController.Play("0009_combat_punch_swing_c");	
			
			// This is half the signed distance. With start 300 and target 100 it is 100, so the
			// threshold is 200. With start 100 and target 300 it is -100, giving 300 - 100 = 200.
			_midPoint = (_initialY - _finalY) / 2f;
			
			_dragResource = new GameObject ("Drag Icon");
			_dragResource.transform.SetParent (_canvas.transform, false);
			// Being the last sibling of the canvas makes the copy draw over the other UI.
			_dragResource.transform.SetAsLastSibling ();
			
			Image image = _dragResource.AddComponent<Image> ();
			CanvasGroup canvasGroup = _dragResource.AddComponent<CanvasGroup> ();
			// Turning off raycasts lets pointer events pass through the copy instead of hitting
			// it.
			canvasGroup.blocksRaycasts = false;
			image.rectTransform.localPosition = transform.localPosition;
			image.rectTransform.localScale = Vector3.one;
			
			Image img = GetComponent<Image> ();
			image.sprite = img.sprite;
			image.rectTransform.sizeDelta = new Vector2 (img.rectTransform.rect.width, img.rectTransform.rect.height);
			
			Text icontext = GetComponentInChildren<Text> ();
			if (icontext != null) {
				// The label child appears only when the source has a Text. Its anchors of 0 to 1
				// and zero sizeDelta stretch it over the copy.
				GameObject TextDrag = new GameObject("Text");	
				TextDrag.transform.SetParent (_dragResource.transform);
				
				Text _text =  TextDrag.AddComponent<Text> ();
				_text.resizeTextForBestFit = true;
				_text.font = icontext.font;
				_text.color = icontext.color;
				_text.alignment = TextAnchor.MiddleCenter;
				_text.text = _controller.FillAmountAsString;
				
				RectTransform rectChild = (TextDrag.transform as RectTransform);
				rectChild.localPosition = Vector3.zero;
				rectChild.localScale = Vector3.one;
				rectChild.anchorMax = Vector2.one;
				rectChild.anchorMin = Vector3.zero;
				rectChild.sizeDelta = Vector2.zero;
			}
			
			SetDraggedPosition (eventData);
		}
		
		#endregion
		
		#region IDragHandler implementation
		
		public void OnDrag (PointerEventData eventData)
		{
			if (_dragResource != null)
				SetDraggedPosition (eventData);
		}
		
		private void SetDraggedPosition (PointerEventData data) {
			RectTransform rt = _dragResource.GetComponent<RectTransform> ();
			
			Vector3 globalMousePos;
			// If the screen point can't be mapped onto the canvas plane, the copy stays where it
			// was.
			if (RectTransformUtility.ScreenPointToWorldPointInRectangle (_canvas.transform as RectTransform, data.position, data.pressEventCamera, out globalMousePos)) {
				rt.position = ClampPosition (globalMousePos);
			}
		}
		
		private Vector3 ClampPosition(Vector3 pos)
		{
			// X is pinned to the start and y is clamped between start and target whichever is
			// higher, so the copy slides on one line only.
			pos.x = _x;
			
			if (_initialY > _finalY){
				if (pos.y > _initialY) pos.y = _initialY;
				if (pos.y < _finalY) pos.y = _finalY;
			}
			else {
				if (pos.y < _initialY) pos.y = _initialY;
				if (pos.y > _finalY) pos.y = _finalY;
			}
			
			return pos;
		}
		
		#endregion
		#region IEndDragHandler implementation
		
		public void OnEndDrag (PointerEventData eventData)
		{
			if (_dragResource == null){
				return;
			}
			
			float midpointY = _finalY + _midPoint;
			
			_dropPosition = _dragResource.transform.position;
			
			// Reaching exactly the midpoint counts as a drop in both directions.
			if (_initialY > _finalY){
				if (_dropPosition.y <= midpointY) {
					AnimateToDrop();
				}
				else {
					AnimateBack();
				}
			}
			else {
				if (_dropPosition.y >= midpointY) {
					AnimateToDrop();
				}
				else {
					AnimateBack();
				}
			}
			
		}
		
		#endregion
		
		/// <summary>
		/// When the 0.2 s move ends, iTween calls Dropped on this GameObject. AnimateBack instead
		/// returns to this icon's position and calls EndBack.
		/// </summary>
		private void AnimateToDrop(){
			Hashtable animationProperties = new Hashtable();
			animationProperties.Add ("position", _dropContainer.position);
			animationProperties.Add("time", 0.2f);
			animationProperties.Add("easetype", "linear");
			animationProperties.Add ("oncompletetarget", this.gameObject);
			animationProperties.Add( "oncomplete", "Dropped" );
			
			iTween.MoveTo(_dragResource, animationProperties);
		}
		
		private void AnimateBack(){
			Hashtable animationProperties = new Hashtable();
			animationProperties.Add ("position", transform.position);
			animationProperties.Add("time", 0.15f);
			animationProperties.Add("easetype", "linear");
			animationProperties.Add ("oncompletetarget", this.gameObject);
			animationProperties.Add( "oncomplete", "EndBack" );
			
			iTween.MoveTo(_dragResource, animationProperties);
		}
		
		private void EndBack(){
			if (_dragResource != null){
				Destroy(_dragResource);
			}
		}
		
		/// <summary>
		/// Starting above the container makes this an OfferValue, and otherwise an AskValue. The
		/// particles spawn at the container under the canvas, take this icon's scale and are
		/// shifted -50 along their local z.
		/// </summary>
		private void Dropped(){
			if (_dragResource != null){
				Destroy(_dragResource);
			}
			
			if ( _controller.IsPercentageValue ){
				AudioController.Play("0045_cash_register_9");
			}
			else {
				AudioController.Play("0019_a_time_low");
			}
			
			if (_initialY > _finalY){
				_controller.OfferValue();
			}
			else {	
				_controller.AskValue();
			}
			
			if (_controller.ParticleObject != null){
				GameObject particles = (GameObject)Instantiate(_controller.ParticleObject, _dropContainer.position, transform.rotation);
				particles.transform.SetParent(_canvas.transform);
				particles.transform.localScale = transform.localScale;
				particles.transform.Translate(0, 0, -50);
			}
		}
		
		/// <summary>
		/// ExchangeScreen.Close calls this on every instance, so that closing the screen leaves no
		/// copy behind.
		/// </summary>
		public void Close(){
			if (_dragResource != null){
				Destroy(_dragResource);
			}
		}
	}
}
