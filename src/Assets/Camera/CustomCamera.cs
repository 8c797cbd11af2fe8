/*
 * Drives a Unity camera through a mode state machine that LateUpdate dispatches on each frame.
 * Static does nothing. Transitioning blends from a captured start pose to a target pose. Orbit,
 * LimitedOrbit, ZPanAndZoom and AimDownSight move the camera from mouse and keyboard input.
 * Callers set a target with the SetTarget or SetOrbitTarget methods, then call SnapToTarget or
 * TransitionToTarget. A transition records the current pose and plays a clip on the Animation
 * component, interpolating by three public percent fields while the clip runs. When the clip
 * stops, the camera lands exactly on the target, switches to nextMode and fires the stored
 * callback. The interactive modes share the orbit object, which
 * SetTargetPositionFromOrbitInformation also writes when a target is derived from orbit data.
 */
using UnityEngine;

//All custom cameras require a Camera and Animation
[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(Animation))]
public class CustomCamera : MonoBehaviour
{
    //Orbiting
	const float DEFAULT_ORBIT_SCALE_ANGLE = 100.0f;
    const float DEFAULT_ORBIT_SCALE_DISTANCE = 1000.0f;
    const float DEFAULT_ORBIT_SCALE_MOVEMENT = 10.0f;
    const float DEFAULT_ORBIT_SCALE_ANGLE_SLOW = 20.0f;
    const float DEFAULT_ORBIT_SCALE_DISTANCE_SLOW = 100.0f;
    const float DEFAULT_ORBIT_SCALE_MOVEMENT_SLOW = 3.0f;

    /// <summary>
    /// Per-frame scales applied to mouse or key deltas by the interactive modes, with the SLOW set
    /// chosen while Shift is held. For example, a mouse x delta of 0.05 gives 0.05 * 200 = 10
    /// degrees of yaw, or 1 degree in slow mode.
    /// </summary>
    const float ORBIT_SCALE_ANGLE = 200.0f;
    const float ORBIT_SCALE_DISTANCE = 1200.0f;
    const float ORBIT_SCALE_MOVEMENT = 10.0f;
    const float ORBIT_SCALE_ANGLE_SLOW = 20.0f;
    const float ORBIT_SCALE_DISTANCE_SLOW = 100.0f;
    const float ORBIT_SCALE_MOVEMENT_SLOW = 3.0f;

    //Animation
    const string defaultAnimation = "Transition";

    //Public:

    //current and next camera mode
    public CustomCameraMode currentMode;
    /// <summary>
    /// Mode to enter when a running transition ends or when SnapToTarget is called; while
    /// Transitioning, SetMode changes only this.
    /// </summary>
    public CustomCameraMode nextMode;

	
	//enables or disables input
    bool inputEnabled;
    /// <summary>
    /// Set whenever a mode starts; each update method seeds positionUpdated from it so the pose is
    /// recomputed even with no input.
    /// </summary>
    bool firstFrameInNewMode;

    //Transition
    Vector3 targetPosition;
    /// <summary>
    /// Pose reached at the end of a transition or by a snap; AimDownSight also uses targetPosition
    /// as its base point.
    /// </summary>
    Quaternion targetRotation;
    float targetFieldOfView;

    /// <summary>
    /// Pose captured by StartTransition as the start point of each interpolation.
    /// </summary>
    Vector3 originalPosition;
    Quaternion originalRotation;
    float originalFieldOfView;

    /// <summary>
    /// Blend factors from start to target, reset to 0 when a transition starts and clamped to 0..1
    /// when read, so each channel can be timed separately.
    /// </summary>
    public float transitionPositionPercent;
    public float transitionRotationPercent;
    public float transitionFieldOfViewPercent;

    public delegate void TransitionEndedDelegate();
    /// <summary>
    /// Called once when a transition finishes, then cleared; the mode-based TransitionToTarget
    /// overload sets it to null.
    /// </summary>
    public TransitionEndedDelegate transitionEndedCallback;

    //Orbit
    Vector3 orbitTargetPosition;
    /// <summary>
    /// Extra shift of the pivot, used only by ZPanAndZoom.
    /// </summary>
    Vector3 orbitInitialOffset;
    /// <summary>
    /// Live orbit state changed by input; initialOrbit seeds it, and the minimum and maximum limits
    /// are applied only when both are non-null.
    /// </summary>
    public OrbitCameraInfo orbit;
    public OrbitCameraInfo initialOrbit;
    public OrbitCameraInfo minimumOrbit;
    public OrbitCameraInfo maximumOrbit;

	// Name of the animation currently being played.
	private string playingAnimation;

	//Aim Down
	private float aimDownOffsetZ;
	/// <summary>
	/// Offsets added to targetPosition in AimDownSight; only Awake resets them, so they carry over
	/// between visits to that mode.
	/// </summary>
	private float aimDownOffsetY;

    //Public:

    public void Awake()
    {
        // Starting in Static makes LateUpdate return at once until a caller picks a mode.
        currentMode = CustomCameraMode.Static;
        nextMode = CustomCameraMode.Static;

        inputEnabled = true;
        firstFrameInNewMode = true;

        targetPosition = Vector3.zero;
        targetRotation = Quaternion.identity;
        // Target FOV starts as the camera's own, so a snap before any target is set leaves FOV
        // unchanged.
        targetFieldOfView = GetComponent<Camera>().fieldOfView;

        originalPosition = Vector3.zero;
        originalRotation = Quaternion.identity;
        originalFieldOfView = GetComponent<Camera>().fieldOfView;

        transitionPositionPercent = 0;
        transitionRotationPercent = 0;
        transitionFieldOfViewPercent = 0;

        transitionEndedCallback = null;

		orbitTargetPosition = Vector3.zero;
        orbit = new OrbitCameraInfo();
        initialOrbit = null;
        minimumOrbit = null;
        maximumOrbit = null;

		playingAnimation = null;

		aimDownOffsetZ = 0.0f;
		aimDownOffsetY = 0.0f;
    }

    public void Start()
    {
    }

    //Set Targets
    public void SetTargetFromTransform(Transform _transform)
    {
        // A null transform only logs; the previous target stays in place.
        if (_transform == null)
        {
            Debug.LogWarning("[CustomCamera] SetTargetFromTransform - Passed invalid transform");
            return;
        }

        targetPosition = _transform.position;
        targetRotation = _transform.rotation;
        // A transform carries no field of view, so the camera's current FOV becomes the target.
        targetFieldOfView = GetComponent<Camera>().fieldOfView;
    }

    public void SetTargetFromCameraSettings(CameraSettings _settings)
    {
        if (_settings == null)
        {
            Debug.LogWarning("[CustomCamera] SetTargetFromCameraSettings - Passed invalid CameraSettings");
            return;
        }

        targetPosition = _settings.position;
        // Settings hold rotation as Euler angles, the same form GetCurrentCameraSettings writes.
        targetRotation = Quaternion.Euler(_settings.rotation);
        targetFieldOfView = _settings.fieldOfView;
    }

    public void SetOrbitTargetFromTransform(Transform _orbitTransform, OrbitCameraInfo _initialOrbit, OrbitCameraInfo _minimumOrbit, OrbitCameraInfo _maximumOrbit)
    {
        if (_orbitTransform == null)
        {
            Debug.LogWarning("[CustomCamera] SetOrbitTargetFromTransform - Passed invalid transform");
            return;
        }

        // Only the transform's position is used as the pivot. The limit objects are stored by
        // reference, so later edits to them change the limits.
        orbitTargetPosition = _orbitTransform.position;
        initialOrbit = _initialOrbit;
        minimumOrbit = _minimumOrbit;
        maximumOrbit = _maximumOrbit;
    }

    public void SetOrbitInfoFromCameraSettings(CameraSettings _settings)
    {
        if (_settings == null)
        {
            Debug.LogWarning("[CustomCamera] SetTargetFromCameraSettings - Passed invalid CameraSettings");
            return;
        }

        // Only the initial orbit is taken; pivot and limits are left as they were.
        initialOrbit = _settings.orbit;
    }

    public void SnapToTarget(bool _hasOrbitTarget)
    {
        // Rebuilds targetPosition and targetRotation from the orbit data before the camera is
        // placed.
        if (_hasOrbitTarget)
            SetTargetPositionFromOrbitInformation();

        this.transform.position = targetPosition;
        this.transform.rotation = targetRotation;
        GetComponent<Camera>().fieldOfView = targetFieldOfView;

        // Switching modes also raises firstFrameInNewMode so the new mode positions the camera on
        // its next update.
        if (currentMode != nextMode)
        {
            currentMode = nextMode;
            firstFrameInNewMode = true;
        }
    }


    public void TransitionToTarget(string _animation, TransitionEndedDelegate _delegate, bool _hasOrbitTarget)
    {
        // This overload returns to the current mode after the transition. If a transition is
        // already running, the nextMode chosen by that earlier request is kept.
        transitionEndedCallback = _delegate;
        if (currentMode != CustomCameraMode.Transitioning)
            nextMode = currentMode;
        StartTransition(_animation, _hasOrbitTarget);
    }

    public void TransitionToTarget(string _animation, CustomCameraMode _nextCameraMode, bool _hasOrbitTarget)
    {
        // Clears any callback left from an earlier transition so it cannot fire at the end of this
        // one.
        transitionEndedCallback = null;
        nextMode = _nextCameraMode;

        StartTransition(_animation, _hasOrbitTarget);
    }

    public void SetMode(CustomCameraMode _mode)
    {
        nextMode = _mode;

        // During a transition only nextMode changes, so the blend finishes before the new mode
        // takes over.
        if (currentMode != CustomCameraMode.Transitioning)
            currentMode = _mode;

        firstFrameInNewMode = true;
    }

    public void SetInitalOffset(Vector3 _initialOffset)
    {
        orbitInitialOffset = _initialOffset;
    }

    public void EnableInput(bool _enable)
    {
        inputEnabled = _enable;
    }

    public CameraSettings GetCurrentCameraSettings()
    {
        CameraSettings settings = new CameraSettings();

        settings.position = this.transform.position;
        settings.rotation = this.transform.rotation.eulerAngles;
        settings.fieldOfView = GetComponent<Camera>().fieldOfView;
        // The live orbit object is shared, not copied, so later input also changes the returned
        // settings' orbit.
        settings.orbit = orbit;
        settings.name = this.name;

        return settings;
    }

    //Update modes

    //transition towards an end position using a specified animation
    void UpdateTransition()
    {
        // The end of the transition is detected when the clip recorded by PlayAnimation is no
        // longer playing on the Animation component.
        if (playingAnimation != null && !GetComponent<Animation>().IsPlaying(playingAnimation))
        {
            playingAnimation = null;
            this.transform.position = targetPosition;
            this.transform.rotation = targetRotation;
            GetComponent<Camera>().fieldOfView = targetFieldOfView;

            // The pose is placed and the mode switched before the callback runs, so the callback
            // sees the camera already in its next mode.
            currentMode = nextMode;
            firstFrameInNewMode = true;

            if (transitionEndedCallback != null)
            {
                transitionEndedCallback();
                transitionEndedCallback = null;
            }

            return;
        }

        // Each channel uses its own factor. For example, with position at 0.5, the camera sits
        // halfway between the start and target positions while rotation may lag behind.
        this.transform.position = Vector3.Lerp(originalPosition, targetPosition, Mathf.Clamp01(transitionPositionPercent));
        GetComponent<Camera>().fieldOfView = Mathf.Lerp(originalFieldOfView, targetFieldOfView, Mathf.Clamp01(transitionFieldOfViewPercent));
        this.transform.rotation = Quaternion.Slerp(originalRotation, targetRotation, Mathf.Clamp01(transitionRotationPercent));
    }

    //orbit an object
    void UpdateOrbit()
    {
        // Starts true on the first frame of the mode so the camera snaps to its orbit pose even
        // without input.
        bool positionUpdated = firstFrameInNewMode;

        // Input is ignored while disabled or when InputManager reports it consumed, but the pose
        // is still recomputed when positionUpdated is set.
        if (inputEnabled && !InputManager.inputConsumed)
        {
            bool rotationInput = InputManager.leftMouseButton.down;
            bool positionInput = InputManager.middleMouseButton.down;
            bool slowMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Any of these keys zeroes the pan offset, re-centring the view on the pivot.
            bool resetLookAt = Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Backspace);

            Vector2 mouseDelta = InputManager.mouseDelta;
            float mouseScroll = InputManager.mouseScrollWheelDelta;

            // Shift picks the slow scales for this frame only.
            float orbitScaleAngle = (slowMode) ? ORBIT_SCALE_ANGLE_SLOW : ORBIT_SCALE_ANGLE;
            float orbitScaleDistance = (slowMode) ? ORBIT_SCALE_DISTANCE_SLOW : ORBIT_SCALE_DISTANCE;
            float orbitScaleMovement = (slowMode) ? ORBIT_SCALE_MOVEMENT_SLOW : ORBIT_SCALE_MOVEMENT;

            if (resetLookAt)
            {
                orbit.positionOffset = Vector3.zero;
            }

            //Keyboard input
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
            {
                // A movement key replaces this frame's mouse input entirely: arrows pan, WASD
                // rotate, and Q/E zoom.
                mouseDelta = Vector2.zero;
                mouseScroll = 0;

                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
                {
                    // The arrows give 1 unit per second. At 60 fps, deltaTime is about 0.0167,
                    // which pans 0.0167 * 10 = 0.167 units per frame.
                    if (Input.GetKey(KeyCode.LeftArrow)) { mouseDelta.x += 1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.RightArrow)) { mouseDelta.x += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.UpArrow)) { mouseDelta.y += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.DownArrow)) { mouseDelta.y += 1.0f * Time.deltaTime; }

                    positionInput = true;
                }
                else
                {
                    // At 60 fps, WASD rotate about 0.0167 * 200 = 3.3 degrees per frame, and Q/E
                    // change distance by 0.025 * 0.0167 * 1200, about 0.5 units per frame.
                    if (Input.GetKey(KeyCode.A)) { mouseDelta.x += 1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.D)) { mouseDelta.x += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.W)) { mouseDelta.y += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.S)) { mouseDelta.y += 1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.Q)) { mouseScroll += -0.025f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.E)) { mouseScroll += 0.025f * Time.deltaTime; }

                    // Opposing keys such as A and D cancel out, leaving rotationInput false.
                    rotationInput = (mouseDelta != Vector2.zero) || (mouseScroll != 0);
                }
            }

            if (positionInput)
            {
                if (mouseDelta.x != 0)
                {
                    // Pans along the camera's right axis, then clamps each world axis of the
                    // offset to -15..15.
                    orbit.positionOffset += (-transform.right * mouseDelta.x) * orbitScaleMovement;

					orbit.positionOffset.x = orbit.positionOffset.x > 15.0f ? 15.0f : orbit.positionOffset.x;
					orbit.positionOffset.y = orbit.positionOffset.y > 15.0f ? 15.0f : orbit.positionOffset.y;
					orbit.positionOffset.z = orbit.positionOffset.z > 15.0f ? 15.0f : orbit.positionOffset.z;

					orbit.positionOffset.x = orbit.positionOffset.x < -15.0f ? -15.0f : orbit.positionOffset.x;
					orbit.positionOffset.y = orbit.positionOffset.y < -15.0f ? -15.0f : orbit.positionOffset.y;
					orbit.positionOffset.z = orbit.positionOffset.z < -15.0f ? -15.0f : orbit.positionOffset.z;

					positionUpdated = true;
                }
                
                if (mouseDelta.y != 0)
                {
                    // Vertical pan along the camera's up axis, with the same per-axis clamp.
                    orbit.positionOffset += (-transform.up * mouseDelta.y) * orbitScaleMovement;

					orbit.positionOffset.x = orbit.positionOffset.x > 15.0f ? 15.0f : orbit.positionOffset.x;
					orbit.positionOffset.y = orbit.positionOffset.y > 15.0f ? 15.0f : orbit.positionOffset.y;
					orbit.positionOffset.z = orbit.positionOffset.z > 15.0f ? 15.0f : orbit.positionOffset.z;

					orbit.positionOffset.x = orbit.positionOffset.x < -15.0f ? -15.0f : orbit.positionOffset.x;
					orbit.positionOffset.y = orbit.positionOffset.y < -15.0f ? -15.0f : orbit.positionOffset.y;
					orbit.positionOffset.z = orbit.positionOffset.z < -15.0f ? -15.0f : orbit.positionOffset.z;

					positionUpdated = true;
                }
            }

            if (rotationInput)
            {
                if (mouseDelta.x != 0)
                {
                    // WrapAngle keeps yaw within -180..180.
                    orbit.angleY += mouseDelta.x * orbitScaleAngle;
                    orbit.angleY = WrapAngle(orbit.angleY);
                    positionUpdated = true;
                }

                if (mouseDelta.y != 0)
                {
                    orbit.angleX -= mouseDelta.y * orbitScaleAngle;
                    // Pitch stays just short of ±90 so the view never points straight along world
                    // up, where LookAt has no stable up direction.
                    orbit.angleX = Mathf.Clamp(orbit.angleX, -89.9f, 89.9f);
                    positionUpdated = true;
                }
            }

            if (mouseScroll != 0)
            {
                // Positive scroll moves closer, and distance stays within 1..50.
                orbit.distance -= mouseScroll * orbitScaleDistance;
                orbit.distance = Mathf.Clamp(orbit.distance, 1.0f, 50.0f);

                positionUpdated = true;
            }
        }

        if (positionUpdated)
        {
            // The camera sits on a sphere around the offset pivot. For example, angleX 0, angleY
            // 90 and distance 10 rotate (0, 0, -10) to (-10, 0, 0) relative to the pivot.
            transform.position = orbitTargetPosition + orbit.positionOffset + (Quaternion.Euler(orbit.angleX, orbit.angleY, 0) * new Vector3(0, 0, -orbit.distance));
            transform.LookAt(orbitTargetPosition + orbit.positionOffset);
        }
    }

    //orbit an object within optional limits
    void UpdateLimitedOrbit()
    {
        // Like Orbit, but without panning or Shift; Space slows rotation and zoom instead, and
        // optional limits are applied.
        bool positionUpdated = firstFrameInNewMode;

        if (inputEnabled && !InputManager.inputConsumed)
        {
            bool rotationInput = InputManager.leftMouseButton.down;

            Vector2 mouseDelta = InputManager.mouseDelta;
            float mouseScroll = InputManager.mouseScrollWheelDelta;

            float orbitScaleAngle = ORBIT_SCALE_ANGLE;
            float orbitScaleDistance = ORBIT_SCALE_DISTANCE;

            if (Input.GetKey(KeyCode.Space))
            {
                orbitScaleAngle = 20.0f;
                orbitScaleDistance = 100.0f;
            }

            //Keyboard input
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E))
            {
                mouseDelta = Vector2.zero;
                mouseScroll = 0;

                if (Input.GetKey(KeyCode.A)) { mouseDelta.x += 1.0f * Time.deltaTime; }
                if (Input.GetKey(KeyCode.D)) { mouseDelta.x += -1.0f * Time.deltaTime; }
                if (Input.GetKey(KeyCode.W)) { mouseDelta.y += -1.0f * Time.deltaTime; }
                if (Input.GetKey(KeyCode.S)) { mouseDelta.y += 1.0f * Time.deltaTime; }
                if (Input.GetKey(KeyCode.Q)) { mouseScroll += -0.025f * Time.deltaTime; }
                if (Input.GetKey(KeyCode.E)) { mouseScroll += 0.025f * Time.deltaTime; }

                // Only WASD and Q/E are read here; the arrow keys do nothing in this mode.
                rotationInput = (mouseDelta != Vector2.zero) || (mouseScroll != 0);
            }

            if (rotationInput)
            {
                if (mouseDelta.x != 0)
                {
                    orbit.angleY += mouseDelta.x * orbitScaleAngle;
                    orbit.angleY = WrapAngle(orbit.angleY);
                    positionUpdated = true;
                }

                if (mouseDelta.y != 0)
                {
                    orbit.angleX -= mouseDelta.y * orbitScaleAngle;
                    orbit.angleX = Mathf.Clamp(orbit.angleX, -89.9f, 89.9f);
                    positionUpdated = true;
                }
            }

            if (mouseScroll != 0)
            {
                orbit.distance -= mouseScroll * orbitScaleDistance;
                orbit.distance = Mathf.Clamp(orbit.distance, 1.0f, 50.0f);

                positionUpdated = true;
            }
        }

        if (positionUpdated)
        {
            // Limits are applied after the fixed ±89.9 pitch clamp and after yaw wrapping, so they
            // compare against yaw in -180..180.
            if (minimumOrbit != null && maximumOrbit != null)
            {
                orbit.angleX = Mathf.Clamp(orbit.angleX, minimumOrbit.angleX, maximumOrbit.angleX);
                orbit.angleY = Mathf.Clamp(orbit.angleY, minimumOrbit.angleY, maximumOrbit.angleY);
                orbit.distance = Mathf.Clamp(orbit.distance, minimumOrbit.distance, maximumOrbit.distance);
            }

            // No pan offset here: the camera always looks straight at the pivot.
            transform.position = orbitTargetPosition + (Quaternion.Euler(orbit.angleX, orbit.angleY, 0) * new Vector3(0, 0, -orbit.distance));
            transform.LookAt(orbitTargetPosition);
        }
    }

    //zoom and pan on the z axis
    void UpdateZPanAndZoom()
    {
        // Pans only along world Z and zooms, around a pivot shifted by orbitInitialOffset; the
        // orbit angles are never changed here.
        bool positionUpdated = firstFrameInNewMode;

        if (inputEnabled && !InputManager.inputConsumed)
        {
            bool positionInput = InputManager.middleMouseButton.down;
            bool slowMode = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool resetLookAt = Input.GetKey(KeyCode.Space) || Input.GetKey(KeyCode.Home) || Input.GetKey(KeyCode.Backspace);

            Vector2 mouseDelta = InputManager.mouseDelta;
            float mouseScroll = InputManager.mouseScrollWheelDelta;

            float orbitScaleDistance = (slowMode) ? ORBIT_SCALE_DISTANCE_SLOW : ORBIT_SCALE_DISTANCE;
            float orbitScaleMovement = (slowMode) ? ORBIT_SCALE_MOVEMENT_SLOW : ORBIT_SCALE_MOVEMENT;

            if (resetLookAt)
                orbit.positionOffset = Vector3.zero;

            //Keyboard input
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.Q) || Input.GetKey(KeyCode.E) || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
            {
                mouseDelta = Vector2.zero;
                mouseScroll = 0;

                if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.LeftArrow))
                {
                    if (Input.GetKey(KeyCode.LeftArrow)) { mouseDelta.x += 1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.RightArrow)) { mouseDelta.x += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.UpArrow)) { mouseDelta.y += -1.0f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.DownArrow)) { mouseDelta.y += 1.0f * Time.deltaTime; }

                    positionInput = true;
                }
                else
                {
                    // WASD zero the mouse input but add nothing in this mode, so they only freeze
                    // mouse panning.
                    if (Input.GetKey(KeyCode.Q)) { mouseScroll += -0.025f * Time.deltaTime; }
                    if (Input.GetKey(KeyCode.E)) { mouseScroll += 0.025f * Time.deltaTime; }
                }
            }

            if (positionInput && mouseDelta.x != 0)
            {
                // The pan is taken along the camera's right axis, but only its world Z part is
                // kept, clamped to -15..5.
                orbit.positionOffset += (-transform.right * mouseDelta.x) * orbitScaleMovement;
                orbit.positionOffset.x = 0.0f;
                orbit.positionOffset.y = 0.0f;
                orbit.positionOffset.z = Mathf.Clamp(orbit.positionOffset.z, -15.0f, 5.0f);
                positionUpdated = true;
            }

            if (mouseScroll != 0)
            {
                // Distance is not clamped here because every recompute below clamps it to 10..60.
                orbit.distance -= mouseScroll * orbitScaleDistance;
                positionUpdated = true;
            }
        }

        if (positionUpdated)
        {
            orbit.distance = Mathf.Clamp(orbit.distance, 10.0f, 60.0f);
            // The pivot is orbitTargetPosition plus orbitInitialOffset plus the pan offset.
            transform.position = orbitTargetPosition + orbitInitialOffset + orbit.positionOffset + (Quaternion.Euler(orbit.angleX, orbit.angleY, 0) * new Vector3(0, 0, -orbit.distance));
            transform.LookAt(orbitTargetPosition + orbitInitialOffset + orbit.positionOffset);
        }
    }

    //zoom in
    void UpdateAimDownSight()
    {
        // Moves the camera relative to targetPosition along world Y (left-drag) and Z (scroll),
        // leaving rotation untouched.
        bool positionUpdated = firstFrameInNewMode;

        if (inputEnabled && !InputManager.inputConsumed)
        {
            bool positionInput = InputManager.leftMouseButton.down;
            Vector2 mouseDelta = InputManager.mouseDelta;
            float mouseScroll = InputManager.mouseScrollWheelDelta;

            // Space lowers both scales for finer control.
            float orbitScaleMovement = 5.0f;
            float orbitScaleDistance = 25.0f;

            if (Input.GetKey(KeyCode.Space))
            {
                orbitScaleMovement = 1.0f;
                orbitScaleDistance = 5.0f;
            }

			if (positionInput && mouseDelta.y != 0)
            {
				// Dragging with positive y lowers the camera; the offset stays within -0.25..1.0.
				aimDownOffsetY -= mouseDelta.y * orbitScaleMovement;
				aimDownOffsetY = Mathf.Clamp(aimDownOffsetY, -0.25f, 1.0f);
                positionUpdated = true;
            }
            
            if (mouseScroll != 0)
            {
				// Scroll moves along world Z within -1.25..1.25.
				aimDownOffsetZ -= mouseScroll * orbitScaleDistance;
				aimDownOffsetZ = Mathf.Clamp(aimDownOffsetZ, -1.25f, 1.25f);
                positionUpdated = true;
            }
        }

        if (positionUpdated)
        {
            // Only the position is written, so the rotation left by the previous mode remains.
            transform.position = targetPosition + new Vector3(0.0f, aimDownOffsetY, aimDownOffsetZ);
        }
    }

    //MonoBehaviour

    public void LateUpdate()
    {
        // Static returns before the switch; an unknown mode only logs a warning.
        if (currentMode == CustomCameraMode.Static)
            return;

        switch (currentMode)
        {
            case CustomCameraMode.Transitioning:
                UpdateTransition();
                break;
            case CustomCameraMode.Orbit:
                UpdateOrbit();
                break;
            case CustomCameraMode.LimitedOrbit:
                UpdateLimitedOrbit();
                break;
            case CustomCameraMode.ZPanAndZoom:
                UpdateZPanAndZoom();
                break;
			case CustomCameraMode.AimDownSight:
				UpdateAimDownSight();
				break;
            default:
                Debug.LogWarning("[CustomCamera] Invalid mode");
                break;
        }
    }

    void StartTransition(string _animation, bool _hasOrbitTarget)
    {
        // A transition started during another stops the earlier clip, and the new blend starts
        // from wherever the camera is now.
        if (playingAnimation != null)
        {
            GetComponent<Animation>().Stop(playingAnimation);
        }

        currentMode = CustomCameraMode.Transitioning;

        // The start pose must be captured before the orbit path rewrites the target.
        originalPosition = this.transform.position;
        originalRotation = this.transform.rotation;
        originalFieldOfView = GetComponent<Camera>().fieldOfView;

        if (_hasOrbitTarget)
            SetTargetPositionFromOrbitInformation();

        transitionPositionPercent = 0;
        transitionRotationPercent = 0;
        transitionFieldOfViewPercent = 0;

        // VerifyAnimation falls back to the default clip for a null or unknown name.
        PlayAnimation(VerifyAnimation(_animation));
    }

    void SetTargetPositionFromOrbitInformation()
    {
        // With an initial orbit, the target is placed on that orbit, with the values clamped to
        // the limits if both limits exist and copied whole otherwise. Without one, the orbit is
        // derived from the existing targetPosition.
        if (initialOrbit != null)
        {
            if (minimumOrbit != null && maximumOrbit != null)
            {
                orbit.angleX = Mathf.Clamp(initialOrbit.angleX, minimumOrbit.angleX, maximumOrbit.angleX);
                orbit.angleY = Mathf.Clamp(initialOrbit.angleY, minimumOrbit.angleY, maximumOrbit.angleY);
                orbit.distance = Mathf.Clamp(initialOrbit.distance, minimumOrbit.distance, maximumOrbit.distance);
                orbit.positionOffset = Vector3.zero;

                // The clamped values are still used; the error only reports that the initial orbit
                // lay outside the limits.
                if (initialOrbit.angleX != orbit.angleX || initialOrbit.angleY != orbit.angleY || initialOrbit.distance != orbit.distance)
                    Debug.LogError("[CustomCamera] Orbit initial position is outside of the specified orbit limits");
            }
            else
                orbit.Clone(initialOrbit);

            // This vector points from the camera to the pivot, so subtracting it places the camera
            // and looking along it faces the pivot.
            Vector3 vector = Quaternion.Euler(orbit.angleX, orbit.angleY, 0) * new Vector3(0, 0, orbit.distance);
            
            targetPosition = orbitTargetPosition - vector;
            targetRotation.SetLookRotation(vector);
        }
        else
        {
            // For example, target (0, 0, -10) and pivot (0, 0, 0) give vector (0, 0, 10), identity
            // rotation, angles 0 and 0, and distance 10.
            Vector3 vector = orbitTargetPosition - targetPosition;
            targetRotation.SetLookRotation(vector);
            
            Vector3 angles = targetRotation.eulerAngles;
            // eulerAngles are in 0..360, so wrapping turns 350 into -10 to match the clamp ranges.
            orbit.angleX = WrapAngle(angles.x);
            orbit.angleY = WrapAngle(angles.y);
            orbit.distance = vector.magnitude;
            orbit.positionOffset = Vector3.zero;

            if (minimumOrbit != null && maximumOrbit != null)
            {
                orbit.angleX = Mathf.Clamp(orbit.angleX, minimumOrbit.angleX, maximumOrbit.angleX);
                orbit.angleY = Mathf.Clamp(orbit.angleY, minimumOrbit.angleY, maximumOrbit.angleY);
                orbit.distance = Mathf.Clamp(orbit.distance, minimumOrbit.distance, maximumOrbit.distance);
            }
        }
    }

    string VerifyAnimation(string _animation)
    {
        // A null name uses the default clip without checking that it exists.
        if (_animation == null)
            return defaultAnimation;

        // Enumerating the Animation component yields its clip states; an exact name match is
        // needed.
        foreach (AnimationState state in GetComponent<Animation>())
        {
            if (state.name == _animation)
                return _animation;
        }

        Debug.LogWarning("[CustomCamera] Could not find specified animation " + _animation + " using default animation");
        return defaultAnimation;
    }

    void PlayAnimation(string _animation)
    {
        playingAnimation = _animation;
        GetComponent<Animation>().Play(playingAnimation);
    }

    /// <summary>
    /// Shifts by whole turns into -180..180. For example, 540 becomes 180, and -190 becomes 170.
    /// </summary>
    float WrapAngle(float angle)
    {
        while (angle < -180) { angle += 360; }
        while (angle > 180) { angle -= 360; }

        return angle;
    }
}
