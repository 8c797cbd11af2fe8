/*
 * Turns touch input into mouse-style state held in static fields. Each LateUpdate sets
 * mousePosition and mouseDelta from the first touch and drives the left and middle
 * ButtonInformation objects through UpdateButtonInformation. It maps a two-finger pinch to
 * mouseScrollWheelDelta and asks UIManager whether the UI consumes the input. When a single touch
 * lifts, it raycasts the colliders under this object and sends OnMouseUpAsButton to each one hit.
 * TouchDeviceScroll is a separate static helper, called with the caller's scroll position each
 * frame, that follows a dragging finger and applies decaying momentum after release; SetupTouch
 * sets its drag factors.
 */
using Unity.IO.Compression;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Distance in pixels a touch must cover before TouchDeviceScroll reacts; smaller movements are
    /// ignored.
    /// </summary>
    public const int SCROLL_CUTOFF = 60;
    /// <summary>
    /// A press released within this many seconds counts as a click.
    /// </summary>
    public static float MAXIMUM_CLICK_TIME = 0.5f;
    public static Vector3 mousePosition;
    public static Vector2 mouseDelta;
    public static float mouseScrollWheelDelta;

    /// <summary>
    /// Recomputed through UIManager when a left or middle press starts or the pinch delta is
    /// non-zero, and cleared on release. clickConsumed keeps the value from the press.
    /// </summary>
    public static bool inputConsumed = false;
    public static bool clickConsumed = false;
    public static ButtonInformation leftMouseButton = new ButtonInformation();
    public static ButtonInformation rightMouseButton = new ButtonInformation();
    public static ButtonInformation middleMouseButton = new ButtonInformation();
    /// <summary>
    /// Pinch changes under 10 pixels count as no pinch. ZOOM_SPEED_MULT scales a pinch into
    /// mouseScrollWheelDelta; for example, 50 pixels gives 0.005.
    /// </summary>
    private static int ZOOM_DEAD_ZONE = 10;
    private static float ZOOM_SPEED_MULT = 0.0001f;
    /// <summary>
    /// Once pinching stops, each frame's Lerp keeps 10% of the delta, and magnitudes under 0.1 snap
    /// to zero; for example, 0.005 becomes 0.0005 and then 0.
    /// </summary>
    private static float ZOOM_INTERP_VALUE = 0.9f;
    private static float ZOOM_INTERP_CUTOFF = 0.1f;
    public float prevTouchDelta = 0.0f;

    public static Vector2 scrollStartPos = new Vector2();
    public static Vector2 touchStartPos = new Vector2();
    public static bool MovedThisFrame = false;

    private static float horizontalTouchDrag;
    private static float verticalTouchDrag;

    public static Vector2 scrollMomentum = Vector2.zero;
    /// <summary>
    /// Each frame momentum is multiplied by 1 - scrollFriction * deltaTime, about 0.97 at 60 fps; a
    /// component below minMomentum is set to zero.
    /// </summary>
    public static float scrollFriction = 1.9f;
    public static float minMomentum = 0.5f;
    public static float minMomentumDistancePctX = 0.75f;
    public static float minMomentumDistancePctY = 0.75f;

    private static Vector2 prevScrollPosition;
    const int NumTouchFramesToTrack = 5;
    /// <summary>
    /// Holds the last five drag positions and frame times, newest at index 0. They are reset to the
    /// start point on Began and shifted only while a drag is past SCROLL_CUTOFF.
    /// </summary>
    private static Vector2[] prevTouchPositions = new Vector2[NumTouchFramesToTrack];
    private static float[] prevtouchDTs = new float[NumTouchFramesToTrack];

    private void Start()
    {
        mousePosition = Vector3.zero;
        mouseDelta = Vector2.zero;
        mouseScrollWheelDelta = 0.0f;
    }


    /// <summary>
    /// Updates the button information.
    /// downLastFrame holds the state passed in on the previous call, so justDown and justUp
    /// only report a change relative to that call.
    /// </summary>
    public void UpdateButtonInformation(ButtonInformation _button, bool _down)
    {
        // clicked is true only on the call where a release comes less than MAXIMUM_CLICK_TIME
        // after the press; for example, pressed at 1.0 s and released at 1.3 s gives a click, but
        // released at 1.6 s does not.
        _button.clicked = false;
        if (_button.down && !_down)
        {
            _button.down = false;
            if (Time.time - _button.timeWhenPressed < MAXIMUM_CLICK_TIME)
            {
                _button.clicked = true;
            }
        }
        else if (!_button.down && _down)
        {
            _button.down = true;
            _button.timeWhenPressed = Time.time;
        }

        // Both edge flags last for a single call, because downLastFrame is overwritten at the end.
        _button.justDown = false;
        if (!_button.downLastFrame && _button.down)
            _button.justDown = true;

        _button.justUp = false;
        if (_button.downLastFrame && !_button.down)
            _button.justUp = true;

        _button.downLastFrame = _down;
    }

    private void Update()
    {
    }

    private void Update_2Fingers()
    {
        // Compares the gap between the two fingers now with the gap one frame earlier, found as
        // position minus deltaPosition; scroll is the growth, positive when the fingers spread.
        Vector2 currentTouchVec = Input.GetTouch(0).position - Input.GetTouch(1).position;
        Vector2 deltaTouchVec = (Input.GetTouch(0).position - Input.GetTouch(0).deltaPosition) - (Input.GetTouch(1).position - Input.GetTouch(1).deltaPosition);

        float scroll = currentTouchVec.magnitude - deltaTouchVec.magnitude;
        if (Input.GetTouch(0).phase == TouchPhase.Began)
        {
            prevTouchDelta = currentTouchVec.magnitude;
        }
        if (Mathf.Abs(scroll) < ZOOM_DEAD_ZONE)
        {
            scroll = 0.0f;
        }

        if (scroll == 0.0f)
        {
            if (mouseScrollWheelDelta != 0.0f)
            {
                mouseScrollWheelDelta = Mathf.Lerp(mouseScrollWheelDelta, 0.0f, ZOOM_INTERP_VALUE);
                if (Mathf.Abs(mouseScrollWheelDelta) < ZOOM_INTERP_CUTOFF)
                {
                    mouseScrollWheelDelta = 0.0f;
                }
            }

            // While two fingers hold without pinching, the middle button counts as down; a pinch
            // releases it.
            UpdateButtonInformation(middleMouseButton, true);
        }
        else
        {
            mouseScrollWheelDelta = scroll * ZOOM_SPEED_MULT;
            UpdateButtonInformation(middleMouseButton, false);
        }
    }

    // Update the mouse position, mouse delta, and mouse click from touch input.
    private void LateUpdate()
    {
        // mouseDelta is zeroed every frame and set only while the first touch is in the Moved
        // phase.
        mouseDelta = Vector2.zero;


        if (Input.touchCount > 0)
        {
            mousePosition = Input.GetTouch(0).position;
            // Exactly two touches act as pinch and middle button and release the left button; one
            // touch, or three or more, act as a left press.
            if (Input.touchCount == 2)
            {
                Update_2Fingers();
                UpdateButtonInformation(leftMouseButton, false);
            }
            else
            {
                UpdateButtonInformation(leftMouseButton, true);
                UpdateButtonInformation(middleMouseButton, false);
                if (Input.GetTouch(0).phase == TouchPhase.Ended)
                {
                    // When the first touch lifts, each collider in this object's hierarchy is
                    // tested against the main camera's ray through the touch point, up to 10000
                    // units. Each collider hit gets OnMouseUpAsButton, and a receiver is optional.
                    // A camera tagged MainCamera must exist.
                    Collider[] colliders = this.gameObject.GetComponentsInChildren<Collider>();
                    foreach (Collider collider in colliders)
                    {
                        Ray ray = Camera.main.ScreenPointToRay(Input.GetTouch(0).position);
                        RaycastHit hit = new RaycastHit();
                        if (collider.Raycast(ray, out hit, 10000.0f))
                        {
                            hit.collider.SendMessage("OnMouseUpAsButton", SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }


            if (Input.GetTouch(0).phase == TouchPhase.Moved)
            {
                // The pixel delta of the touch is scaled by frame time and by 0.1, so mouseDelta
                // is not in pixels.
                mouseDelta = Input.GetTouch(0).deltaPosition * Time.deltaTime * 0.1f;
            }
        }
        else
        {
            // With no touches, the zoom delta is cleared and both buttons are released.
            mouseScrollWheelDelta = 0.0f;
            UpdateButtonInformation(leftMouseButton, false);
            UpdateButtonInformation(middleMouseButton, false);
            prevTouchDelta = 0.0f;
        }


        // We need a slipmlified way of clearing input consumed flags so that we can reuse input in other
        // components, and broadcast input through game object messages.
        if (leftMouseButton.justDown)
        {
            // The UI decision is taken once per press and kept in clickConsumed until the next
            // press.
            inputConsumed = UIManager.UIConsumesInput();
            clickConsumed = inputConsumed;
        }

        if (leftMouseButton.justUp)
        {
            inputConsumed = false;
        }

        if (middleMouseButton.justDown)
        {
            inputConsumed = UIManager.UIConsumesInput();
            clickConsumed = inputConsumed;
        }

        if (middleMouseButton.justUp)
        {
            inputConsumed = false;
        }

        // Any non-zero pinch delta, including a value that is decaying, asks the UI again each
        // frame.
        if (mouseScrollWheelDelta != 0)
        {
            inputConsumed = UIManager.UIConsumesInput();
            clickConsumed = inputConsumed;
        }
    }

    /// <summary>
    /// The drag factors scale both finger offset and momentum in TouchDeviceScroll. They start at
    /// zero, and with zero factors a drag sets the position to zero.
    /// </summary>
    public static void SetupTouch(float _verticalScroll, float _horizontalScroll)
    {
        InputManager.horizontalTouchDrag = _horizontalScroll;
        InputManager.verticalTouchDrag = _verticalScroll;

        InputManager.scrollMomentum = Vector2.zero;
    }

    /// <summary>
    /// The argument's value is ignored; the result is always Vector2.zero, and momentum stops.
    /// </summary>
    public static Vector2 ResetScrollPosition(Vector2 scrollPosition)
    {
        scrollPosition = Vector2.zero;
        scrollMomentum = Vector2.zero;
        return scrollPosition;
    }

    public static void ResetAllButtons()
    {
        ResetButtonInformation(leftMouseButton);
        ResetButtonInformation(middleMouseButton);
        ResetButtonInformation(rightMouseButton);
    }

    /// <summary>
    /// Clearing downLastFrame means the next UpdateButtonInformation call with a press reports
    /// justDown.
    /// </summary>
    public static void ResetButtonInformation(ButtonInformation _button)
    {
        _button.clicked = false;
        _button.down = false;
        _button.justDown = false;
        _button.justUp = false;
        _button.downLastFrame = false;
        _button.timeWhenPressed = Time.time;
        _button.clicked = false;
    }

    /// <summary>
    /// Returns the caller's scroll position advanced by one frame. The caller must store the result
    /// and pass it back next frame, because momentum builds on it.
    /// </summary>
    public static Vector2 TouchDeviceScroll(Vector2 scrollPosition)
    {
        if (Input.touches.Length > 0)
        {
            // Grab the first (and probably only) finger.
            Touch touch = Input.touches[0];

            // Reset our momentum on the press-down or still-down callbacks.
            if (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Moved)
            {
                scrollMomentum = Vector2.zero;
            }

            // One frame of press down. Because we store our scroll in the environment,
            // (1) our concept of scroll is always the offset from the center, and 
            // (2) we store the content scroll in the environment, so that we don't have to
            //     regenerate the scroll position every time we query it.
            if (touch.phase == TouchPhase.Began)
            {
                MovedThisFrame = false;
                // The scroll value at the press is kept, and later frames compute the position
                // from it and the total finger offset rather than adding deltas.
                scrollStartPos = scrollPosition;
                touchStartPos = touch.position;

                for (int t = 0; t < prevTouchPositions.Length; ++t)
                {
                    prevTouchPositions[t] = touchStartPos;
                    prevtouchDTs[t] = 0.0f;
                }
            }

            // Still down, update the position and track the last few delta positions.
            if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
            {
                Vector2 currentTouchPosition = touch.position;
                Vector2 scrollDeltaPosition = currentTouchPosition - touchStartPos;

                // Short-circuit so we ignore subtle movements / initializations.
                if (Mathf.Abs(scrollDeltaPosition.magnitude) > SCROLL_CUTOFF)
                {
                    MovedThisFrame = true;

                    // Track the last few touch frames.
                    for (int t = prevTouchPositions.Length - 1; t > 0; t--)
                    {
                        prevTouchPositions[t] = prevTouchPositions[t - 1];
                        prevtouchDTs[t] = prevtouchDTs[t - 1];
                    }
                    prevTouchPositions[0] = currentTouchPosition;
                    prevtouchDTs[0] = Time.deltaTime;

                    // X moves against the finger and Y with it, and the drag factor multiplies the
                    // start value too; with factor 1, start x 10 and offset x 30 give x = -20.
                    scrollPosition.x = (scrollStartPos.x - scrollDeltaPosition.x) * horizontalTouchDrag;
                    scrollPosition.y = (scrollStartPos.y + scrollDeltaPosition.y) * verticalTouchDrag;
                }
                else
                {
                    //the touch movement was negligible so don't update anything.
                }
            }

            // Release our first finger, and set up our momentum for scrolling.
            else if (touch.phase == TouchPhase.Ended)
            {
                scrollStartPos = Vector2.zero;
                touchStartPos = Vector2.zero;
                scrollMomentum = Vector2.zero;

                Vector2 currentTouchPosition = touch.position;
                // The lift point is compared with the oldest tracked position. Only beyond
                // SCROLL_CUTOFF does momentum become the last frame's deltaPosition times the drag
                // factors, per second.
                Vector2 scrollDeltaPosition = currentTouchPosition - prevTouchPositions[prevTouchPositions.Length - 1];

                // Short-circuit so we ignore subtle movements / initializations.
                if (Mathf.Abs(scrollDeltaPosition.magnitude) > SCROLL_CUTOFF)
                {
                    float TimeSum = Time.deltaTime;
                    foreach (float dt in prevtouchDTs)
                    {
                        TimeSum += dt;
                    }
                    scrollMomentum.x = (scrollDeltaPosition.x * horizontalTouchDrag) / TimeSum;
                    scrollMomentum.y = (scrollDeltaPosition.y * verticalTouchDrag) / TimeSum;
                    scrollMomentum = new Vector2(touch.deltaPosition.x * horizontalTouchDrag, touch.deltaPosition.y * verticalTouchDrag) / Time.deltaTime;
                }
            }
        }

        // Began and Moved clear momentum, so it coasts only after a release. It moves in the same
        // directions as the drag and stops per component below minMomentum.
        if (scrollMomentum != Vector2.zero)
        {
            scrollPosition.x -= scrollMomentum.x * Time.deltaTime;
            scrollPosition.y += scrollMomentum.y * Time.deltaTime;
            scrollMomentum *= (1 - scrollFriction * Time.deltaTime);

            if (Mathf.Abs(scrollMomentum.x) < minMomentum)
                scrollMomentum.x = 0.0f;
            if (Mathf.Abs(scrollMomentum.y) < minMomentum)
                scrollMomentum.y = 0.0f;
        }

        return scrollPosition;
    }

    /// <summary>
    /// Per-button state changed in place by UpdateButtonInformation and read through the shared
    /// static instances.
    /// </summary>
    public class ButtonInformation
    {
        public bool justDown;
        public bool justUp;
        public bool downLastFrame;
        public bool down;
        public bool clicked;
        /// <summary>
        /// Time.time of the last press, used for the click window.
        /// </summary>
        public float timeWhenPressed;
    }
}
