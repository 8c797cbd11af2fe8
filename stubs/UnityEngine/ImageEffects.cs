// Stand-ins for Unity's Standard Assets image effects (UnityStandardAssets.ImageEffects): camera components
// that keep the settings the photo mode's filters set on them; there is no renderer to apply them.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class Antialiasing : MonoBehaviour { }

	public class BloomAndFlares : MonoBehaviour
	{
		public float bloomIntensity = 1f;
		public float bloomThreshold = 0.5f;
		public float sepBlurSpread = 1.5f;
	}

	public class ColorCorrectionCurves : MonoBehaviour
	{
		public AnimationCurve redChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public AnimationCurve greenChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		public AnimationCurve blueChannel = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));

		public bool CheckResources() { return true; }
		/// <summary>
		/// Empty here, so changed curves never reach a filter; in Standard Assets UpdateParameters
		/// rebuilds the colour ramp textures from the three curves.
		/// </summary>
		public void UpdateParameters() { }
	}

	public class ContrastEnhance : MonoBehaviour
	{
		public float intensity = 0.5f;
		public float blurSpread = 1f;
	}

	public class DepthOfField : MonoBehaviour
	{
		public float aperture = 0.5f;
		public float focalLength = 10f;
		public float focalSize = 0.05f;
		public float maxBlurSize = 2f;
	}

	public class Fisheye : MonoBehaviour
	{
		public float strengthX = 0.05f;
		public float strengthY = 0.05f;
	}

	public class Grayscale : MonoBehaviour
	{
		public float rampOffset;
	}

	public class NoiseAndGrain : MonoBehaviour
	{
		public float intensityMultiplier = 0.25f;
		public float blackIntensity;
		public float whiteIntensity = 1f;
	}

	public class ScreenSpaceAmbientOcclusion : MonoBehaviour { }

	public class SepiaTone : MonoBehaviour { }

	public class VignetteAndChromaticAberration : MonoBehaviour
	{
		public float intensity = 0.375f;
		public float chromaticAberration = 0.2f;
		public float blur = 0.1f;
		public float blurSpread = 0.75f;
	}
}
