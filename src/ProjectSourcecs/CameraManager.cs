/*
 * Gives static access to the main camera's CustomCamera script. Awake caches Camera.main and its
 * CustomCamera, switches off shadows on every light under that camera, remembers the light named
 * CameraDirectional, and loads named CameraSettings into a shared dictionary. Every other static
 * member except TurnOffSSAO first calls InvalidMainCamera. If the camera or script is missing, it
 * logs and returns, yielding null where a value is expected; otherwise it forwards to
 * CustomCamera. Lookups by name use cameraSettings, and an unknown name only logs a warning. All
 * state is static, so these calls fail the check until an Awake has succeeded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;

public class CameraManager : MonoBehaviour {
    private static Camera mainCamera = null;
    private static CustomCamera mainCameraScript;
    public static Dictionary<string, CameraSettings> cameraSettings;
    public static Light CameraDirectionalLight;

    public CameraManager() {
    }

    /// <summary>
    /// The warnings do not stop a second instance: it still overwrites the cached camera and
    /// script. If Camera.main or CustomCamera is missing, Awake returns before loading settings.
    /// </summary>
    public void Awake() {
        if (mainCamera != null) {
            Debug.LogWarning("[CameraManager] CameraManager script already initialized (On too many cameras?)");
        }

        if (mainCameraScript != null) {
            Debug.LogWarning("[CameraManager] CameraManager script already initialized (On too many cameras?)");
        }

        mainCamera = Camera.main;

        if (mainCamera == null) {
            Debug.LogError("[CameraManager] Could not find Main Camera");
            return;
        }

        mainCameraScript = mainCamera.GetComponent<CustomCamera>();
        if (mainCameraScript == null) {
            Debug.LogError("[CameraManager] Could not find CustomCamera component in Main Camera");
            return;
        }

        Light[] lights = mainCamera.GetComponentsInChildren<Light>();
        for (int i = 0; i < lights.Length; ++i) {
            lights[i].shadows = LightShadows.None;
            // The name compare ignores case. If several lights match, the last one in
            // GetComponentsInChildren order wins.
            if (string.Compare(lights[i].name, "CameraDirectional", true) == 0) {
                CameraDirectionalLight = lights[i];
            }
        }

        LoadCameraSettings("Data/CameraSettings");
    }

    /// <summary>
    /// This does not go through InvalidMainCamera, so it does nothing, without logging, when there
    /// is no camera or no SSAO component.
    /// </summary>
    public static void TurnOffSSAO() {
        if (mainCamera != null) {
            UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion ssao = mainCamera.gameObject.GetComponent<UnityStandardAssets.ImageEffects.ScreenSpaceAmbientOcclusion>();
            if (ssao != null) {
                ssao.enabled = false;
            }
        }
    }

    /// <summary>
    /// The error text names TransitionToCameraSettings whichever public method failed the check.
    /// </summary>
    private static bool InvalidMainCamera() {
        if (mainCamera == null || mainCameraScript == null) {
            Debug.LogError("[CameraManager] Can not run CameraManager.TransitionToCameraSettings() due to missing required components");
            return true;
        }
        return false;
    }

    public static void SetTargetFromTransform(Transform _transform) {
        if (InvalidMainCamera()) {
            return;
        }

        mainCameraScript.SetTargetFromTransform(_transform);
    }

    public static void SetTargetFromCameraSettings(string _settingsName) {
        if (InvalidMainCamera()) {
            return;
        }
        // A null dictionary, which happens when loading failed or Awake returned early, is treated
        // the same as an unknown name.
        if (cameraSettings != null && cameraSettings.ContainsKey(_settingsName)) {
            mainCameraScript.SetTargetFromCameraSettings(cameraSettings[_settingsName]);
        } else {
            Debug.LogWarning("[CameraManager] Failed to find specified camera settings: " + _settingsName);
        }
    }

    public static void SetTargetFromCameraSettings(CameraSettings _settings) {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetTargetFromCameraSettings(_settings);
    }

    public static void SetOrbitTargetFromTransform(Transform _orbitTransform, OrbitCameraInfo _initialOrbit = null, OrbitCameraInfo _minimumOrbit = null, OrbitCameraInfo _maximumOrbit = null) {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetOrbitTargetFromTransform(_orbitTransform, _initialOrbit, _minimumOrbit, _maximumOrbit);
    }

    public static void SetOrbitInfoFromCameraSettings(CameraSettings _settings) {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetOrbitInfoFromCameraSettings(_settings);
    }

    public static void SetOrbitInfoFromCameraSettings(string _settingsName) {
        if (InvalidMainCamera()) {
            return;
        }
        if (cameraSettings != null && cameraSettings.ContainsKey(_settingsName)) {
            mainCameraScript.SetOrbitInfoFromCameraSettings(cameraSettings[_settingsName]);
        } else {
            Debug.LogWarning("[CameraManager] Failed to find specified camera settings: " + _settingsName);
        }
    }

    public static void SnapToTarget(bool _hasOrbitTarget = false) {
        if (InvalidMainCamera()) {
            return;
        }

        mainCameraScript.SnapToTarget(_hasOrbitTarget);
    }

    public static void TransitionToTarget(string _animation, CustomCamera.TransitionEndedDelegate _delegate = null, bool _hasOrbitTarget = false) {
        if (InvalidMainCamera()) {
            return;
        }

        mainCameraScript.TransitionToTarget(_animation, _delegate, _hasOrbitTarget);
    }

    public static void TransitionToTarget(string _animation, CustomCameraMode _nextCameraMode, bool _hasOrbitTarget = false) {
        if (InvalidMainCamera()) {
            return;
        }

        mainCameraScript.TransitionToTarget(_animation, _nextCameraMode, _hasOrbitTarget);
    }

    public static void StaticMode() {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetMode(CustomCameraMode.Static);
    }

    public static void OrbitMode(bool _limited = false) {
        if (InvalidMainCamera()) {
            return;
        }
        if (_limited) {
            mainCameraScript.SetMode(CustomCameraMode.LimitedOrbit);
        } else {
            mainCameraScript.SetMode(CustomCameraMode.Orbit);
        }
    }

    public static void AimDownSightMode() {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetMode(CustomCameraMode.AimDownSight);
    }

    /// <summary>
    /// The mode is set before the offset is passed, so CustomCamera receives the offset while
    /// already in ZPanAndZoom mode.
    /// </summary>
    public static void ZPanAndZoom(Vector3 _initialOffset) {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.SetMode(CustomCameraMode.ZPanAndZoom);
        mainCameraScript.SetInitalOffset(_initialOffset);
    }

    public static void EnableInput(bool _enable) {
        if (InvalidMainCamera()) {
            return;
        }
        mainCameraScript.EnableInput(_enable);
    }

    public static CameraSettings GetCurrentCameraSettings() {
        if (InvalidMainCamera()) {
            return null;
        }
        return mainCameraScript.GetCurrentCameraSettings();
    }

    /// <summary>
    /// Returns false when the file has no CameraSettings root and leaves the dictionary untouched.
    /// The dictionary is created once and reused, so Dictionary.Add throws when a name repeats,
    /// whether in the file or from an earlier load. Nodes for which CreateFromXML returns null,
    /// because they have no name, are skipped.
    /// </summary>
    private static bool LoadCameraSettings(string _filePath) {
        Debug.Log("[CameraManager] Loading camera settings located in " + _filePath);

        XmlNode rootNode = XML.LoadRootXmlNodeFromFile(_filePath, "CameraSettings");
        if (rootNode == null) {
            return false;
        }

        if (cameraSettings == null) {
            cameraSettings = new Dictionary<string, CameraSettings>();
        }

        foreach (XmlNode node in rootNode.ChildNodes) {
            if (XML.InvalidXmlNode(node, "Settings")) {
                continue;
            }

            CameraSettings newSettings = CameraSettings.CreateFromXML(node);
            if (newSettings != null) {
                cameraSettings.Add(newSettings.name, newSettings);
            }
        }

        return true;
    }
}
