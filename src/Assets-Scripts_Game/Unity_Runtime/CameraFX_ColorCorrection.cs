/*
 * Wraps the main camera's ColorCorrectionCurves effect as a photo effect with fixed colour presets
 * instead of sliders. Each preset is a trio of red, green and blue AnimationCurves. SetCurves,
 * started as a coroutine through ModeManager, swaps the trio into the component after a short
 * delay and records the choice in CurrentCurve. Button events select presets only while the effect
 * is enabled. The saved state is the enabled flag plus the preset's enum number. Copy and Restore
 * transfer the channels between cameras and then have the receiving component re-check resources
 * and update its parameters.
 */
using System.Collections;
using UnityEngine;

public class CameraFX_ColorCorrection : CameraFX
{
	/// <summary>
	/// Resolved on Camera.main at construction, so the main camera must already hold a
	/// ColorCorrectionCurves component.
	/// </summary>
	public UnityStandardAssets.ImageEffects.ColorCorrectionCurves cameraFX_Component =
		(UnityStandardAssets.ImageEffects.ColorCorrectionCurves)Camera.main.GetComponent("ColorCorrectionCurves");

	/// <summary>
	/// Filled by the constructor from the component's channels as they are at that moment;
	/// SetCurves falls back to these for AC_Default and for any unlisted value.
	/// </summary>
	public AnimationCurve curveDefault_R;
	public AnimationCurve curveDefault_G;
	public AnimationCurve curveDefault_B;

	/// <summary>
	/// Keyframes are (time, value, inTangent, outTangent) spanning input 0 to 1; each named preset
	/// below sets all three channels, and where one channel is the straight 0→1 line, that channel
	/// is left unchanged.
	/// </summary>
	public AnimationCurve curveCool_R =
		new AnimationCurve(new Keyframe(0f, 0f, 0.9030697f, 0.9030697f),
		                   new Keyframe(0.7634275f, 0.6894282f, 0.8082473f, 0.8082473f),
		                   new Keyframe(1f, 0.8476563f, 0.713425f, 0.713425f));
	public AnimationCurve curveCool_G =
		new AnimationCurve(new Keyframe(0f, 0f, 1.034f, 1.034f),
		                   new Keyframe(0.6099859f, 0.6307255f, 0.6916847f, 0.6916847f),
		                   new Keyframe(1f, 0.765625f, 0.3493692f, 0.3493692f));
	public AnimationCurve curveCool_B =
		new AnimationCurve(new Keyframe(0f, 0f, 0.5198206f, 0.5198206f),
		                   new Keyframe(0.03391677f, 0.01763064f, 0.7683393f, 0.7683393f),
		                   new Keyframe(1f, 1f, 1.016858f, 1.016858f));

	public AnimationCurve curveWarm_R =
		new AnimationCurve(new Keyframe(0f, 0f, 1.088109f, 1.088109f),
		                   new Keyframe(0.7450412f, 0.8106859f, 0.9153185f, 0.9153185f),
		                   new Keyframe(1f, 1f, 0.7425283f, 0.7425283f));
	public AnimationCurve curveWarm_G =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(0.8753726f, 0.8807939f, 1.000166f, 1.000166f),
		                   new Keyframe(1f, 1f, 1f, 1f));
	public AnimationCurve curveWarm_B =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(1f, 1f, 1f, 1f));

	public AnimationCurve curveCoolBlue_R =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(0.5980563f, 0.5632054f, 1.000166f, 1.000166f),
		                   new Keyframe(1f, 1f, 0.8984138f, 0.8984138f));
	public AnimationCurve curveCoolBlue_G =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(1f, 1f, 1f, 1f));
	public AnimationCurve curveCoolBlue_B =
		new AnimationCurve(new Keyframe(0f, 0f, 1.049143f, 1.049143f),
		                   new Keyframe(0.7788679f, 0.817144f, 0.9380258f, 0.9380258f),
		                   new Keyframe(1f, 1f, 0.8269083f, 0.8269083f));

	public AnimationCurve curveMountain_R =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(0.6665388f, 0.8307835f, 1.217078f, 1.217078f),
		                   new Keyframe(1f, 1f, 0.1673203f, 0.1673203f));
	public AnimationCurve curveMountain_G =
		new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f),
		                   new Keyframe(1f, 1f, 1f, 1f));
	public AnimationCurve curveMountain_B =
		new AnimationCurve(new Keyframe(0f, 0f, 0.90851f, 0.90851f),
		                   new Keyframe(0.4823698f, 0.4382378f, 0.9968839f, 0.9968839f),
		                   new Keyframe(1f, 1f, 1.085258f, 1.085258f));

	/// <summary>
	/// Holds the last preset applied by SetCurves and is what Get_FXValues saves; it stays at
	/// AC_Default (0) until SetCurves completes once.
	/// </summary>
	public _AnimCurves CurrentCurve;

	public CameraFX_ColorCorrection()
		: base("Photo_FX_ColorCorrection")
	{
		FXName = "Color Correction";
		DisplayName = "Color Correction";

		curveDefault_R = cameraFX_Component.redChannel;
		curveDefault_G = cameraFX_Component.greenChannel;
		curveDefault_B = cameraFX_Component.blueChannel;
	}

	public override void CopyFX_Component(ref Camera _dest)
	{
		UnityStandardAssets.ImageEffects.ColorCorrectionCurves target =
			(UnityStandardAssets.ImageEffects.ColorCorrectionCurves)_dest.GetComponent("ColorCorrectionCurves");
		target.enabled = cameraFX_Component.enabled;
		target.redChannel = cameraFX_Component.redChannel;
		target.greenChannel = cameraFX_Component.greenChannel;
		target.blueChannel = cameraFX_Component.blueChannel;
		// After the channels are swapped, these calls make the target rebuild from the new curves
		// instead of keeping what it last computed.
		target.CheckResources();
		target.UpdateParameters();
	}

	public override void RestoreFX_Component(ref Camera _source)
	{
		UnityStandardAssets.ImageEffects.ColorCorrectionCurves target =
			(UnityStandardAssets.ImageEffects.ColorCorrectionCurves)_source.GetComponent("ColorCorrectionCurves");
		cameraFX_Component.enabled = target.enabled;
		cameraFX_Component.redChannel = target.redChannel;
		cameraFX_Component.greenChannel = target.greenChannel;
		cameraFX_Component.blueChannel = target.blueChannel;
		cameraFX_Component.CheckResources();
		cameraFX_Component.UpdateParameters();
	}

	public override bool Load()
	{
		UISceneData = UIManager.LoadScene(UISceneName, false, false);

		foreach (SceneElementInformation ele in UISceneData.elements)
		{
			switch (ele.element.name)
			{
				case "test":
					break;
				default:
					break;
			}
		}

		this.ShowUI(false);
		return true;
	}

	public override void Unload()
	{
		base.Unload();
	}

	public override void Update()
	{
	}

	public IEnumerator SetCurves(_AnimCurves curve)
	{
		// The wait means a preset appears a quarter second after the request; a second request
		// inside that window lands last and wins.
		yield return new WaitForSeconds(0.25f);
		switch (curve)
		{
			case _AnimCurves.AC_Cool:
				cameraFX_Component.redChannel = curveCool_R;
				cameraFX_Component.greenChannel = curveCool_G;
				cameraFX_Component.blueChannel = curveCool_B;
				break;
			case _AnimCurves.AC_Warm:
				cameraFX_Component.redChannel = curveWarm_R;
				cameraFX_Component.greenChannel = curveWarm_G;
				cameraFX_Component.blueChannel = curveWarm_B;
				break;
			case _AnimCurves.AC_CoolBlue:
				cameraFX_Component.redChannel = curveCoolBlue_R;
				cameraFX_Component.greenChannel = curveCoolBlue_G;
				cameraFX_Component.blueChannel = curveCoolBlue_B;
				break;
			case _AnimCurves.AC_MountainLight:
				cameraFX_Component.redChannel = curveMountain_R;
				cameraFX_Component.greenChannel = curveMountain_G;
				cameraFX_Component.blueChannel = curveMountain_B;
				break;
			// Also catches integers outside the enum that Set_FXValues casts in: a saved "7"
			// applies the default curves, but CurrentCurve still records 7.
			default:
				cameraFX_Component.redChannel = curveDefault_R;
				cameraFX_Component.greenChannel = curveDefault_G;
				cameraFX_Component.blueChannel = curveDefault_B;
				break;
		}

		CurrentCurve = curve;
		cameraFX_Component.UpdateParameters();
	}

	public override void EnableFX(bool _value)
	{
		// Turning the effect on from off also refreshes resources and parameters. Asking to turn
		// it off when it is already off changes nothing.
		if (_value == true && cameraFX_Component.enabled == false)
		{
			Debug.Log("[CameraFX " + FXName + "] - Enabled");
			cameraFX_Component.enabled = _value;
			cameraFX_Component.CheckResources();
			cameraFX_Component.UpdateParameters();
		}
		else if (cameraFX_Component.enabled == true)
		{
			Debug.Log("[CameraFX " + FXName + "] - Disabled");
			cameraFX_Component.enabled = _value;
		}
	}

	public override void ShowUI(bool _value)
	{
		UISceneData.hidden = !_value;

		if (_value == true)
		{
			Debug.Log("[CameraFX " + FXName + "] - Visible");
		}
		else
		{
			Debug.Log("[CameraFX " + FXName + "] - Hidden");
		}
	}

	public override bool GetEnabledState()
	{
		return cameraFX_Component.enabled;
	}

	// ------------------------------------------------------------
	// ProcessEvent - used to process messages from UI interactions.
	// ------------------------------------------------------------
	public override bool ProcessEvent(string _eventHash, string _value, string _value2)
	{
		switch (_eventHash)
		{
			case "Button_Cool":
				// Preset buttons are ignored while the effect is disabled, so CurrentCurve can
				// only change while it is on.
				if (GetEnabledState() == true)
				{
					ModeManager.Coroutine(
						SetCurves(_AnimCurves.AC_Cool));
				}
				break;
			case "Button_Warm":
				if (GetEnabledState() == true)
				{
					ModeManager.Coroutine(
						SetCurves(_AnimCurves.AC_Warm));
				}
				break;
			case "Button_CoolBlue":
				if (GetEnabledState() == true)
				{
					ModeManager.Coroutine(
						SetCurves(_AnimCurves.AC_CoolBlue));
				}
				break;
			case "Button_MountainLight":
				if (GetEnabledState() == true)
				{
					ModeManager.Coroutine(
						SetCurves(_AnimCurves.AC_MountainLight));
				}
				break;
			case "Button_Default":
				if (GetEnabledState() == true)
				{
					ModeManager.Coroutine(
						SetCurves(_AnimCurves.AC_Default));
				}
				break;
			case "DropdownToggleChanged":
				Debug.Log("[CameraFX " + FXName + "] Toggled " + _value2);
				// bool.Parse throws unless _value2 is "true" or "false" (case-insensitive); the
				// method returns false in every case.
				bool toggleState = bool.Parse(_value2);
				EnableFX(toggleState);
				break;
			case "DropdownSelectionChanged":
				bool selectedState = bool.Parse(_value2);
				ShowUI(selectedState);
				break;
			default:
				break;
		}

		return false;
	}

	public override string Get_FXValues()
	{
		string values = cameraFX_Component.enabled.ToString().ToLower() + ",";
		// Example: enabled with the warm preset gives "true,2,", since AC_Warm is the third enum
		// member (value 2).
		values += ((int)CurrentCurve).ToString() + ",";
		return values;
	}

	public override void Set_FXValues(string _values)
	{
		string[] valueSplitter = _values.Split(',');

		bool fxState = false;
		bool successfulParse = bool.TryParse(valueSplitter[0], out fxState);
		int saveState = 0;
		// Uses the current culture, unlike the float parsing in the other effects; this is
		// harmless for plain integers such as "2".
		successfulParse &= int.TryParse(valueSplitter[1], out saveState);
		if (successfulParse == true)
		{
			cameraFX_Component.enabled = fxState;
			// When the saved state is off, the component is only disabled; no curves are applied
			// and CurrentCurve keeps its previous value.
			if (fxState == true)
			{
				cameraFX_Component.CheckResources();
				ModeManager.Coroutine(
					SetCurves((_AnimCurves)saveState));
			}
		}
		else
		{
			Debug.LogError("[CameraFX " + FXName + "] Set_FXValues() Failed Parsing");
		}
	}

	/// <summary>
	/// The numeric values, counting from 0, are what Get_FXValues stores; changing the member order
	/// changes what saved strings mean.
	/// </summary>
	public enum _AnimCurves
	{
		AC_Default,
		AC_Cool,
		AC_Warm,
		AC_CoolBlue,
		AC_MountainLight
	}
}
