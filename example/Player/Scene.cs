// The scene of the Unity player: the objects and components the game's scripts expect, with their inspector values.
using System;
using UnityEngine;
using UnityStandardAssets.ImageEffects;

static class Scene
{
	static readonly Type[] ImageEffects =
	{
		typeof(Antialiasing), typeof(BloomAndFlares), typeof(ColorCorrectionCurves), typeof(ContrastEnhance), typeof(DepthOfField), typeof(Fisheye),
		typeof(Grayscale), typeof(NoiseAndGrain), typeof(ScreenSpaceAmbientOcclusion), typeof(SepiaTone), typeof(VignetteAndChromaticAberration),
	};

	// the camera transitions the scripts play, as clips on the main camera
	static readonly string[] CameraClips = { "Transition", "Gun_Porn_LONG", "ExplodeTransition" };

	public static void Build()
	{
		GameObject mainCamera = Inactive("Main Camera", null);
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>().fieldOfView = 45f;
		Animation animation = mainCamera.AddComponent<Animation>();
		foreach (string clip in CameraClips) animation.AddClip(new AnimationClip { name = clip, length = 1f }, clip);
		mainCamera.AddComponent<AudioSource>();
		mainCamera.AddComponent<CustomCamera>();
		foreach (Type effect in ImageEffects) mainCamera.AddComponent(effect);
		mainCamera.AddComponent<CameraManager>();
		Light directional = Inactive("CameraDirectional", mainCamera.transform).AddComponent<Light>();
		directional.type = LightType.Directional;
		directional.gameObject.SetActive(true);

		GameObject screenshotCamera = Inactive("SS_Camera", null);
		screenshotCamera.AddComponent<Camera>().enabled = false;
		foreach (Type effect in ImageEffects) screenshotCamera.AddComponent(effect);

		GameObject managers = Inactive("Managers", null);
		managers.AddComponent<ModeManager>();
		UIManager ui = managers.AddComponent<UIManager>();
		ui.guiSkin = ScriptableObject.CreateInstance<GUISkin>();
		ui.guiSkin_iPad = ScriptableObject.CreateInstance<GUISkin>();
		ui.guiSkin_iPad_NoBars = ScriptableObject.CreateInstance<GUISkin>();
		ui.guiSkin_iPadMini = ScriptableObject.CreateInstance<GUISkin>();
		ui.guiSkin_iPadMini_NoBars = ScriptableObject.CreateInstance<GUISkin>();
		managers.AddComponent<WebUtils>().target = WebUtils.WebLocation.Intranet_Testing;
		managers.AddComponent<OEMManager>();
		managers.AddComponent<InputManager>();
		managers.AddComponent<FontManager>();

		// the 3D nodes sit under the managers, whose InputManager sends taps to the colliders below it
		GameObject gunstruction = new GameObject("Gunstruction");
		gunstruction.transform.parent = managers.transform;
		foreach (string node in new[] { "Room_Node", SceneUtils.GunModelNodeName, SceneUtils.PartInfoNodeName })
		{
			new GameObject(node).transform.parent = gunstruction.transform;
		}
		// the accessories' float area, with the point where a new accessory of each category appears, above and below the gun (a light's mount on the light's tube)
		GameObject floatArea = new GameObject(SceneUtils.AccessoriesFloatAreaNodeName);
		floatArea.transform.parent = gunstruction.transform;
		GameObject accessoriesGroups = new GameObject("AccessoriesGroups");
		accessoriesGroups.transform.parent = floatArea.transform;
		foreach (var spawn in new[] { ("RedDot", 0f, 13f, -4f), ("FlashLight", 0f, 13f, -14f), ("Scope", 0f, 13f, 8f), ("MountOptic", 0f, -13f, -4f), ("MountLight", 0f, 12f, -14f) })
		{
			GameObject point = new GameObject(SceneUtils.AccessorySpawnPointPrefix + spawn.Item1);
			point.transform.parent = accessoriesGroups.transform;
			point.transform.position = new Vector3(spawn.Item2, spawn.Item3, spawn.Item4);
		}
		Light lowResLight = new GameObject("LowResLight").AddComponent<Light>();
		lowResLight.transform.parent = gunstruction.transform;
		lowResLight.enabled = false;

		mainCamera.SetActive(true);
		screenshotCamera.SetActive(true);
		managers.SetActive(true);
	}

	// an object whose components get their inspector values before Awake, as a scene's objects do
	static GameObject Inactive(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		go.transform.parent = parent;
		return go;
	}
}
