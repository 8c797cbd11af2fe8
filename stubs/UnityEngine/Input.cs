// Stand-in for the Unity engine (UnityEngine.dll): touch and keyboard input, which the host sets for the coming
// frame. Touch positions are in screen pixels with the origin at the bottom left, as on the device.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId;
		public Vector2 position;
		public Vector2 deltaPosition;
		public float deltaTime;
		public int tapCount;
		public TouchPhase phase;
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Home = 278, End = 279,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306
	}

	public static class Input
	{
		static List<Touch> pendingTouches = new List<Touch>();
		static List<KeyCode> pendingKeys = new List<KeyCode>();
		static Touch[] frameTouches = new Touch[0];
		static List<KeyCode> frameKeys = new List<KeyCode>();

		// the host's touches and held keys for the coming frame
		public static void AddTouch(Touch touch) { pendingTouches.Add(touch); }
		public static void HoldKey(KeyCode key) { pendingKeys.Add(key); }

		internal static void BeginFrame()
		{
			frameTouches = pendingTouches.ToArray();
			frameKeys = pendingKeys;
			pendingTouches = new List<Touch>();
			pendingKeys = new List<KeyCode>();
		}

		internal static void EndFrame()
		{
			frameTouches = new Touch[0];
			frameKeys = new List<KeyCode>();
		}

		public static int touchCount { get { return frameTouches.Length; } }
		public static Touch[] touches { get { return (Touch[])frameTouches.Clone(); } }
		public static Touch GetTouch(int index) { return frameTouches[index]; }
		public static bool GetKey(KeyCode key) { return frameKeys.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return frameKeys.Contains(key); }
		public static Vector3 mousePosition { get { return frameTouches.Length > 0 ? (Vector3)frameTouches[0].position : Vector3.zero; } }
		public static bool multiTouchEnabled = true;
	}
}
