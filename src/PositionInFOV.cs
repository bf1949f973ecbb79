/*
 * Moves either a GameObject in front of a camera, at a distance where its measured bounds fill the
 * field of view, or moves the camera in front of the object. In play mode the mover eases there by
 * damping_ratio each frame, and in edit mode its pose is set directly. The start pose is recorded
 * when the object, camera or mode changes, or when positioning is switched on, and Back eases back
 * to it. Update drives the object mode and LateUpdate the camera mode. When the pose settles, an
 * optional method is called by name on Event_End_ScriptTarget.
 */
using UnityEngine;


[ExecuteInEditMode]
[AddComponentMenu("Position/Position in FOV")]
public class PositionInFOV : MonoBehaviour {
  
	public static float versionNumber = 1f;
	/// <summary>
	/// Below this distance, or this angle in degrees for rotations, a tween snaps to its goal
	/// instead of interpolating again.
	/// </summary>
	[SerializeField] static float threshold = .01f;

	[SerializeField] private GameObject _gObject = null;
	[SerializeField] private bool _positioning = true;
	[SerializeField] private Camera _camera_view = null;

	/// <summary>
	/// Selects what moves: the object, placed in front of the camera, or the camera, placed in
	/// front of the object; the object's scale eases in both modes.
	/// </summary>
	[SerializeField] private targets _target_to_position = targets.gameObject;
	public enum targets { gameObject = 0, camera = 1 }

	public float depth_adjustment = 10.0f;
	public Vector3 rotation_offset = Vector3.zero;
	public Vector3 position_offset = Vector3.zero;
	public bool average_bounds = false;
	public bool position_in_editor = true;
	public float damping_ratio = 0.08f;
	public float scaleFactor = 1.0f;
	public AnimationCurve animCurve = AnimationCurve.EaseInOut(0,0,1,1);
	/// <summary>
	/// Camera mode only: 0 takes the camera's up vector from the object's up, 1 takes it from world
	/// up, and values in between blend the two.
	/// </summary>
	public float camera_lock_tilt_ratio = 0;

	public Vector3 startPosition;
	public Quaternion startRotation;
	public Vector3 startScale;

	public MonoBehaviour Event_End_ScriptTarget = null;
	public string Event_End_MethodName = "";

	/// <summary>
	/// Bounds of the object's meshes in its local space, filled in by the gObject setter when
	/// average_bounds is on; calculatePosition multiplies its size by the object's local scale.
	/// </summary>
	[SerializeField] Bounds go_bounds = new Bounds();

	/// <summary>
	/// Set by GoBackward and cleared by GoForward or when Back finishes; while true, the frame
	/// update runs Back instead of Position_me.
	/// </summary>
	bool _back = false;
	/// <summary>
	/// Pose seen on the last settled frame; Position_me calls the end method only when the settled
	/// pose differs from this, so a resting target fires once.
	/// </summary>
	Vector3 lastFramePosition;
	Quaternion lastFrameRotation;
	Vector3 lastFrameScale;

	/// <summary>
	/// Written by calculatePosition and read by calculateRotation in camera mode, so
	/// calculatePosition must run first, as LateUpdate and the tween methods do.
	/// </summary>
	Vector3 cachePosition;

	public GameObject gObject {
		get {
			return _gObject;
		}
		set {
			// Assigning null while the field is already null does nothing.
			if(_gObject == value && value == null){
				return;
			}
			if(value != null && average_bounds){
				// Bounds are measured for a newly assigned object, or while their size is zero;
				// assigning the same object again reuses them.
				if(go_bounds.size.magnitude == 0 || _gObject != value) {
					MeshFilter[] meshFilter_s;
					meshFilter_s = value.GetComponentsInChildren<MeshFilter>();
					
					// The box starts at the local origin with zero size, so the origin is always
					// inside it; for example, a child mesh spanning 1 to 3 on x gives an x size of
					// 3, not 2.
					go_bounds = new Bounds(Vector3.zero, Vector3.zero); 
					if(meshFilter_s != null){
						foreach(MeshFilter meshFilter in meshFilter_s) {
							Mesh mesh;
							// In the editor sharedMesh is read, because MeshFilter.mesh would
							// create an instance copy of the mesh.
							if (Application.isEditor)
							{
								mesh = meshFilter.sharedMesh;
							}
							else
							{
								mesh = meshFilter.mesh;
							}
							if(mesh != null) {
								// Only the mesh's min and max corners are carried from the child's
								// space through world space into the object's space and added to
								// the box.
								go_bounds.Encapsulate(value.transform.InverseTransformPoint(meshFilter.gameObject.transform.TransformPoint(mesh.bounds.max)));
								go_bounds.Encapsulate(value.transform.InverseTransformPoint(meshFilter.gameObject.transform.TransformPoint(mesh.bounds.min)));
							}
						}
					}else{
						Debug.LogError("No mesh detected in the positioned GameObject");
					}
				}
			}
			// The field is set before setStartState because that method reads gObject; only a
			// different non-null object re-records the start pose.
			if(_gObject != value && value != null){
				_gObject = value;
				setStartState();
			}
			_gObject = value;
		}
	}
	public Camera camera_view {
		get {
			return _camera_view;
		}
		set {
			// A different non-null camera re-records the start pose; null is stored without
			// recording anything.
			if(_camera_view != value && value != null){
				_camera_view = value;
				setStartState();
			}
			_camera_view = value;
		}
	}

	public bool positioning
	{
		get
		{
			return _positioning;
		}
		set
		{
			// Only a change from false to true records the start pose, so the pose Back returns to
			// is where this run began.
			if(_positioning != value)
			{
				if (value)
				{
					setStartState();
				}
			}
			_positioning = value;
		}
	}

	public targets target_to_position{
		get {
			return _target_to_position;
		}
		set {
			// Switching modes records the pose of the newly selected mover as the start.
			if(_target_to_position != value){
				_target_to_position = value;
				setStartState();
			}
			_target_to_position = value;
		}
	}
	
	public bool isGoingBack {
		get {
			return _back;
		}
	}

	public void GoBackward(){
		_back = true;
	}
	public void GoForward(){
		_back = false;
	}

	/// <summary>
	/// Fills in a missing object or camera, then assigns the object to itself so the setter
	/// measures bounds if they are still zero-sized, and records the start pose and the startScale
	/// used by the scale tween.
	/// </summary>
	void Start () {
		checkGO();
		checkCam();
		gObject = _gObject;
		setStartState();
		startScale = gObject.transform.localScale;
	}
	
	void Update () {
		//prevent object tweening if value is set to camera
		if (target_to_position != targets.gameObject) {
			return;
		}

		// In edit mode with position_in_editor, the pose is set each frame with no easing, and
		// scale is set to scaleFactor on every axis rather than relative to startScale.
		if(!Application.isPlaying){
			if(position_in_editor){
				gObject.transform.position = calculatePosition();
				gObject.transform.rotation = calculateRotation();
				gObject.transform.localScale = new Vector3(scaleFactor,scaleFactor,scaleFactor);
			}
			return;
		}
		if(positioning){
			if(_back){
				Back();
			}else{
				Position_me();
			}
		}
	}

	/// <summary>
	/// Camera mode runs in LateUpdate, after every Update call this frame, so the camera is placed
	/// from where the object ends up.
	/// </summary>
	void LateUpdate(){
		//prevent camera tweening if value is set to object
		if (target_to_position != targets.camera) {
			return;
		}

		if(!Application.isPlaying){
			if(position_in_editor){
				camera_view.transform.position = calculatePosition();
				camera_view.transform.rotation = calculateRotation();
				gObject.transform.localScale = new Vector3(scaleFactor,scaleFactor,scaleFactor);
			}
			return;
		}
		if(positioning){
			if(_back){
				Back();
			}else{
				Position_me();
			}
		}
	}

	void Back (){
		switch (target_to_position) {
			case (targets.gameObject):
			case (targets.camera):
				checkGO();
				// What target_to_position moves goes back; the object's scale goes back in both modes.
				Transform moved = (target_to_position == targets.camera) ? camera_view.transform : gObject.transform;
				Vector3 posDif = moved.position - startPosition;
				float startRotAngle = Quaternion.Angle(moved.rotation, startRotation);
				Vector3 startScaleDif = gObject.transform.localScale - startScale;
				
				// Each step covers damping_ratio of the remaining gap; with 0.08 and 1 unit left,
				// the next frame leaves 0.92, and once under threshold it snaps.
				if(posDif.magnitude < threshold){
					moved.position = startPosition;
				}else{
					moved.position = Vector3.Lerp(moved.position, startPosition, damping_ratio);
				}
				// Going back leaves the framed pose, so arriving there again is a new settle that calls back.
				lastFramePosition = moved.position;
				if(startRotAngle < threshold){
					moved.rotation = startRotation;
				}else{
					moved.rotation = Quaternion.Slerp(moved.rotation, startRotation, damping_ratio);
				}
				if(startScaleDif.magnitude < threshold){
					gObject.transform.localScale = startScale;
				}else{
					gObject.transform.localScale = Vector3.Lerp(gObject.transform.localScale, startScale, damping_ratio);
				}
				// Finishes on the first frame where all three differences, measured before this
				// frame's step, are under threshold: it calls the end method, turns positioning
				// off and clears _back.
				if(posDif.magnitude < threshold && startRotAngle < threshold && startScaleDif.magnitude <threshold){
					if(Event_End_ScriptTarget != null && Event_End_MethodName.Length > 0){
						Event_End_ScriptTarget.Invoke(Event_End_MethodName,0f);
					}
					positioning = false;
					_back = false;
				}
				break;
		}
	}

	void Position_me(){
		checkGO();
		checkCam();
		// A ratio of 0 would never move the target, so the method returns before touching it; a
		// ratio of 1 makes each tween jump straight to its goal.
		if(damping_ratio == 0){
			return;
		}
		switch (target_to_position) {
			case (targets.gameObject):
				// Unity's == on Vector3 and Quaternion is approximate, so this holds once the
				// tweens have snapped to the computed pose and to startScale times scaleFactor.
				if((gObject.transform.position == calculatePosition()) && (gObject.transform.rotation == calculateRotation()) && (gObject.transform.localScale == new Vector3(scaleFactor*startScale.x,scaleFactor*startScale.y,scaleFactor*startScale.z))){
					// Comparing with last frame's pose fires the end method only on the first
					// settled frame, not on every frame the target rests there.
					if((lastFramePosition != gObject.transform.position) || (lastFrameRotation != gObject.transform.rotation) || (lastFrameScale != gObject.transform.localScale)){
						if(Event_End_ScriptTarget != null && Event_End_MethodName.Length > 0){
							Event_End_ScriptTarget.Invoke(Event_End_MethodName,0f);
						}
					}
					lastFramePosition = gObject.transform.position;
					lastFrameRotation = gObject.transform.rotation;
					lastFrameScale = gObject.transform.localScale;
					return;
				}
				gObject.transform.position = calculateTweenPosition();
				gObject.transform.rotation = calculateTweenRotation();
				gObject.transform.localScale = calculateTweenScale();
				break;
			case (targets.camera):
				// Same settle test as the object case, but on the camera's pose; the scale
				// compared is still the object's.
				if((camera_view.transform.position == calculatePosition()) && (camera_view.transform.rotation == calculateRotation()) && (gObject.transform.localScale == new Vector3(scaleFactor*startScale.x,scaleFactor*startScale.y,scaleFactor*startScale.z))){
					if((lastFramePosition != camera_view.transform.position) || (lastFrameRotation != camera_view.transform.rotation) || (lastFrameScale != gObject.transform.localScale)){
						if(Event_End_ScriptTarget != null && Event_End_MethodName.Length > 0){
							Event_End_ScriptTarget.Invoke(Event_End_MethodName,0f);
						}
					}
					lastFramePosition = camera_view.transform.position;
					lastFrameRotation = camera_view.transform.rotation;
					lastFrameScale = gObject.transform.localScale;
					return;
				}
				camera_view.transform.position = calculateTweenPosition();
				camera_view.transform.rotation = calculateTweenRotation();
				gObject.transform.localScale = calculateTweenScale();
				break;
		}
	}

	/// <summary>
	/// Uses the camera on this GameObject first, then the main camera; if neither exists it only
	/// logs, and camera_view stays null.
	/// </summary>
	void checkCam(){
		if(camera_view == null){
			if(camera != null){
				camera_view = this.camera;
				return;
			}else if(Camera.main){
				camera_view = Camera.main;
				return;
			}else{
				Debug.Log("Error no camera in Position in FOV");
			}
		}
	}

	void checkGO(){
		if(gObject == null){
			gObject = this.gameObject;
		}
	}

	/// <summary>
	/// Worked example: a 60 degree field of view gives tanT of about 0.577; a largest scaled side
	/// of 2 becomes 1.08 after the 0.54 factor, 1.188 with depth_adjustment 10, and a distance of
	/// about 2.06.
	/// </summary>
	public Vector3 calculatePosition(){
		float tanT = Mathf.Tan(Mathf.Deg2Rad * (camera_view.fieldOfView/2));
		
		float biggestSide = Mathf.Max(new float[] {go_bounds.size.x * gObject.transform.localScale.x,
													go_bounds.size.y * gObject.transform.localScale.y,
													go_bounds.size.z * gObject.transform.localScale.z});
		
		biggestSide *= .54f; //biggestSide multiplied by half the max angle the point can be from the center of the camera
		// depth_adjustment is a percentage added to the size, so 10 places the target 10 percent
		// farther away and negative values bring it closer.
		biggestSide += biggestSide * depth_adjustment * .01f;
		
		float distanceFromCamera = biggestSide / tanT;
		Vector3 position;
		if (target_to_position == targets.gameObject) {
			position = camera_view.transform.position + camera_view.transform.forward * distanceFromCamera + camera_view.transform.rotation * position_offset;
		} else {
			// In camera mode the camera goes along the object's forward axis, and position_offset
			// is applied in the object's rotation frame.
			position = gObject.transform.position + gObject.transform.forward * distanceFromCamera + gObject.transform.rotation * position_offset;
		}

		cachePosition = position;
		return position;
	}
	
	/// <summary>
	/// Returns the goal outright when damping_ratio is 1 or the gap is under threshold; otherwise
	/// returns a step damping_ratio of the way from the mover's current position.
	/// </summary>
	Vector3 calculateTweenPosition(){
		Vector3 position = calculatePosition();
		
		if(damping_ratio == 1){
			return position;
		}
		
		if(target_to_position == targets.gameObject){
			if((gObject.transform.position - position).magnitude < threshold){
				return position;
			}
			return Vector3.Lerp(gObject.transform.position, position, damping_ratio);
		}else{
			if((camera_view.transform.position - position).magnitude < threshold){
				return position;
			}
			return Vector3.Lerp(camera_view.transform.position, position, damping_ratio);
		}
	}

	public Quaternion calculateRotation(){
		Quaternion rotation;
		if (target_to_position == targets.gameObject) {
			// The object's forward points along the camera-to-object line, away from the camera,
			// and rotation_offset is then applied in the object's own frame.
			rotation = Quaternion.LookRotation(gObject.transform.position - camera_view.transform.position, camera_view.transform.up) * Quaternion.Euler(rotation_offset);
		} else {
			// The camera looks toward the object from cachePosition, its goal position, rather
			// than from where it is now.
			rotation = Quaternion.LookRotation(gObject.transform.position - cachePosition, Vector3.Lerp(gObject.transform.up, Vector3.up, camera_lock_tilt_ratio)) * Quaternion.Euler(rotation_offset);
		}
		
		return rotation;
	}
	Quaternion calculateTweenRotation(){
		Quaternion rotation = calculateRotation();
		if(damping_ratio == 1){
			return rotation;
		}
		
		if(target_to_position == targets.gameObject){
			if(Quaternion.Angle(gObject.transform.rotation, rotation) < threshold){
				return rotation;
			}
			return Quaternion.Slerp(gObject.transform.rotation, rotation, damping_ratio);
		}else{
			if(Quaternion.Angle(camera_view.transform.rotation, rotation) < threshold){
				return rotation;
			}
			return Quaternion.Slerp(camera_view.transform.rotation, rotation, damping_ratio);
		}
	}

	/// <summary>
	/// Example: with a current scale of 1, a goal of 2 on each axis and damping 0.08, the
	/// difference is -1, so the next scale is 1.08.
	/// </summary>
	Vector3 calculateTweenScale(){
		if(damping_ratio == 1){
			return new Vector3(scaleFactor*startScale.x,scaleFactor*startScale.y,scaleFactor*startScale.z);
		}
		Vector3 difScale = gObject.transform.localScale - new Vector3(scaleFactor*startScale.x,scaleFactor*startScale.y,scaleFactor*startScale.z);
		Vector3 moveVector = new Vector3(gObject.transform.localScale.x - (difScale.x*damping_ratio),gObject.transform.localScale.y - (difScale.y*damping_ratio),gObject.transform.localScale.z - (difScale.z*damping_ratio));

		// Snaps once the remaining difference is under threshold, as position and rotation do.
		if(difScale.magnitude < threshold){
			return new Vector3(scaleFactor*startScale.x,scaleFactor*startScale.y,scaleFactor*startScale.z);
		}
		return moveVector;
	}

	/// <summary>
	/// Does nothing until both a camera and an object exist; the start scale is taken separately in
	/// Start.
	/// </summary>
	void setStartState(){
		if(camera_view != null && gObject != null){
			switch (target_to_position) {
				case (targets.gameObject):
					startPosition = gObject.transform.position;
					startRotation = gObject.transform.rotation;
					break;
				case (targets.camera):
					startPosition = camera_view.transform.position;
					startRotation = camera_view.transform.rotation;
					break;
			}
		}
	}
	
	/// <summary>
	/// Works only outside play mode: turns positioning off and snaps the current mover to the
	/// recorded start pose without easing; scale is left as it is.
	/// </summary>
	public void BackToPosition(){
		checkCam();
		checkGO();
		if(_camera_view != null && gObject != null && !Application.isPlaying){
			positioning = false;
			switch (target_to_position) {
				case (targets.gameObject):
					gObject.transform.position = startPosition;
					gObject.transform.rotation = startRotation;
					break;
				case (targets.camera):
					camera_view.transform.position = startPosition;
					camera_view.transform.rotation = startRotation;
					break;
			}
		}
	}
}
