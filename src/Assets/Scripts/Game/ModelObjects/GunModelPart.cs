/*
 * Represents one part of an assembled gun as a Unity component. It holds the part's catalog
 * information, its place in a tree of parent and child parts, its mount points, rails and attach
 * ranges, and its paint and highlight state. A part is made through CreateInstance,
 * LoadFromBundlePart or LoadFromXMLNode and given its information by SetPartInfo, which builds
 * placeholder mount transforms from prefab offsets. LoadPrefab or LoadPrefabFromBundle then bring
 * in the real model, and DownloadedCallbackCoroutine moves attached children from the placeholders
 * onto the real mounts before reapplying paint and override materials. Mounting goes through
 * SetParentPart or AttachToPossibleParentPart, which keep parentPart and the parent's child list
 * in step.
 */
using System.Xml;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using System.Linq;

public class GunModelPart : MonoBehaviour
{
    // data members
    private const int maximumExplodeFrames = 45;

    /// <summary>
    /// Resources.Load in LoadMaterials joins this folder with each material name.
    /// </summary>
    private const string MATERIAL_PATH = "Materials/";
    private const string SCRATCH_MATERIAL = "Holograph_SCRATCH_LowRes";
    private const string GHOST_MATERIAL = "Holograph_LowRes";
    private const string INCOMPATIBLE_MATERIAL = "Holograph_FUBAR_LowRes";
    private const string ANIMATION_INDICATOR_MATERIAL = "Holograph_Animated_LowRes";
    /// <summary>
    /// The override materials are shared by every part. LoadMaterials fills them lazily the first
    /// time any part runs Awake.
    /// </summary>
    private static Material ghostMaterial;
    private static Material incompatibleMaterial;
    private static Material animationIndicatorMaterial;
    
    // Mount Point Names
    private const string MNT_MAGAZINE = "MNT_Magazine";
    /// <summary>
    /// When a parent has a mount with this name, SetParentPart routes magazines and mag wells
    /// through the part mounted on it.
    /// </summary>
    private const string MNT_MAGWELLBLOCK = "MNT_MagWellBlock";

    /// <summary>
    /// Backing field for partInfo. Assign through the property so that the back-reference gets set.
    /// </summary>
    private PartInformation _PartInfo;
    /// <summary>
    /// Stays -1 until a loader assigns it. It is the first field of GenerateName and the parent
    /// index passed to gunModel.AddPartRecursive.
    /// </summary>
    public int uniqueIndex = -1;
    public GunModel gunModel;
    public GunModelPart parentPart;
    /// <summary>
    /// Name of the mount this part sits on. SetParentPart and FinishCopying set it, and
    /// AttachToPossibleParentPart reads it to look up a rail transform on a new parent.
    /// </summary>
    private string MountedToPointName = string.Empty;
    /// <summary>
    /// Parts mounted on this one. AddChild keeps entries unique. OnDestroy sets the list to null,
    /// and RemoveChild checks for that.
    /// </summary>
    public List<GunModelPart> childrenGunModelParts = new List<GunModelPart>();

    /// <summary>
    /// When true, OnCollisionEnter still runs its early checks but never records a collision or
    /// highlights the part.
    /// </summary>
    public bool ignoreCollisions;
    /// <summary>
    /// The four flags below are what ApplyMaterials reads to rebuild the override material after a
    /// load or a copy.
    /// </summary>
    public bool isScratchPart;
    public bool isIncompatible;
    public bool isGhosted;
    public bool isColliding;
    /// <summary>
    /// Other parts currently touching this one. The colliding highlight stays on while the list is
    /// non-empty.
    /// </summary>
    public List<GameObject> collidingObjects = new List<GameObject>();

    /// <summary>
    /// modelLoaded becomes true only at the end of DownloadedCallbackCoroutine. LoadFailed sets
    /// loadFailed instead.
    /// </summary>
    public bool modelLoaded = false;
    public bool loadFailed = false;
    /// <summary>
    /// DownloadedCallbackCoroutine reapplies this value through ShowPart to the renderers of a
    /// newly loaded model.
    /// </summary>
    public bool shown = true; // not gameObject.active, just it's shown

    /// <summary>
    /// FindMountPoints fills this list after each model load. Every paint and material change walks
    /// it, so those calls do nothing to the visuals until a model has loaded.
    /// </summary>
    public List<RendererInformation> renderers = new List<RendererInformation>();
    /// <summary>
    /// Holds transforms whose names start with "MNT"; the next field holds those starting with
    /// "UMNT". Both come from the prefab offsets first and are replaced by the model's own
    /// transforms after loading.
    /// </summary>
    public List<Transform> mountPoints = new List<Transform>();
    public List<Transform> accessoryMountPoints = new List<Transform>();

    /// <summary>
    /// The usual paths keep only one of colorSwatch and camoSwatch non-null. camoScale is 0 when
    /// color is in use.
    /// </summary>
    public ColorSwatch colorSwatch = null;
    public CamoSwatch camoSwatch = null;
    public float camoScale = 0;

    /// <summary>
    /// The parent saved by the first MoveToTransform. MoveToSavedTransform restores it and clears
    /// it.
    /// </summary>
    private Transform savedParentTransform = null;

    [System.NonSerialized]
    public BundleInformation partOfBundle = null;
    public BundlePart bundlePart = null;

    public float userPrice = 0.0f;

    // Moving to position
    public bool moveToTransform = false;
    /// <summary>
    /// SmoothDamp velocity state for the move in Update. SetParentTransform zeroes it when a new
    /// move starts.
    /// </summary>
    private Vector3 movePositionVelocity;
    private Vector3 moveRotationVelocity;
    public int movingFramesLeft = 0;

    /// <summary>
    /// Name of the clip whose last frame is shown. animationClips sets the order PlayNextAnimation
    /// cycles through.
    /// </summary>
    public string currentAnimation = null;
    public List<string> animationClips = null;

    /// <summary>
    /// Colliders built by GetMeshColliders. They start disabled until EnableMeshColliders(true) is
    /// called.
    /// </summary>
    public List<MeshCollider> meshColliders = null;

    /// <summary>
    /// Both lists are null, not empty, when the model has no rails or attach ranges.
    /// </summary>
    public List<RailInformation> rails = null;
    public List<AttachRange> attachRanges = null;

    /// <summary>
    /// Called once the model has loaded. LoadFailed clears it, so it is never called for a failed
    /// load.
    /// </summary>
    public LoadFinishedCallback loadFinishedCb = null;

    public ScopeGroup scopeGroup = null;

    // static data members
    static private Material scratchMaterial = null;

    /// <summary>
    /// Looked up by Shader.Find the first time any part runs Awake. They are not used in this
    /// class.
    /// </summary>
    public static Shader camoShader = null;
    public static Shader camoRimShader = null;
    public static Shader diffuseShader = null;
    public static Shader diffuseRimShader = null;

    /// <summary>
    /// Seconds that the incompatible highlight stays after a paint request no renderer accepted.
    /// Update counts colorFailTime down and clears the highlight at zero.
    /// </summary>
    private const float COLOR_FAIL_TIME = 1.0f;
    private float colorFailTime = 0.0f;

    private bool beingDestroyed = false;

    public bool LockedToParent = false;

    public bool isFlipped = false;

    /// <summary>
    /// The setter also points the PartInformation's gunModelPart back at this component. Assigning
    /// null leaves the earlier info's back-reference unchanged.
    /// </summary>
    public PartInformation partInfo
    {
        get { return _PartInfo; }
        set
        {
            _PartInfo = value;
            if (_PartInfo != null)
            {
                _PartInfo.gunModelPart = this;
            }
        }
    }

    public bool BeingDestroyed
    {
        get { return beingDestroyed; }
    }

    public delegate void LoadFinishedCallback(GunModelPart part);

    /// <summary>
    /// Each material loads only while it is still null, so later calls retry only the ones that
    /// failed. A failed load logs an error and leaves the field null, and ChangeMaterial then
    /// refuses it.
    /// </summary>
    private static void LoadMaterials()
    {
        if (scratchMaterial == null)
        {
            scratchMaterial = Resources.Load(MATERIAL_PATH + SCRATCH_MATERIAL, typeof(Material)) as Material;
            if (scratchMaterial == null)
            {
                Debug.LogError("[GunModelPart] Unable to load scratchMaterial: " + SCRATCH_MATERIAL);
            }
        }

        if (ghostMaterial == null)
        {
            ghostMaterial = Resources.Load(MATERIAL_PATH + GHOST_MATERIAL, typeof(Material)) as Material;
            if (ghostMaterial == null)
            {
                Debug.LogError("[GunModelPart] Unable to load ghostMaterials: " + GHOST_MATERIAL);
            }
        }

        if (incompatibleMaterial == null)
        {
            incompatibleMaterial = Resources.Load(MATERIAL_PATH + INCOMPATIBLE_MATERIAL, typeof(Material)) as Material;
            if (incompatibleMaterial == null)
            {
                Debug.LogError("[GunModelPart] Unable to load incompatibleMaterials: " + INCOMPATIBLE_MATERIAL);
            }
        }

        if (animationIndicatorMaterial == null)
        {
            animationIndicatorMaterial = Resources.Load(MATERIAL_PATH + ANIMATION_INDICATOR_MATERIAL, typeof(Material)) as Material;
            if (animationIndicatorMaterial == null)
            {
                Debug.LogError("[GunModelPart] Unable to load animationIndicatorMaterials: " + ANIMATION_INDICATOR_MATERIAL);
            }
        }
    }

    /// <summary>
    /// Builds an empty GameObject that carries this component. When a gun model is given, it is
    /// parented under that model through SceneUtils.ParentAndResetTransform. No part information or
    /// model is loaded here.
    /// </summary>
    public static GunModelPart CreateInstance(string _name, GunModel _gunModel = null)
    {
        GameObject gameObject = new GameObject(_name);
        if (gameObject == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GameObject for " + _name);
            return null;
        }

        GunModelPart modelPart = gameObject.AddComponent<GunModelPart>();
        if (modelPart == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GunModelPart for " + _name);
            return null;
        }

        modelPart.gunModel = _gunModel;
        if (_gunModel != null)
        {
            SceneUtils.ParentAndResetTransform(gameObject.transform, _gunModel.transform);
        }

        return modelPart;
    }

    /// <summary>
    /// Fills the shared static materials and shaders when the first part wakes. Shader.Find returns
    /// null for a shader that is not in the build, and that null is stored.
    /// </summary>
    public void Awake()
    {
        GunModelPart.LoadMaterials();
        if (GunModelPart.camoShader == null)
        {
            GunModelPart.camoShader = Shader.Find("SWAP_Camo");
        }
        if (GunModelPart.camoRimShader == null)
        {
            GunModelPart.camoRimShader = Shader.Find("SWAP_CamoRim");
        }
        if (GunModelPart.diffuseShader == null)
        {
            GunModelPart.diffuseShader = Shader.Find("SWAP_Diffuse");
        }
        if (GunModelPart.diffuseRimShader == null)
        {
            GunModelPart.diffuseRimShader = Shader.Find("SWAP_DiffuseRim");
        }
    }

    /// <summary>
    /// Marks the part, drops its bundle references and asks Unity to destroy the GameObject. The
    /// unlinking from other parts happens later, in OnDestroy, when Unity actually destroys it.
    /// </summary>
    public void Destroy()
    {
        beingDestroyed = true;
        partOfBundle = null;
        bundlePart = null;

        if (gameObject != null)
        {
            GameObject.Destroy(gameObject);
        }
    }

    /// <summary>
    /// Removes this part from everything that refers to it: collision partners, the gun model, the
    /// parent part, the scope group and the children.
    /// </summary>
    public void OnDestroy()
    {
        Debug.Log("[GunModelPart] OnDestroy() - " + name);

        // Make sure that any parts that are colliding with me have their collision removed
        foreach (GameObject collidingObject in collidingObjects)
        {
            // Each partner drops this object from its list, so its colliding highlight can clear
            // once its list is empty.
            GunModelPart otherModelPart = collidingObject.GetComponent<GunModelPart>();
            otherModelPart.RemoveCollision(gameObject);
        }

        if (gunModel != null)
        {
            gunModel.RemovePart(this);
        }

        // Because partInfo is now null, a download callback still pending for this part exits
        // early instead of building a model on a destroyed object.
        partInfo = null;

        savedParentTransform = null;
        if (parentPart != null)
        {
            parentPart.RemoveChild(this);
        }
        parentPart = null;

        if (scopeGroup != null)
        {
            scopeGroup.RemoveMount(this);
        }

        // Children are not destroyed here. Each one only forgets its parent link, and only if that
        // link still points here.
        if (childrenGunModelParts != null && childrenGunModelParts.Count > 0)
        {
            foreach (GunModelPart child in childrenGunModelParts)
            {
                if (child != null)
                {
                    child.RemoveParentPart(this);
                }
            }
        }

        childrenGunModelParts = null;
    }

    /// <summary>
    /// Builds names such as "007_042_Stock" from uniqueIndex 7, id 42 and displayName "Stock". D3
    /// pads to three digits but does not cut longer numbers. partInfo must be set.
    /// </summary>
    public void GenerateName()
    {
        name = uniqueIndex.ToString("D3") + "_" + partInfo.id.ToString("D3") + "_" + partInfo.displayName;
    }

    /// <summary>
    /// Finishes a cloned part. It fetches the shared PartInformation by id so the back-reference
    /// points at the copy, then copies the mount name, bundle, animation pose and paint, and
    /// finally reapplies the override materials.
    /// </summary>
    public void FinishCopying(GunModelPart _originalGunModelPart)
    {
        partInfo = PartInformation.GetPartInformation(_originalGunModelPart.partInfo.id);

        MountedToPointName = _originalGunModelPart.MountedToPointName;

        partOfBundle = null;
        bundlePart = null;

        if (_originalGunModelPart != null)
        {
            if (_originalGunModelPart.partOfBundle != null && _originalGunModelPart.partOfBundle.bundleParts.Count > 0)
            {
                SetBundle(_originalGunModelPart.partOfBundle, _originalGunModelPart.bundlePart);
            }

            // First samples the default clip, then the original's current clip. ApplyAnimation
            // ignores a null name, so a copy whose original had no current animation keeps the
            // default clip's pose.
            if (GetComponent<Animation>() != null && GetComponent<Animation>().clip != null)
            {
                ApplyAnimation(GetComponent<Animation>().clip.name);
                ApplyAnimation(_originalGunModelPart.currentAnimation);
            }

            // Takes camo from the original's catalog swatch (partInfo.camoSwatch), only when the
            // copy has no camo or one with id -1. The scale is raised to the swatch minimum, so
            // 0.2 with a minimum of 0.5 becomes 0.5.
            if (_originalGunModelPart.partInfo.camoSwatch != null && _originalGunModelPart.partInfo.camoSwatch.texture != null && (camoSwatch == null || camoSwatch.id == -1))
            {
                camoSwatch = _originalGunModelPart.partInfo.camoSwatch;
                camoScale = _originalGunModelPart.camoScale;
                if (camoScale < camoSwatch.minimum)
                {
                    camoScale = camoSwatch.minimum;
                }
                // Passing false for _nullColor keeps colorSwatch, so the color copy that follows
                // is not cleared by this call.
                SetCamo(camoSwatch, camoScale, false, false);
            }

            if (IsValidColorSwatch(_originalGunModelPart.colorSwatch))
            {
                colorSwatch = _originalGunModelPart.colorSwatch;
                SetColor(colorSwatch, false, false);
            }

            // Runs after the paint so that ghost, incompatible and colliding materials end up on
            // top of it.
            ApplyMaterials();
        }
    }

    /// <summary>
    /// Re-runs each override with its current flag. The calls run in order and each replaces the
    /// renderer materials, so the last one that applies a material decides what is shown.
    /// </summary>
    private void ApplyMaterials()
    {
        if (isScratchPart)
        {
            ChangeMaterial(scratchMaterial);
        }
        GhostPart(isGhosted);
        IncompatiblePart(isIncompatible);
        CollidingPart(isColliding);
    }

    /// <summary>
    /// Poses the model at the last frame of a clip without playing it. It enables the state at full
    /// weight, sets normalizedTime to 1, samples, then disables the state. It returns silently when
    /// there is no Animation, the name is null or the clip is unknown, and only a successful call
    /// updates currentAnimation.
    /// </summary>
    private void ApplyAnimation(string _animationName)
    {
        if (GetComponent<Animation>() == null)
        {
            return;
        }
        if (_animationName == null)
        {
            return;
        }
        if (GetComponent<Animation>()[_animationName] == null)
        {
            return;
        }

        Debug.Log("[GunModelPart] Applying animation " + _animationName + " on " + name);

        AnimationState state = GetComponent<Animation>()[_animationName];
        state.enabled = true;
        state.weight = 1.0f;
        state.normalizedTime = 1.0f;
        GetComponent<Animation>().Sample();
        state.enabled = false;

        currentAnimation = _animationName;
    }

    /// <summary>
    /// Copies the source's default clip and every clip it holds, then poses this part at
    /// currentAnimation, or at the default clip when none is set. A source without an Animation
    /// leaves this part untouched.
    /// </summary>
    public void CopyAnimations(GameObject _gameObjectToCopy, List<string> _animationClips = null)
    {
        if (_gameObjectToCopy.GetComponent<Animation>() == null)
        {
            return;
        }

        if (GetComponent<Animation>() == null)
        {
            gameObject.AddComponent<Animation>();
        }
        GetComponent<Animation>().clip = _gameObjectToCopy.GetComponent<Animation>().clip;

        // A given _animationClips list sets the cycling order, and the copied clip names are then
        // not added. Without one, every source clip name is added in the source's order.
        animationClips = new List<string>();
        if (_animationClips != null)
        {
            foreach (string animationClip in _animationClips)
            {
                animationClips.Add(animationClip);
            }
        }
        foreach (AnimationState animationState in _gameObjectToCopy.GetComponent<Animation>())
        {
            string animationName = animationState.name;
            GetComponent<Animation>().AddClip(_gameObjectToCopy.GetComponent<Animation>()[animationName].clip, animationName);
            if (_animationClips == null)
            {
                animationClips.Add(animationName);
            }
        }

        if (currentAnimation == null && GetComponent<Animation>().clip != null)
        {
            currentAnimation = GetComponent<Animation>().clip.name;
        }

        Debug.Log("[GunModelPart] CopyAnimations() - Applying animation " + currentAnimation + " on " + name);

        ApplyAnimation(currentAnimation);
    }

    /// <summary>
    /// Makes one collider per renderer object that has a mesh, adding a MeshCollider where none
    /// exists. Each collider is disabled, so it takes part in physics only after
    /// EnableMeshColliders(true). The list is rebuilt on every call.
    /// </summary>
    public void GetMeshColliders()
    {
        meshColliders = new List<MeshCollider>();

        foreach (RendererInformation rendererInfo in renderers)
        {
            MeshFilter meshFilter = rendererInfo.gameObject.GetComponent<MeshFilter>();
            if (meshFilter == null || meshFilter.mesh == null)
            {
                continue;
            }
            MeshCollider meshCollider = rendererInfo.gameObject.GetComponent<MeshCollider>();
            if (meshCollider == null)
            {
                Debug.Log("[GunModelPart] GetMeshColliders() - " + name + " unable to get mesh collider, generating new one.");
                meshCollider = rendererInfo.gameObject.AddComponent<MeshCollider>();
            }
            meshCollider.enabled = false;
            meshColliders.Add(meshCollider);
        }
    }

    /// <summary>
    /// A Rigidbody lets this object receive OnCollisionEnter and OnCollisionExit. Gravity is off
    /// and all position and rotation is frozen, so physics never moves the part. Adding when one
    /// already exists keeps the existing one unchanged.
    /// </summary>
    public void AddRigidBody(bool _add)
    {
        Rigidbody rigidBody = gameObject.GetComponent<Rigidbody>();
        if (_add && rigidBody == null)
        {
            rigidBody = gameObject.AddComponent<Rigidbody>();
            rigidBody.useGravity = false;
            rigidBody.constraints = RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            rigidBody.freezeRotation = true;
        }
        else if (!_add && rigidBody != null)
        {
            GameObject.Destroy(rigidBody);
            rigidBody = null;
        }
    }

    /// <summary>
    /// Assigns the part's information. With _createOffsets, it builds an empty child transform for
    /// each prefab mount offset, so children can be mounted before the model downloads. It then
    /// sets the collision layer, clears the MSRP of discontinued parts and seeds the paint from the
    /// catalog.
    /// </summary>
    public void SetPartInfo(PartInformation _partInfo, bool _createOffsets = true)
    {
        partInfo = _partInfo;
        if (_createOffsets && partInfo != null && partInfo.prefab != null && partInfo.prefab.mountPoints != null)
        {
            List<Transform> railMountPoints = new List<Transform>();
            List<Transform> attachRangeMountPoints = new List<Transform>();
            foreach (PrefabMountPointOffset mountPointOffset in partInfo.prefab.mountPoints)
            {
                GameObject mountPointGameObject = new GameObject(mountPointOffset.name);
                if (mountPointGameObject == null)
                {
                    continue;
                }
                Transform mountPoint = mountPointGameObject.transform;
                SceneUtils.ParentAndResetTransform(mountPoint, transform);
                mountPoint.localPosition = mountPointOffset.position;
                mountPoint.localRotation = mountPointOffset.rotation;

                // The type is the text before the first underscore: "MNT_Stock" gives "MNT". A
                // name with no underscore, or one that starts with one, stays as an untracked
                // child transform.
                int underscore = mountPointOffset.name.IndexOf("_");
                if (underscore <= 0)
                {
                    continue;
                }
                string mountPointType = mountPointOffset.name.Substring(0, underscore);
                switch (mountPointType)
                {
                    case "MNT":
                        if (mountPoints == null)
                        {
                            mountPoints = new List<Transform>();
                        }
                        mountPoints.Add(mountPoint);
                        break;
                    case "UMNT":
                        if (accessoryMountPoints == null)
                        {
                            accessoryMountPoints = new List<Transform>();
                        }
                        accessoryMountPoints.Add(mountPoint);
                        break;
                    case "RAIL":
                        railMountPoints.Add(mountPoint);
                        break;
                    case "ATT":
                        attachRangeMountPoints.Add(mountPoint);
                        break;
                }
            }
            // Pairs the RAIL and ATT placeholders into rails and attach ranges. Placeholders with
            // any other prefix stay as plain children.
            ProcessSpecialTransforms(railMountPoints, attachRangeMountPoints);
        }

        // The metadata value must match a layer case exactly. Any other value, including none,
        // logs an error and leaves the layer as it was.
        switch (partInfo.GetMetadataValue("CollisionType"))
        {
            case "Part":
                gameObject.layer = LayerMask.NameToLayer("Part");
                break;
            case "ModularPart":
                gameObject.layer = LayerMask.NameToLayer("ModularPart");
                break;
            case "ModularRail":
                gameObject.layer = LayerMask.NameToLayer("ModularRail");
                break;
            case "Riser":
                gameObject.layer = LayerMask.NameToLayer("Riser");
                break;
            default:
                Debug.LogError("Unsupported CollisionType on part " + name);
                break;
        }

        if (partInfo.noLongerAvailable)
        {
            partInfo.ClearMSRP();
        }

        // Color wins over camo when the catalog has both. When it has neither, the current paint
        // is kept.
        if (partInfo.colorSwatch != null)
        {
            colorSwatch = partInfo.colorSwatch;
            camoSwatch = null;
            camoScale = 0.0f;
        }
        else if (partInfo.camoSwatch != null)
        {
            colorSwatch = null;
            camoSwatch = partInfo.camoSwatch;
            camoScale = camoSwatch.minimum;
        }
    }

    /// <summary>
    /// Pairs begin and end transforms into RailInformation and AttachRange objects, rebuilding both
    /// lists from scratch. A begin transform without its matching end is skipped with a warning.
    /// </summary>
    private void ProcessSpecialTransforms(List<Transform> _railMountPoints, List<Transform> _attachRangeMountPoints)
    {
        rails = null;
        attachRanges = null;

        const string railModelNameIdentifier = "RAIL_";
        const string beginString = "_BGN_";
        const string endString = "_END_";
        foreach (Transform railStartTransform in _railMountPoints)
        {
            string name = railStartTransform.name;
            if (name.Contains(beginString) == false)
            {
                continue;
            }

            // For "RAIL_Top_BGN_Picatinny" the identifier ends at index 5 and "_BGN_" is at index
            // 8. That gives mountName "Top", railsName "Picatinny", and a search for
            // "RAIL_Top_END_Picatinny".
            int nameIdentifierIndex = name.IndexOf(railModelNameIdentifier);
            int beginStringIndex = name.IndexOf(beginString);
            if (nameIdentifierIndex < 0 || beginStringIndex < 0)
            {
                continue;
            }

            nameIdentifierIndex += railModelNameIdentifier.Length;
            string mountName = name.Substring(nameIdentifierIndex, beginStringIndex - nameIdentifierIndex);
            string railsName = name.Substring(beginStringIndex + beginString.Length);
            string looking = railModelNameIdentifier + mountName + endString + railsName;

            Debug.Log("[GunModelPart] Converting rails (" + name + ") (" + looking + " )");

            Transform railEndTransform = null;
            // The search takes the first exact name match in the same list. If two end transforms
            // share a name, the later one is ignored.
            foreach (Transform searchTransform in _railMountPoints)
            {
                if (searchTransform.name.Equals(looking) == false)
                {
                    continue;
                }
                railEndTransform = searchTransform;
                break;
            }

            if (railEndTransform == null)
            {
                Debug.LogWarning("[GunModelPart] Could not find end rail transform " + looking + " for GunModelPart " + base.name);
                continue;
            }

            RailInformation railInfo = RailInformation.CreateRailInformation(this, railsName, mountName, railStartTransform, railEndTransform);
            if (railInfo != null)
            {
                if (rails == null)
                {
                    rails = new List<RailInformation>();
                }
                rails.Add(railInfo);
            }

        }

        // "ATT_RNG_BGN_Grip" gives attachRangeName "Grip" and a search for "ATT_RNG_END_Grip".
        // Names without the exact begin prefix are skipped.
        const string attachRangeStart = "ATT_RNG_BGN_";
        const string attachRangeEnd = "ATT_RNG_END_";
        foreach (Transform startAttachTransform in _attachRangeMountPoints)
        {
            string name = startAttachTransform.name;
            if (!name.StartsWith(attachRangeStart))
            {
                continue;
            }

            string attachRangeName = name.Substring(attachRangeStart.Length);
            string lookingFor = attachRangeEnd + attachRangeName;

            Transform endAttachTransform = null;
            foreach (Transform searchTransform in _attachRangeMountPoints)
            {
                if (searchTransform.name.Equals(lookingFor) == false)
                {
                    continue;
                }
                endAttachTransform = searchTransform;
                break;
            }

            if (endAttachTransform == null)
            {
                Debug.LogWarning("[GunModelPart] Could not find end attach range transform " + lookingFor + " for GunModelPart " + base.name);
                continue;
            }

            AttachRange attachRange = new AttachRange(attachRangeName, startAttachTransform, endAttachTransform);
            if (attachRange != null)
            {
                if (attachRanges == null)
                {
                    attachRanges = new List<AttachRange>();
                }
                attachRanges.Add(attachRange);
            }
        }
    }

    /// <summary>
    /// Walks up the parentPart chain starting at the parent, so a part is never its own ancestor
    /// and a null argument gives false.
    /// </summary>
    public bool IsAncestor(GunModelPart _modelPart)
    {
        if (_modelPart == null)
        {
            return false;
        }

        GunModelPart p = parentPart;
        while (p != null)
        {
            if (p == _modelPart)
            {
                return true;
            }
            p = p.parentPart;
        }

        return false;
    }
    
    /// <summary>
    /// Unlinks from the parent, which also tells the gun model to remove this part recursively. The
    /// transform then moves to the scene root through SceneUtils.
    /// </summary>
    public void RemoveFromParentPart()
    {
        if (parentPart == null)
        {
            return;
        }

        parentPart.RemoveChild(this);
        parentPart = null;

        SceneUtils.ParentAndResetTransform(transform, null);
    }

    /// <summary>
    /// The mount name is the one given, or else the catalog default. The magazine routing runs
    /// first, then the named mount is looked up on the parent, both directions of the link are set,
    /// and the part is parented with its transform reset. Returns false with nothing changed when
    /// the parent is null or the mount is not found.
    /// </summary>
    public bool SetParentPart(GunModelPart _parentPart, string _mountPointName = null, string _mountPointNameOverride = null)
    {
        if (_parentPart == null)
        {
            Debug.LogWarning("[GunModelPart] SetParentPart() - parent part is null");
            return false;
        }

        // partInfo must be set when no mount name is passed.
        string mp = _mountPointName ?? partInfo.mountPointName;

        bool success;
        if (HACK_MagazinePart_TryMountToMagwellBlock(_parentPart, mp, out success))
            return success;

        Transform mountPoint = FindMountTransform(_parentPart, mp);
        if (mountPoint == null)
        {
            Debug.LogWarning("[GunModelPart] Failed to find expected mount point " + mp + " in parent part " + _parentPart.name);
            return false;
        }

        parentPart = _parentPart;
        parentPart.AddChild(this);
        // Stores the argument as given, so it is null when the catalog default mount was used.
        MountedToPointName = _mountPointName;

        SceneUtils.ParentAndResetTransform(transform, mountPoint);

        // A flipped part keeps its X and Y rotation and is turned to 180 degrees around Z.
        if (isFlipped)
        {
            transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x,
                                                       transform.localRotation.eulerAngles.y, 180.0f);
        }

        // Runs only after this part is mounted, so anything displaced by a new mag well finds the
        // new well under the block mount.
        HACK_MagwellBlockPart_TryMountToMagwellBlock(_parentPart, mp);

        return true;
    }

    /// <summary>
    /// When the mount is MNT_Magazine and the parent has a part on its mag well block mount, the
    /// magazine mounts on that part's MNT_Magazine instead. A true return means the request was
    /// handled, with success giving the result. The nested SetParentPart repeats this check against
    /// the mag well, and falls through to a normal mount when the well has no block.
    /// </summary>
    private bool HACK_MagazinePart_TryMountToMagwellBlock(GunModelPart _parentPart, string mountPoint, out bool success)
    {
        // HACK: Magazines attach to magazine wells via the mag well block.
        if (MNT_MAGAZINE.Equals(mountPoint))
        {
            Transform magwellMount = FindMountTransform(_parentPart, MNT_MAGWELLBLOCK);
            if (magwellMount != null && magwellMount.childCount > 0)
            {
                GunModelPart magwell = magwellMount.GetChild(0).GetComponent<GunModelPart>();
                if (magwell != null)
                {
                    success = SetParentPart(magwell, MNT_MAGAZINE);
                    return true;
                }
            }
        }

        success = false;
        return false;
    }

    private void HACK_MagwellBlockPart_TryMountToMagwellBlock(GunModelPart _parentPart, string mountPoint)
    {
        // HACK: All magazine wells attach to the mag well block.
        // If there's already a magwell then add that magwell to the new
        // one, effectively removing it from existence.
        if (MNT_MAGWELLBLOCK.Equals(mountPoint))
        {
            // BreadthFirstSearch is an extension defined elsewhere. It is used here to find a
            // transform named MNT_Magazine under the parent.
            Transform oldMagwellMount = _parentPart.gameObject.transform.BreadthFirstSearch(MNT_MAGAZINE);
            if (oldMagwellMount != null && oldMagwellMount.childCount > 0)
            {
                Transform oldMagwell = oldMagwellMount.GetChild(0);
                if (oldMagwell != null)
                {
                    GunModelPart otherGunModelPart = oldMagwell.GetComponent<GunModelPart>();
                    if (otherGunModelPart != null)
                    {
                        // We reparent it which will destroy it
                        otherGunModelPart.SetParentPart(_parentPart, MNT_MAGAZINE);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The prefix picks the list to search: MNT uses mountPoints, UMNT uses accessoryMountPoints,
    /// and RAIL searches every rail's mount points in order. The first exact match wins. Any other
    /// prefix, such as ATT, gives null. A null or empty name gives null without a warning.
    /// </summary>
    private Transform FindMountTransform(GunModelPart parentPart, string mountPointName)
    {
        if (string.IsNullOrEmpty(mountPointName))
        {
            return null;
        }

        int firstUnderscore = mountPointName.IndexOf("_");
        if (firstUnderscore <= 0)
        {
            Debug.LogWarning("[GunModelPart] SetParentPart() - mount point is invalid: " + mountPointName);
            return null;
        }
        string mountPointType = mountPointName.Substring(0, firstUnderscore);

        Transform mountPoint = null;
        switch (mountPointType)
        {
            case "MNT":
                if (parentPart.mountPoints == null)
                {
                    break;
                }
                foreach (Transform mount in parentPart.mountPoints)
                {
                    if (mount.name.Equals(mountPointName) == false)
                    {
                        continue;
                    }
                    mountPoint = mount;
                    break;
                }
                break;
            case "UMNT":
                if (parentPart.accessoryMountPoints == null)
                {
                    break;
                }
                foreach (Transform mount in parentPart.accessoryMountPoints)
                {
                    if (mount.name.Equals(mountPointName) == false)
                    {
                        continue;
                    }
                    mountPoint = mount;
                    break;
                }
                break;
            case "RAIL":
                if (parentPart.rails == null)
                {
                    break;
                }
                foreach (RailInformation railInfo in parentPart.rails)
                {
                    if (railInfo.mountPoints == null)
                    {
                        continue;
                    }
                    foreach (Transform mount in railInfo.mountPoints)
                    {
                        if (mount.name.Equals(mountPointName) == false)
                        {
                            continue;
                        }
                        mountPoint = mount;
                        break;
                    }
                    if (mountPoint != null)
                    {
                        break;
                    }
                }
                break;
        }
        return mountPoint;
    }

    /// <summary>
    /// Resets the load flags and requests the asset. WebUtils later calls DownloadedCallback with
    /// the loaded object, or with null on failure.
    /// </summary>
    public void LoadPrefab()
    {
        loadFailed = false;
        modelLoaded = false;

        WebUtils.LoadAsset(partInfo, DownloadedCallback);
    }

    /// <summary>
    /// Clears the callback so a failed load never reports completion. modelLoaded stays false.
    /// </summary>
    private void LoadFailed()
    {
        loadFailed = true;
        loadFinishedCb = null;
    }

    /// <summary>
    /// Looks up the prefab by name, then by the name with ".prefab" appended. The coroutine is
    /// started on this component, while DownloadedCallback starts it on WebUtils.singleton.
    /// </summary>
    public void LoadPrefabFromBundle(AssetBundle _assetBundle, string identifier)
    {
        if (partInfo == null)
        {
            Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
            return;
        }
        Object obj = _assetBundle.LoadAsset(partInfo.prefab.name, typeof(GameObject));
        if (obj == null)
        {
            obj = _assetBundle.LoadAsset(partInfo.prefab.name + ".prefab", typeof(GameObject));
        }

        if (obj != null)
        {
            StartCoroutine(DownloadedCallbackCoroutine(obj, partInfo.prefab.name));
        }
        else
        {
            LoadFailed();
            Debug.LogError("Failed to find part " + partInfo.prefab.name + " in fullgun bundle " + identifier);
        }
    }

    /// <summary>
    /// Entry point from WebUtils.LoadAsset. A null object counts as a failed load, and a part whose
    /// partInfo was cleared in OnDestroy is ignored.
    /// </summary>
    public void DownloadedCallback(Object prefabObject, string identifier)
    {
        if (partInfo == null)
        {
            Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
            return;
        }
        if (prefabObject != null)
        {
            WebUtils.singleton.StartCoroutine(DownloadedCallbackCoroutine(prefabObject, identifier));
        }
        else
        {
            LoadFailed();
        }
    }

    /// <summary>
    /// The body has no yield that suspends, so StartCoroutine runs it to the end at once. It swaps
    /// the placeholder mounts for the model's own, then reapplies animation, colliders, paint,
    /// override materials and visibility before calling loadFinishedCb.
    /// </summary>
    public IEnumerator DownloadedCallbackCoroutine(Object prefabObject, string identifier)
    {
        Debug.Log("[GunModelPart] DownloadedCallback on " + identifier);

        GameObject partPrefab = null;
        if (prefabObject is GameObject)
        {
            partPrefab = (GameObject)prefabObject;
        }

        if (partPrefab == null)
        {
            Debug.LogError("[GunModelPart] Download callback passed wrong kind of object");
            LoadFailed();
            yield break;
        }
        if (partInfo == null)
        {
            Debug.Log("[GunModelPart] DownloadedCallback on deleted part - exitting callback");
            yield break;
        }

        // The prefab is made at the world origin, its shaders are fixed by ShaderCopyHACK, and it
        // is placed under this object with a reset transform.
        GameObject instance = Object.Instantiate(partPrefab, Vector3.zero, Quaternion.identity) as GameObject;
        ShaderCopyHACK.HACKFixShadersFromAssetBundle(instance, false);
        SceneUtils.ParentAndResetTransform(instance.transform, transform);

        // Placeholders are detached before the hierarchy search. Otherwise FindMountPoints, which
        // walks everything under this transform, would pick them up, along with parts already
        // mounted on them.
        if (mountPoints != null)
        {
            foreach (Transform mountPoint in mountPoints)
            {
                SceneUtils.ParentAndResetTransform(mountPoint, null);
            }
        }
        if (accessoryMountPoints != null)
        {
            foreach (Transform mountPoint in accessoryMountPoints)
            {
                SceneUtils.ParentAndResetTransform(mountPoint, null);
            }
        }

        if (rails != null)
        {
            foreach (RailInformation railInfo in rails)
            {
                railInfo.DetachMountPoints();
            }
        }

        if (attachRanges != null)
        {
            foreach (AttachRange attachRange in attachRanges)
            {
                attachRange.DetachMountPoints();
            }
        }
        // The old lists are kept for ReparentMountPoints, and the fields are nulled so that
        // FindMountPoints starts fresh lists.
        List<Transform> oldMountPoints = this.mountPoints;
        List<Transform> oldAccessoryMountPoints = this.accessoryMountPoints;
        List<RailInformation> oldRails = this.rails;
        List<AttachRange> oldAttachRanges = this.attachRanges;
        mountPoints = null;
        accessoryMountPoints = null;
        rails = null;
        attachRanges = null;

        // The children are gathered first because reparenting them while iterating the instance's
        // transform would change that iteration.
        List<Transform> models = new List<Transform>();
        foreach (Transform model in instance.transform)
        {
            models.Add(model);
        }

        foreach (Transform model in models)
        {
            // The model's top-level objects move directly under this part and take the layer
            // chosen in SetPartInfo.
            model.parent = transform;
            SceneUtils.SetLayerRecursively(model, gameObject.layer);
        }
        // Animations are copied while the instance still holds them, before it is destroyed below.
        CopyAnimations(instance);
        // Cleared because FindMountPoints only appends. A reload would otherwise keep entries from
        // the old model.
        renderers.Clear();

        List<Transform> railMountPoints = new List<Transform>();
        List<Transform> attachRangeMountPoints = new List<Transform>();
        FindMountPoints(transform, railMountPoints, attachRangeMountPoints);
        ProcessSpecialTransforms(railMountPoints, attachRangeMountPoints);

        // Moves parts already mounted on the old placeholders onto the new mounts with the same
        // names.
        ReparentMountPoints(oldMountPoints, oldAccessoryMountPoints, oldRails, oldAttachRanges);

        GetMeshColliders();

        // The instance holds nothing useful now that its children have moved, so only the empty
        // shell is destroyed.
        Object.Destroy(instance);

        // Paint is applied only now, because renderers was empty before. Color is preferred over
        // camo, matching SetPartInfo.
        if (colorSwatch != null)
        {
            SetColor(colorSwatch, false);
        }
        else if (camoSwatch != null)
        {
            SetCamo(camoSwatch, camoScale, false);
        }
        else
        {
            Debug.LogWarning("[GunModelPart] Failed to apply color or camo swatch - both are null for part " + name);
        }

        ApplyMaterials();
        ShowPart(shown);

        modelLoaded = true;

        // Stops the default clip from auto-playing over the pose that CopyAnimations sampled.
        if (GetComponent<Animation>() != null)
        {
            GetComponent<Animation>().playAutomatically = false;
        }

        if (isFlipped)
        {
            transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles.x, transform.localRotation.eulerAngles.y, 180.0f);
        }

        // The GameObject is activated only when a callback is waiting. Without one, its active
        // state is left as it was.
        if (loadFinishedCb != null)
        {
            gameObject.active = true;
            loadFinishedCb(this);
        }
    }

    /// <summary>
    /// Stores the camo and scale even for parts that cannot be painted. Renderers are painted only
    /// when the IsPaintable metadata is exactly "Yes". With _showFailure, if no renderer accepted
    /// the camo, the part shows the incompatible material for COLOR_FAIL_TIME seconds. Scratch
    /// parts ignore the call.
    /// </summary>
    public void SetCamo(CamoSwatch _camoSwatch, float _camoScale, bool _showFailure, bool _nullColor = true)
    {
        if (isScratchPart)
        {
            return;
        }

        bool colored = false;

        if (_nullColor)
        {
            colorSwatch = null;
        }

        camoScale = _camoScale;
        camoSwatch = _camoSwatch;
        if (partInfo.GetMetadataValue("IsPaintable") == "Yes")
        {
            foreach (RendererInformation rendererInfo in renderers)
            {
                if (rendererInfo.SetCamo(camoSwatch, camoScale))
                {
                    colored = true;
                }
            }
        }

        if (_showFailure && !colored)
        {
            IncompatiblePart(true);
            colorFailTime = COLOR_FAIL_TIME;
        }
    }

    /// <summary>
    /// Mirrors SetCamo for a flat color. _nullCamo controls whether camo is cleared, and null
    /// renderer entries are skipped here.
    /// </summary>
    public void SetColor(ColorSwatch _colorSwatch, bool _showFailure, bool _nullCamo = true)
    {
        if (isScratchPart)
        {
            return;
        }

        bool colored = false;

        if (_nullCamo)
        {
            camoSwatch = null;
        }

        colorSwatch = _colorSwatch;
        if (partInfo.GetMetadataValue("IsPaintable") == "Yes")
        {
            foreach (RendererInformation rendererInfo in renderers)
            {
                if (rendererInfo == null)
                {
                    continue;
                }
                if (rendererInfo.SetColor(colorSwatch))
                {
                    colored = true;
                }
            }
        }

        if (_showFailure && !colored)
        {
            IncompatiblePart(true);
            colorFailTime = COLOR_FAIL_TIME;
        }
    }

    /// <summary>
    /// A camo swatch counts as usable only with a texture and a non-empty name. A color swatch
    /// needs only a non-empty name.
    /// </summary>
    private bool IsValidCamoSwatch(CamoSwatch camoSwatch)
    {
        return camoSwatch != null && camoSwatch.texture != null && !string.IsNullOrEmpty(camoSwatch.name);
    }

    private bool IsValidColorSwatch(ColorSwatch colorSwatch)
    {
        return colorSwatch != null && !string.IsNullOrEmpty(colorSwatch.name);
    }

    /// <summary>
    /// Restores the first usable paint in this order: bundle camo, bundle color, catalog camo,
    /// catalog color. Camo restarts at its minimum scale. When none is usable, nothing changes.
    /// </summary>
    public void SetToOriginalColor()
    {
        if (isScratchPart)
        {
            return;
        }
        
        if (bundlePart != null && IsValidCamoSwatch(bundlePart.camoSwatch))
        {
            colorSwatch = null;
            camoSwatch = bundlePart.camoSwatch;
            camoScale = camoSwatch.minimum;
            SetCamo(camoSwatch, camoScale, false);
        }
        else if (bundlePart != null && IsValidColorSwatch(bundlePart.colorSwatch))
        {
            colorSwatch = bundlePart.colorSwatch;
            camoSwatch = null;
            camoScale = 0;
            SetColor(colorSwatch, false);
        }
        else if (partInfo != null && IsValidCamoSwatch(partInfo.camoSwatch))
        {
            colorSwatch = null;
            camoSwatch = partInfo.camoSwatch;
            camoScale = camoSwatch.minimum;
            SetCamo(camoSwatch, camoScale, false);
        }
        else if (partInfo != null && IsValidColorSwatch(partInfo.colorSwatch))
        {
            colorSwatch = partInfo.colorSwatch;
            camoSwatch = null;
            camoScale = 0;
            SetColor(colorSwatch, false);
        }
    }

    /// <summary>
    /// Renderers are updated only when the value differs exactly from the stored scale. Unlike
    /// SetCamo, the IsPaintable metadata is not checked.
    /// </summary>
    public void SetCamoScale(float _scale)
    {
        if (isScratchPart)
        {
            return;
        }

        if (_scale != camoScale)
        {
            camoScale = _scale;

            foreach (RendererInformation rendererInfo in renderers)
            {
                rendererInfo.SetCamoScale(camoScale);
            }
        }
    }

    /// <summary>
    /// Walks the whole hierarchy depth first, starting at _transform. Objects with a Renderer
    /// become RendererInformation entries and are never treated as mounts. Other objects are sorted
    /// by the text before their first underscore. The walk continues into the children of both
    /// kinds.
    /// </summary>
    private void FindMountPoints(Transform _transform, List<Transform> _railMountPoints, List<Transform> _attachRangeMountPoints)
    {
        if (_transform.GetComponent<Renderer>() != null)
        {
            RendererInformation renderInfo = _transform.gameObject.GetComponent<RendererInformation>();
            if (renderInfo == null)
            {
                renderInfo = _transform.gameObject.AddComponent<RendererInformation>();
                // Only newly added RendererInformation objects get the scratch material as their
                // original. Existing ones keep the material they already had.
                if (isScratchPart)
                {
                    renderInfo.SetOriginalMaterials(scratchMaterial);
                }
            }
            renderers.Add(renderInfo);
        }
        else
        {
            int firstUnderscore = _transform.name.IndexOf("_");
            string mountPointType = null;
            if (firstUnderscore > 0)
            {
                mountPointType = _transform.name.Substring(0, firstUnderscore);
            }

            if (mountPointType != null)
            {
                switch (mountPointType)
                {
                    case "MNT":
                        if (mountPoints == null)
                        {
                            mountPoints = new List<Transform>();
                        }
                        mountPoints.Add(_transform);

                        // Warns about MNT names that contain a second underscore.
                        // "MNT_Front_Sight" warns and "MNT_Stock" does not, but both are still
                        // added.
                        if (_transform.name.IndexOf('_', firstUnderscore + 1) > 0)
                        {
                            Debug.LogWarning("[GunModelPart] Mounting point (" + _transform.name + ") possible named wrong?");
                        }
                        break;

                    case "UMNT":
                        if (accessoryMountPoints == null)
                        {
                            accessoryMountPoints = new List<Transform>();
                        }
                        accessoryMountPoints.Add(_transform);
                        break;

                    case "RAIL":
                        _railMountPoints.Add(_transform);
                        break;

                    case "ATT":
                        _attachRangeMountPoints.Add(_transform);
                        break;
                }
            }
        }

        foreach (Transform child in _transform)
        {
            FindMountPoints(child, _railMountPoints, _attachRangeMountPoints);
        }
    }

    /// <summary>
    /// For each new mount, the first old mount with the same name hands its children over and is
    /// then destroyed. Removing it from the list and breaking at once keeps the inner foreach
    /// valid.
    /// </summary>
    private void ReparentMountPoints(List<Transform> _oldMountPoints, List<Transform> _oldAccessoryMountPoints, List<RailInformation> _oldRails, List<AttachRange> _oldAttachRanges)
    {
        if (mountPoints != null && _oldMountPoints != null)
        {
            foreach (Transform newMountPoint in mountPoints)
            {
                foreach (Transform oldMountPoint in _oldMountPoints)
                {
                    if (oldMountPoint.name.Equals(newMountPoint.name) == false)
                    {
                        continue;
                    }
                    List<Transform> children = new List<Transform>();
                    foreach (Transform child in oldMountPoint)
                    {
                        children.Add(child);
                    }
                    foreach (Transform child in children)
                    {
                        SceneUtils.ParentAndResetTransform(child, newMountPoint);
                    }
                    _oldMountPoints.Remove(oldMountPoint);
                    Object.Destroy(oldMountPoint.gameObject);
                    break;
                }
            }
        }

        if (accessoryMountPoints != null && _oldAccessoryMountPoints != null)
        {
            foreach (Transform newMountPoint in accessoryMountPoints)
            {
                foreach (Transform oldMountPoint in _oldAccessoryMountPoints)
                {
                    if (oldMountPoint.name.Equals(newMountPoint.name) == false)
                    {
                        continue;
                    }
                    List<Transform> children = new List<Transform>();
                    foreach (Transform child in oldMountPoint)
                    {
                        children.Add(child);
                    }
                    foreach (Transform child in children)
                    {
                        SceneUtils.ParentAndResetTransform(child, newMountPoint);
                    }
                    _oldAccessoryMountPoints.Remove(oldMountPoint);
                    Object.Destroy(oldMountPoint.gameObject);
                    break;
                }
            }
        }

        // Rails are matched by rail name first, then by mount point name within the rail. Old rail
        // mounts are destroyed only when a new mount with the same name exists.
        if (_oldRails != null && rails != null)
        {
            foreach (RailInformation railInfo in rails)
            {
                List<Transform> oldMountPoints = null;
                foreach (RailInformation oldRailInfo in _oldRails)
                {
                    if (oldRailInfo.name.Equals(railInfo.name) == false)
                    {
                        continue;
                    }
                    oldMountPoints = oldRailInfo.mountPoints;
                    break;
                }
                if (oldMountPoints == null)
                {
                    continue;
                }
                foreach (Transform newMountPoint in railInfo.mountPoints)
                {
                    Transform oldMountPoint = null;
                    foreach (Transform searchMountPoint in oldMountPoints)
                    {
                        if (searchMountPoint.name.Equals(newMountPoint.name) == false)
                        {
                            continue;
                        }
                        oldMountPoint = searchMountPoint;
                        break;
                    }
                    if (oldMountPoint != null)
                    {
                        if (oldMountPoint.childCount > 0)
                        {
                            List<Transform> children = new List<Transform>();
                            foreach (Transform child in oldMountPoint)
                            {
                                children.Add(child);
                            }
                            foreach (Transform child in children)
                            {
                                SceneUtils.ParentAndResetTransform(child, newMountPoint);
                            }
                        }

                        oldMountPoints.Remove(oldMountPoint);
                        Object.Destroy(oldMountPoint.gameObject);
                    }
                }
            }
        }
        // Old attach range ends are destroyed outright. Anything under them is not moved to the
        // new ranges.
        if (_oldAttachRanges != null)
        {
            foreach (AttachRange attachRange in _oldAttachRanges)
            {
                if (attachRange.start != null)
                {
                    Object.Destroy(attachRange.start.gameObject);
                }
                if (attachRange.end != null)
                {
                    Object.Destroy(attachRange.end.gameObject);
                }
            }
        }

    }

    /// <summary>
    /// Only records the child, ignoring duplicates. It does not touch the transform or the gun
    /// model.
    /// </summary>
    public void AddChild(GunModelPart _modelPart)
    {
        if (childrenGunModelParts.Contains(_modelPart) == false)
        {
            childrenGunModelParts.Add(_modelPart);
        }
    }

    /// <summary>
    /// With a gun model, adding is left to gunModel.AddPartRecursive, using this part's uniqueIndex
    /// as the parent index. Without one, the child mounts itself through SetParentPart, which comes
    /// back to the single-argument AddChild.
    /// </summary>
    public void AddChild(GunModelPart _modelPart, string _mountPointName)
    {
        if ((bool)gunModel)
        {
            gunModel.AddPartRecursive(_modelPart, uniqueIndex, _mountPointName);
        }
        else
        {
            _modelPart.SetParentPart(this, _mountPointName);
        }
    }

    /// <summary>
    /// The gun model is told first, then the child leaves the list. The child's own parentPart is
    /// not changed here.
    /// </summary>
    public void RemoveChild(GunModelPart _modelPart)
    {
        if ((bool)gunModel)
        {
            gunModel.RemovePartRecursive(_modelPart);
        }
        if (childrenGunModelParts != null && childrenGunModelParts.Contains(_modelPart) == true)
        {
            childrenGunModelParts.Remove(_modelPart);
        }
    }

    /// <summary>
    /// Clears the link only when it still points at the given part, so a child already moved to
    /// another parent keeps its new one.
    /// </summary>
    public void RemoveParentPart(GunModelPart _parentPart)
    {
        if (_parentPart == parentPart)
        {
            parentPart = null;
        }
    }

    /// <summary>
    /// Counts only children that are not destroyed and whose parentPart still points back here.
    /// Stale list entries therefore do not count.
    /// </summary>
    public bool HasChildren()
    {
        foreach (GunModelPart modelPart in childrenGunModelParts)
        {
            if (modelPart == null)
            {
                continue;
            }
            if (modelPart.GetParentPart() != this)
            {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns the live list, not a copy. It is null after OnDestroy.
    /// </summary>
    public List<GunModelPart> GetChildren()
    {
        return childrenGunModelParts;
    }

    public GunModelPart GetParentPart()
    {
        return parentPart;
    }

    /// <summary>
    /// A bundle is swapped for the registry instance with the same id, so every part shares that
    /// one object. Null clears the membership.
    /// </summary>
    public void SetBundle(BundleInformation _bundle, BundlePart _bundlePart)
    {
        if (_bundle != null)
        {
            _bundle = BundleInformation.GetBundleInformation(_bundle.id);
        }
        partOfBundle = _bundle;
        bundlePart = _bundlePart;
    }

    /// <summary>
    /// Searches MNT mounts, then UMNT mounts, skipping destroyed entries. Rail mounts are not
    /// searched; GetRailTransform covers those.
    /// </summary>
    public Transform GetMountPointTransform(string _mountPoint)
    {
        if (mountPoints != null)
        {
            foreach (Transform mountPoint in mountPoints)
            {
                if (mountPoint == null)
                {
                    continue;
                }
                if (mountPoint.name.Equals(_mountPoint))
                {
                    return mountPoint;
                }
            }
        }

        if (accessoryMountPoints != null)
        {
            foreach (Transform mountPoint in accessoryMountPoints)
            {
                if (mountPoint == null)
                {
                    continue;
                }
                if (mountPoint.name.Equals(_mountPoint))
                {
                    return mountPoint;
                }
            }
        }

        return null;
    }

    public Transform GetRailTransform(string _mountPoint)
    {
        if (rails != null)
        {
            foreach (RailInformation railInfo in rails)
            {
                if (railInfo == null)
                {
                    continue;
                }
                foreach (Transform mountPoint in railInfo.mountPoints)
                {
                    if (mountPoint.name.Equals(_mountPoint))
                    {
                        return mountPoint;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// An accessory that is already mounted first tries the rail named by MountedToPointName on the
    /// new parent. It snaps there and carries its scope group along when it controls that group.
    /// Otherwise it snaps to the catalog default mount. Returns false when neither is found.
    /// </summary>
    public bool AttachToPossibleParentPart(GunModelPart _parentPart)
    {
        if (partInfo == null || _parentPart == null || _parentPart.partInfo == null)
        {
            return false;
        }
        if (_parentPart.gameObject == null)
        {
            return false;
        }

        if (partInfo.isAccessory && parentPart != null)
        {
            Transform railTransform = _parentPart.GetRailTransform(MountedToPointName);
            if (railTransform != null)
            {
                if (_parentPart != null)
                {
                    parentPart = _parentPart;
                    parentPart.AddChild(this, MountedToPointName);
                }
                // In the rail branch only position and scale are reset. The part keeps its local
                // rotation, while the scope group's rotation is reset to identity.
                transform.parent = railTransform;
                transform.localPosition = Vector3.zero;
                transform.localScale = Vector3.one;
                moveToTransform = false;

                if (scopeGroup != null && scopeGroup.ControllingMount == this)
                {
                    scopeGroup.parentPart = _parentPart;
                    scopeGroup.transform.parent = railTransform;
                    scopeGroup.transform.localRotation = Quaternion.identity;
                    scopeGroup.transform.localPosition = Vector3.zero;
                    scopeGroup.transform.localScale = Vector3.one;
                    moveToTransform = false;
                }

                return true;
            }
        }

        Transform mountPointTransform = _parentPart.GetMountPointTransform(partInfo.mountPointName);
        if (mountPointTransform != null)
        {
            SetParentTransform(mountPointTransform, true, _parentPart, null);
            return true;
        }

        return false;
    }

    /// <summary>
    /// Setting Transform.parent keeps the world pose. Snapping then zeroes the local transform at
    /// once, while the other branch lets Update glide it to the new parent over
    /// maximumExplodeFrames frames.
    /// </summary>
    public void SetParentTransform(Transform _parent, bool _snapToTransform, GunModelPart _parentPart, string _mountPointName = null)
    {
        if (_parentPart != null)
        {
            parentPart = _parentPart;
            if (_mountPointName == null)
            {
                parentPart.AddChild(this);
            }
            else
            {
                parentPart.AddChild(this, _mountPointName);
            }
        }
        transform.parent = _parent;

        if (_snapToTransform)
        {
            transform.localRotation = Quaternion.identity;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
            moveToTransform = false;
        }
        else
        {
            moveToTransform = true;
            moveRotationVelocity = Vector3.zero;
            movePositionVelocity = Vector3.zero;
            movingFramesLeft = maximumExplodeFrames;
        }
    }

    /// <summary>
    /// Saves the parent only when none is saved yet, so nested moves still return to the first
    /// parent.
    /// </summary>
    public void MoveToTransform(Transform _transform, bool _snapToTransform)
    {
        if (savedParentTransform == null)
        {
            savedParentTransform = transform.parent;
        }
        SetParentTransform(_transform, _snapToTransform, null);
    }

    /// <summary>
    /// With nothing saved, the only effect is to end a running glide at once when snapping is
    /// requested.
    /// </summary>
    public void MoveToSavedTransform(bool _snapToTransform)
    {
        if (savedParentTransform == null)
        {
            if (_snapToTransform && moveToTransform)
            {
                moveToTransform = false;
                transform.localRotation = Quaternion.identity;
                transform.localPosition = Vector3.zero;
                transform.localScale = Vector3.one;
            }
            return;
        }
        SetParentTransform(savedParentTransform, _snapToTransform, null);
        savedParentTransform = null;
    }

    /// <summary>
    /// Steps to the next clip, wrapping at the end. With three clips and the current at index 2,
    /// play moves to index 0. A current name not in the list gives IndexOf -1 and so starts at
    /// index 0. At least two clips are needed.
    /// </summary>
    public void PlayNextAnimation()
    {
        Debug.Log("[GunModelPart] PlayNextAnimation");
        if (GetComponent<Animation>() == null)
        {
            return;
        }
        if (animationClips == null)
        {
            return;
        }
        if (animationClips.Count <= 1)
        {
            return;
        }

        int animationIndex = animationClips.IndexOf(currentAnimation) + 1;
        if (animationIndex >= animationClips.Count)
        {
            animationIndex = 0;
        }

        string playAnimationClip = animationClips[animationIndex];
        GetComponent<Animation>().Play(playAnimationClip);
        currentAnimation = playAnimationClip;
    }

    /// <summary>
    /// The scratch material becomes each renderer's original material, so later reverts keep it.
    /// Paint and most highlight calls return early from then on.
    /// </summary>
    public void ScratchPart()
    {
        isScratchPart = true;
        partOfBundle = null;
        bundlePart = null;

        foreach (RendererInformation rendererInfo in renderers)
        {
            rendererInfo.SetOriginalMaterials(scratchMaterial);
        }
    }

    /// <summary>
    /// Toggles only the renderer objects this part collected. The part's own GameObject stays
    /// active, and shown is remembered for the next model load.
    /// </summary>
    public void ShowPart(bool _show)
    {
        shown = _show;
        foreach (RendererInformation rendererInfo in renderers)
        {
            if (rendererInfo == null)
            {
                continue;
            }
            rendererInfo.gameObject.active = _show;
        }
    }

    /// <summary>
    /// The flag is stored even while incompatible, so that clearing incompatibility later can
    /// restore the ghost look.
    /// </summary>
    public void GhostPart(bool _ghost)
    {
        isGhosted = _ghost;

        if (isIncompatible)
        {
            return;
        }

        if (_ghost)
        {
            ChangeMaterial(ghostMaterial);
        }
        else
        {
            RevertToOriginalMaterials();
        }
    }

    /// <summary>
    /// Colliding always shows the incompatible material. When it clears, an incompatible part keeps
    /// that look, and otherwise the part returns to ghost or original materials.
    /// </summary>
    public void CollidingPart(bool _colliding)
    {
        if (isScratchPart)
        {
            return;
        }
        isColliding = _colliding;
        if (isColliding)
        {
            ChangeMaterial(incompatibleMaterial);
        }
        else
        {
            if (isIncompatible)
            {
                return;
            }
            if (isGhosted)
            {
                ChangeMaterial(ghostMaterial);
            }
            else
            {
                RevertToOriginalMaterials();
            }            
        }
    }

    /// <summary>
    /// The incompatible material shows while the flag is set. Clearing it falls back to ghost, then
    /// to the originals, without checking isColliding.
    /// </summary>
    public void IncompatiblePart(bool _incompatible)
    {
        if (isScratchPart)
        {
            return;
        }
        isIncompatible = _incompatible;
        if (isIncompatible)
        {
            ChangeMaterial(incompatibleMaterial);
        }
        else if (isGhosted)
        {
            ChangeMaterial(ghostMaterial);
        }
        else
        {
            RevertToOriginalMaterials();
        }
    }

    /// <summary>
    /// The flags are not changed. Turning the indicator off reverts to the original materials even
    /// when a ghost or incompatible flag is set.
    /// </summary>
    public void ApplyAnimationIndicatorMaterials(bool _apply)
    {
        if (isScratchPart)
        {
            return;
        }

        if (_apply)
        {
            ChangeMaterial(animationIndicatorMaterial);
        }
        else
        {
            RevertToOriginalMaterials();
        }
    }

    /// <summary>
    /// The null guard covers override materials that Resources.Load failed to find.
    /// </summary>
    private void ChangeMaterial(Material _material)
    {
        if (_material == null)
        {
            Debug.LogError("[GunModelPart] Can not change material for " + name + " to null");
            return;
        }

        foreach (RendererInformation rendererInfo in renderers)
        {
            rendererInfo.ApplySpecialMaterial(_material);
        }
    }

    private void RevertToOriginalMaterials()
    {
        foreach (RendererInformation rendererInfo in renderers)
        {
            rendererInfo.RevertToOriginalMaterials();
        }
    }

    /// <summary>
    /// During a glide, each local rotation and position component eases toward zero with smooth
    /// time ExplodeMode.EXPLODE_TIME. When the frame budget runs out, the part snaps to the exact
    /// target.
    /// </summary>
    public void Update()
    {
        if (moveToTransform)
        {
            Vector3 euler = transform.localRotation.eulerAngles;
            euler.x = Mathf.SmoothDampAngle(euler.x, 0.0f, ref moveRotationVelocity.x, ExplodeMode.EXPLODE_TIME);
            euler.y = Mathf.SmoothDampAngle(euler.y, 0.0f, ref moveRotationVelocity.y, ExplodeMode.EXPLODE_TIME);
            euler.z = Mathf.SmoothDampAngle(euler.z, 0.0f, ref moveRotationVelocity.z, ExplodeMode.EXPLODE_TIME);
            transform.localRotation = Quaternion.Euler(euler);

            Vector3 position = transform.localPosition;
            position.x = Mathf.SmoothDamp(position.x, 0.0f, ref movePositionVelocity.x, ExplodeMode.EXPLODE_TIME);
            position.y = Mathf.SmoothDamp(position.y, 0.0f, ref movePositionVelocity.y, ExplodeMode.EXPLODE_TIME);
            position.z = Mathf.SmoothDamp(position.z, 0.0f, ref movePositionVelocity.z, ExplodeMode.EXPLODE_TIME);
            transform.localPosition = position;

            movingFramesLeft--;

            if (movingFramesLeft <= 0)
            {
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                movingFramesLeft = 0;
                moveToTransform = false;
            }
        }

        // Counts down the highlight started by a failed SetColor or SetCamo and removes it when
        // time runs out.
        if (colorFailTime > 0.0f)
        {
            colorFailTime -= Time.deltaTime;
            if (colorFailTime <= 0.0f)
            {
                IncompatiblePart(false);
            }
        }
    }

    /// <summary>
    /// Records a collision with another part unless it is already recorded, comes from a non-part,
    /// or collisions are ignored. Contacts with the parent, the parent's mesh colliders, this
    /// part's own descendants, or pairs excused by the other part's scope group are also skipped.
    /// </summary>
    public void OnCollisionEnter(Collision other)
    {
        if (collidingObjects.Contains(other.transform.gameObject))
        {
            Debug.Log("GunModelPart OnCollision Enter: Object is already colliding, ignoring");
            return;
        }

        GunModelPart modelPart = other.transform.gameObject.GetComponent<GunModelPart>();
        if (modelPart == null)
        {
            Debug.Log("GunModelPart OnCollision Enter: collision with something that is not a gun model part?");
            return;
        }

        if (!ignoreCollisions)
        {
            Debug.Log("[GunModelPart] OnCollisionEnter " + name);

            GameObject modelObject = this.transform.gameObject;
            if (modelObject != null)
            {
                Transform otherTransform = other.transform;

                // Don't mark it if it's colliding with it's parent
                GunModelPart parent = GetParentPart();
                if (parent != null)
                {
                    GameObject parentPartObject = parent.transform.gameObject;
                    if (parentPartObject != null)
                    {
                        if (parentPartObject.transform == otherTransform)
                        {
                            return;
                        }
                        foreach (MeshCollider meshCollider in parent.meshColliders)
                        {
                            if (meshCollider.gameObject.transform == otherTransform)
                            {
                                return;
                            }
                        }
                    }
                }

                // Don't mark it if it's colliding with it's scope
                Transform[] children = modelObject.GetComponentsInChildren<Transform>(true);
                // GetComponentsInChildren was called with true, so inactive descendants are
                // excluded from collision too.
                foreach (Transform child in children)
                {
                    if (child == otherTransform)
                    {
                        return;
                    }
                }

                // The scope group used here belongs to the other part.
                ScopeGroup scopeGroup = modelPart.scopeGroup;
                if (scopeGroup && scopeGroup.Contains(other.gameObject) && scopeGroup.ShouldIgnoreCollision(this.gameObject, other.gameObject))
                {
                    return;
                }
            }

            collidingObjects.Add(other.transform.gameObject);
            CollidingPart(true);
        }
    }

    public void OnCollisionExit(Collision other)
    {
        Debug.Log("[GunModelPart] OnCollisionExit " + name);
        RemoveCollision(other.transform.gameObject);
    }

    /// <summary>
    /// The highlight clears only when the last partner leaves. Removing an object that is not in
    /// the list changes nothing while other partners remain.
    /// </summary>
    public void RemoveCollision(GameObject _collider)
    {
        if (collidingObjects.Count <= 0)
        {
            return;
        }

        collidingObjects.Remove(_collider);
        if (collidingObjects.Count == 0)
        {
            CollidingPart(false);
        }
    }

    public void EnableMeshColliders(bool _enabled)
    {
        if (meshColliders == null)
        {
            return;
        }

        foreach (MeshCollider meshCollider in meshColliders)
        {
            meshCollider.enabled = _enabled;
        }
    }

    /// <summary>
    /// Matches by reference against the colliders built by GetMeshColliders, which must have run
    /// first.
    /// </summary>
    public bool MeshColliderHit(MeshCollider _meshCollider)
    {
        if (_meshCollider == null)
        {
            return false;
        }

        foreach (MeshCollider meshCollider in meshColliders)
        {
            if (meshCollider == _meshCollider)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// The box starts as a zero-size point at the part's pivot, so the pivot is always inside it.
    /// Every active renderer in the hierarchy is included, including those of mounted child parts.
    /// </summary>
    public Bounds GetBounds()
    {
        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        Bounds outputBounds = new Bounds(transform.position, Vector3.zero);
        foreach(Renderer renderer in renderers)
        {
            outputBounds.Encapsulate(renderer.bounds);
        }
        return outputBounds;
    }

    /// <summary>
    /// Leaves out anything under a transform whose name starts with "MNT_". UMNT and RAIL mounts
    /// are still walked.
    /// </summary>
    public Bounds GetBoundsNoChildren()
    {
        Bounds outputBounds = new Bounds(transform.position, Vector3.zero);

        BoundsRecurse(transform, ref outputBounds);

        return outputBounds;
    }

    private void BoundsRecurse(Transform _trans, ref Bounds _bound)
    {
        if (_trans.name.StartsWith("MNT_"))
        {
            return;
        }
        Renderer renderer = _trans.GetComponent<Renderer>();
        if (renderer)
        {
            _bound.Encapsulate(renderer.bounds);
        }

        for (int i = 0; i < _trans.childCount; ++i)
        {
            BoundsRecurse(_trans.GetChild(i), ref _bound);
        }
    }


    /// <summary>
    /// Builds a part from a bundle entry without loading its model. Scratch wins over color, and
    /// color over camo. Paint set here is only stored, since renderers is empty, and
    /// DownloadedCallbackCoroutine applies it later. The part is not parented to any gun model.
    /// </summary>
    public static GunModelPart LoadFromBundlePart(BundleInformation _bundle, BundlePart _bundlePart)
    {
        if (_bundle == null || _bundlePart == null)
        {
            return null;
        }
        Debug.Log("[GunModelPart] LoadFromBundlePart Index " + _bundlePart.index + " " + _bundlePart.id + " Bundle:" + _bundle.displayName);

        int index = _bundlePart.index;
        int id = _bundlePart.id;

        PartInformation partInfo = PartInformation.GetPartInformation(id);
        if (partInfo == null)
        {
            Debug.LogWarning("[GunModelPart] Invalid Part id: " + id);
            return null;
        }

        GameObject gameObject = new GameObject("GunModelPart_" + index);
        if (gameObject == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GameObject for GunModelPart_" + index);
            return null;
        }

        GunModelPart modelPart = gameObject.AddComponent<GunModelPart>();
        if (modelPart == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GunModelPart for GunModelPart_" + index);
            return null;
        }

        modelPart.uniqueIndex = index;
        modelPart.SetPartInfo(partInfo);
        modelPart.GenerateName();
        modelPart.isFlipped = _bundlePart.flipped;

        if (_bundlePart.scratch)
        {
            modelPart.isScratchPart = true;
        }
        else if (_bundlePart.colorSwatch != null)
        {
            modelPart.SetColor(_bundlePart.colorSwatch, false);
        }
        else if (_bundlePart.camoSwatch != null)
        {
            modelPart.SetCamo(_bundlePart.camoSwatch, _bundlePart.camoScale, false);
        }
        modelPart.currentAnimation = _bundlePart.initialAnimation;

        modelPart.partOfBundle = _bundle;
        modelPart.bundlePart = _bundlePart;

        return modelPart;
    }


    /// <summary>
    /// Builds an unloaded part from an XML node. index and id are required and must be integers,
    /// because int.Parse throws otherwise. The optional bundle, color, camo and animation
    /// attributes are read after that.
    /// </summary>
    public static GunModelPart LoadFromXMLNode(XmlNode _node)
    {
        if (_node.Attributes["index"] == null || _node.Attributes["id"] == null)
        {
            Debug.LogWarning("[GunModelPart] Part node does not contain a valid index or part id");
            return null;
        }
        Debug.Log("[GunModelPart] LoadFromXMLNode Index " + _node.Attributes["index"].Value + " " + _node.Attributes["id"].Value);

        int index = int.Parse(_node.Attributes["index"].Value);
        int id = int.Parse(_node.Attributes["id"].Value);

        PartInformation partInfo = PartInformation.GetPartInformation(id);
        if (partInfo == null)
        {
            Debug.LogWarning("[GunModelPart] Invalid Part id: " + id);
            return null;
        }

        GameObject gameObject = new GameObject("GunModelPart_" + index);
        if (gameObject == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GameObject for GunModelPart_" + index);
            return null;
        }

        GunModelPart modelPart = gameObject.AddComponent<GunModelPart>();
        if (modelPart == null)
        {
            Debug.LogWarning("[GunModelPart] Could not create GunModelPart for GunModelPart_" + index);
            return null;
        }

        modelPart.uniqueIndex = index;
        modelPart.SetPartInfo(partInfo);
        modelPart.GenerateName();

        if (_node.Attributes["bundleId"] != null)
        {
            int bundleId = -1;
            // A bundle id must parse and be above zero. Any failure leaves partOfBundle null and
            // logs a warning.
            if (int.TryParse(_node.Attributes["bundleId"].Value, out bundleId))
            {
                if (bundleId > 0)
                {
                    BundleInformation bundleInfo = BundleInformation.GetBundleInformation(bundleId);
                    if (bundleInfo != null)
                    {
                        modelPart.partOfBundle = bundleInfo;
                    }
                }
            }
            if (modelPart.partOfBundle == null)
            {
                Debug.LogWarning("[GunModel] Failed to parse or find bundle id " + _node.Attributes["bundleId"].Value);
            }
        }
        
        if (_node.Attributes["colorId"] != null)
        {
            int colorSwatchId = -1;
            if (int.TryParse(_node.Attributes["colorId"].Value, out colorSwatchId))
            {
                ColorSwatch colorSwatch = Swatches.GetColorSwatch(colorSwatchId);
                if (colorSwatch != null)
                {
                    modelPart.SetColor(colorSwatch, false);
                }
            }
        }

        // Camo needs both attributes. The scale is parsed with the invariant culture, so "1.5"
        // reads the same in every locale. SetCamo clears colorSwatch, so camo wins when a node has
        // both colorId and camoId.
        if (_node.Attributes["camoId"] != null && _node.Attributes["camoScale"] != null)
        {
            int camoSwatchId = -1;
            float camoScale = 0.0f;
            if (int.TryParse(_node.Attributes["camoId"].Value, out camoSwatchId) && float.TryParse(_node.Attributes["camoScale"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out camoScale))
            {
                CamoSwatch camoSwatch = Swatches.GetCamoSwatch(camoSwatchId);
                if (camoSwatch != null)
                {
                    modelPart.SetCamo(camoSwatch, camoScale, false);
                }
            }
        }

        if (_node.Attributes["initialAnimation"] != null)
        {
            // Only stored here. CopyAnimations poses the part at this clip once the model loads.
            modelPart.currentAnimation = _node.Attributes["initialAnimation"].Value;
        }

        return modelPart;
    }
}
