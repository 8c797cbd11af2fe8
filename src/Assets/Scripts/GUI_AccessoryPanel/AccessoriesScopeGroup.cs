/*
 * Keeps a scope and the mount parts that hold it together as one group on the gun model, so that
 * moving or flipping any piece keeps the others lined up. Each ScopeMountInformation ties one
 * mount to the scope by binding every attach range of the mount, by name, to an attach range of
 * the scope. calculateT projects a point onto a segment, and every placement and validity test
 * built on those bindings rests on it. During a drag, UpdateMove either snaps the mounts to the
 * scope or moves the scope to follow a mount. On release, MouseReleased pulls in loose mounts
 * touching the scope, seats the group on gun mount points through the accessories manager and
 * re-registers the parts with GunModel.currentGun. If no seat is found, it floats the group off
 * the gun instead.
 */
using UnityEngine;
using System.Globalization;
using System;
using System.Collections.Generic;


public class ScopeGroup : MonoBehaviour
{
    /// <summary>
    /// The optic part that the mounts hold. Its attach ranges are the targets that every mount
    /// range is bound to.
    /// </summary>
    public GunModelPart scope;
    /// <summary>
    /// The mount that the scope follows. It is set to the first mount added from XML, by
    /// AddPrimaryMount, and on release to the mount that was seated on the gun.
    /// </summary>
    public GunModelPart ControllingMount;
    /// <summary>
    /// One entry per mount. Awake replaces this with an empty list, so entries only come from the
    /// Add methods.
    /// </summary>
    public List<ScopeMountInformation> mounts;

    /// <summary>
    /// The gun part the group was last attached to through SetParentPart. It stays set even when
    /// the mount point lookup afterwards fails.
    /// </summary>
    public GunModelPart parentPart = null;

    /// <summary>
    /// Stays -1 until it is assigned elsewhere. Here only GenerateName reads it.
    /// </summary>
    public int uniqueIndex = -1;

	public void GenerateName() {
		// D3 pads to three digits: index 7 gives mountGroup_007, and the default -1 gives
		// mountGroup_-001.
		this.name = "mountGroup_" + uniqueIndex.ToString ("D3");
	}

	/// <summary>
	/// Removes the group from the gun model first, so the price total is recalculated without it.
	/// It then destroys the scope, every mount and finally the group object.
	/// </summary>
	public void DeleteGroup(){
		GunModel.currentGun.RemoveScopeGroup (this);
		GunModel.currentGun.CalculateTotalMSRP();
        scope.Destroy();

        // Takes mounts from the front until the list is empty, unlinking each entry before its
        // part is destroyed.
        while (mounts.Count > 0)
        {
            GunModelPart part = mounts[0].mount;
            mounts.Remove(mounts[0]);
            part.Destroy();
        }

		Destroy (this.gameObject);
	}

    /// <summary>
    /// Only a group holding at least one mount can be split apart.
    /// </summary>
    public bool CanDetach()
    {
        return mounts.Count > 0;
    }

	/// <summary>
	/// Separates the group into loose parts under the float area. The scope is lifted one world
	/// unit and each mount is dropped one, and both get local x set to 0. Every mount loses its
	/// link to the group, so mounts ends up empty.
	/// </summary>
	public void Detach(AccessoriesManagerMode _accessoryManagerMode){
		GunModel.currentGun.RemoveScopeGroup (this);
		GunModel.currentGun.CalculateTotalMSRP();

        this.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();

        scope.transform.position += new Vector3(0.0f, 1.0f, 0.0f);
        scope.transform.localPosition = new Vector3(0.0f, scope.transform.localPosition.y, scope.transform.localPosition.z);

        while (mounts.Count > 0)
        {
            GameObject obj = mounts[0].mount.gameObject;
            // Clearing the back-reference makes the mount a standalone part again. Once it leaves
            // the list, Contains and ShouldIgnoreCollision no longer see it.
            mounts[0].mount.scopeGroup = null;
            mounts.Remove(mounts[0]);

            obj.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
            obj.transform.localPosition = new Vector3(0.0f, obj.transform.localPosition.y, obj.transform.localPosition.z);

            obj.transform.position += new Vector3(0.0f, -1.0f, 0.0f);
        }
	}

    /// <summary>
    /// Drops the first entry whose mount is _mount and does nothing when none matches. The part's
    /// own scopeGroup link is left as it is.
    /// </summary>
    public void RemoveMount(GunModelPart _mount)
    {
        ScopeMountInformation info = null;
        foreach (ScopeMountInformation mount in mounts)
        {
            if (mount.mount == _mount)
            {
                info = mount;
                break;
            }
        }

        if (info != null)
        {
            mounts.Remove(info);
        }
    }

    /// <summary>
    /// Attaches the group object to a named mount point on _parentPart. The prefix of the name
    /// picks which transforms are searched: MNT_ searches mountPoints, UMNT_ searches
    /// accessoryMountPoints, and RAIL_ searches the mount points of every rail. Any other prefix,
    /// or no match, logs an error and leaves the group where it is.
    /// </summary>
    public void SetParentPart(GunModelPart _parentPart, string _mountPoint, bool moveAsGroup)
    {
        if (_parentPart == null)
        {
            Debug.LogWarning("[GunModelPart] SetParentPart() - parent part is null");
            return;
        }

        parentPart = _parentPart;

        string mountPoint = _mountPoint;
        // A null name keeps the new parentPart but does not move the group.
        if (mountPoint == null)
        {
            return;
        }

        Transform parentTransform = null;

        if (mountPoint.StartsWith("MNT_"))
        {
            foreach (Transform childMountPoint in parentPart.mountPoints)
            {
                if (childMountPoint.name.Equals(mountPoint))
                {
                    parentTransform = childMountPoint;
                    break;
                }
            }
        }
        else if (mountPoint.StartsWith("UMNT_"))
        {
            foreach (Transform childMountPoint in parentPart.accessoryMountPoints)
            {
                if (childMountPoint.name.Equals(mountPoint))
                {
                    parentTransform = childMountPoint;
                    break;
                }
            }
        }
        else if (mountPoint.StartsWith("RAIL_"))
        {
            if (parentPart.rails != null)
            {
                // Rails without mount points are skipped, and the first matching transform found
                // across all rails wins.
                foreach (RailInformation rail in parentPart.rails)
                {
                    if (rail.mountPoints == null)
                    {
                        continue;
                    }

                    foreach (Transform railMountPoint in rail.mountPoints)
                    {
                        if (railMountPoint.name.Equals(mountPoint))
                        {
                            parentTransform = railMountPoint;
                            break;
                        }
                    }

                    if (parentTransform != null)
                    {
                        break;
                    }
                }
            }
        }

        if (parentTransform == null)
        {
            Debug.LogError("[GunModelPart] Could not find expected mount point " + mountPoint + " in parent part " + parentPart.name);
            return;
        }

        // Setting Transform.parent keeps world position. Lifting the scope out before the group is
        // reparented, and putting it back afterwards, therefore leaves the scope where it was
        // while only the group moves to the mount point.
        if (!moveAsGroup)
        {
            // Have any scope mount to self regardless of parenting
            scope.transform.parent = null;
        }

        SceneUtils.ParentAndResetTransform(this.transform, parentTransform);

        if (!moveAsGroup)
        {
            // Have any scope mount to self regardless of parenting
            scope.transform.parent = this.transform;
        }
    }


    /// <summary>
    /// Returns a new list with the scope first, followed by each mount in list order.
    /// </summary>
    public List<GunModelPart> GetParts()
    {
        List<GunModelPart> parts = new List<GunModelPart>();

        parts.Add(scope);

        foreach (ScopeMountInformation mount in mounts)
        {
            parts.Add(mount.mount);
        }

        return parts;
    }

    /// <summary>
    /// Makes a new, unparented group object named after the scope and links the scope back to it.
    /// AddComponent runs Awake at once on an active object, so mounts starts empty and no
    /// controlling mount is set yet.
    /// </summary>
    public static ScopeGroup CreateInstance(GunModelPart _scope)
    {
        GameObject scopeGroupObject = new GameObject(_scope.name + "_Group");
        ScopeGroup scopeGroup = scopeGroupObject.AddComponent<ScopeGroup>();

        scopeGroup.scope = _scope;
        scopeGroup.scope.scopeGroup = scopeGroup;

        return scopeGroup;
    }

	// Use this for initialization
	public void Awake () {
		mounts = new List<ScopeMountInformation>();
	}

    /// <summary>
    /// True when the object is the scope or the GameObject of any mount in the group.
    /// </summary>
    public bool Contains(GameObject _objToFind)
    {
        if(scope.gameObject == _objToFind)
        {
            return true;
        }

        foreach (ScopeMountInformation mount in mounts)
        {
            if(mount.mount.gameObject == _objToFind)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only for a pair made of the scope and one of this group's mounts, in either order. Two
    /// mounts of the same group give false.
    /// </summary>
    public bool ShouldIgnoreCollision(GameObject _obj1, GameObject _obj2)
    {
        if(scope.gameObject == _obj1 || scope.gameObject == _obj2)
        {
            foreach (ScopeMountInformation mount in mounts)
            {
                if (mount.mount.gameObject == _obj1 || mount.mount.gameObject == _obj2)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Registers a mount without moving anything or binding ranges, so its boundRangeNames stays
    /// empty until a binding step such as RebindAllMounts runs. The first mount registered this way
    /// becomes ControllingMount.
    /// </summary>
    public ScopeMountInformation AddScopeMountFromXml(GunModelPart _scopeMount)
    {
        ScopeMountInformation mountPart = new ScopeMountInformation(scope);
        mountPart.mount = _scopeMount;
        mountPart.mount.scopeGroup = this;

        if (mounts.Count == 0)
        {
            ControllingMount = _scopeMount;
        }

        mounts.Add(mountPart);

        return mountPart;
    }

	/// <summary>
	/// Moves the scope rather than the mount, so that the point at fraction _t along the mount's
	/// first bound scope range lands on the start of the mount's first range. Example: bound range
	/// (0,0,0) to (0,0,10), _t 0.3 and mount range start (0,1,1) give packPoint (0,0,3), so the
	/// scope moves by (0,1,-2).
	/// </summary>
	public void SetFromT(ScopeMountInformation mount, float _t){
        // A flipped scope gets its z rotation set to 180 before the offset is measured, keeping
        // its x and y Euler angles.
        if (scope.isFlipped)
        {
            scope.transform.localRotation = Quaternion.Euler(scope.transform.localRotation.eulerAngles.x, scope.transform.localRotation.eulerAngles.y, 180.0f);
        }

			Vector3 rangeStart = mount.boundRanges [0].start.position;
			Vector3 rangeEnd = mount.boundRanges [0].end.position;

            Vector3 startPoint = mount.ranges[0].start.position;
            Vector3 packPoint = rangeStart + (_t) * (rangeEnd - rangeStart);
            Vector3 offset = startPoint - packPoint;

            scope.transform.position += offset;

    }

    /// <summary>
    /// Flips the group around the part being handled. controllingObject toggles isFlipped and
    /// switches its z rotation between 0 and 180. The scope and every other mount are turned 180
    /// degrees about world up around its position and have their flags toggled. Ranges are then
    /// rebound to the new layout, and MouseReleased reseats the group as if the part had just been
    /// dropped.
    /// </summary>
    public void Rotate(AccessoriesManagerMode _accessoriesManagerMode, GunModelPart controllingObject)
    {
        controllingObject.isFlipped = !controllingObject.isFlipped;
        if (controllingObject.isFlipped)
        {
            controllingObject.transform.localRotation = Quaternion.Euler(controllingObject.transform.localRotation.eulerAngles.x, controllingObject.transform.localRotation.eulerAngles.y, 180.0f);
        }
        else
        {
            controllingObject.transform.localRotation = Quaternion.Euler(controllingObject.transform.localRotation.eulerAngles.x, controllingObject.transform.localRotation.eulerAngles.y, 0.0f);
        }
        

        if (controllingObject != scope)
        {
            scope.transform.RotateAround(controllingObject.transform.position, Vector3.up, 180.0f);
            scope.isFlipped = !scope.isFlipped;
        }

        foreach (ScopeMountInformation mountToRotate in mounts)
        {
            if (controllingObject != mountToRotate.mount)
            {
                mountToRotate.mount.isFlipped = !mountToRotate.mount.isFlipped;
                mountToRotate.mount.transform.RotateAround(controllingObject.transform.position, Vector3.up, 180.0f);
            }
        }

        RebindAllMounts();

        MouseReleased(_accessoriesManagerMode, controllingObject.transform);
    }

    /// <summary>
    /// Replaces every binding with the scope range that getBestAttachRange picks for each mount
    /// range at its current position. The picked range's name is read directly, so the scope needs
    /// at least one attach range.
    /// </summary>
    public void RebindAllMounts()
    {
        foreach(ScopeMountInformation info in mounts)
        {
            info.boundRangeNames.Clear();

            for (int i = 0; i < info.mount.attachRanges.Count; ++i)
            {
                info.boundRangeNames.Add(getBestAttachRange(info.ranges[i].start.position, info.ranges[i].end.position).name);
            }
        }
    }

    /// <summary>
    /// Adds a mount placed from saved data: the mount is bound by name to _mountRange and moved so
    /// its first range starts at _mountPercent along that range. If no scope range has that name,
    /// the mount is still added, unbound and unmoved. ControllingMount is left unchanged.
    /// </summary>
    public void AddScopeMount(GunModelPart _scopeMount, string _mountRange, float _mountPercent)
    {
        ScopeMountInformation mountPart = new ScopeMountInformation(scope);
        mountPart.mount = _scopeMount;
        mountPart.mount.scopeGroup = this;

        foreach(AttachRange r in scope.attachRanges)
        {
            if(r.name == _mountRange)
            {
                mountPart.boundRangeNames.Add(r.name);
                mountPart.SetFromT(_mountPercent);
                break;
            }
        }

        mounts.Add(mountPart);
    }

    /// <summary>
    /// Works like the saved-data overload, except that the scope moves to the mount through
    /// SetFromT(mountPart, ...) and the new mount becomes ControllingMount.
    /// </summary>
    public void AddPrimaryMount(GunModelPart _mount, string _mountRange, float _mountPercent)
    {
        ScopeMountInformation mountPart = new ScopeMountInformation(scope);
        mountPart.mount = _mount;
        mountPart.mount.scopeGroup = this;

        foreach (AttachRange r in scope.attachRanges)
        {
            if (r.name == _mountRange)
            {
                mountPart.boundRangeNames.Add(r.name);
                SetFromT(mountPart, _mountPercent);
                break;
            }
        }

        mounts.Add(mountPart);

        // Mount ranges beyond those already bound by name get the best-matching scope range. With
        // two mount ranges and one bound by name, only the second is matched here.
        foreach (AttachRange r in mountPart.mount.attachRanges)
        {
            if (mountPart.mount.attachRanges.IndexOf(r) < mountPart.boundRangeNames.Count)
            {
                continue;
            }

            mountPart.boundRangeNames.Add(getBestAttachRange(r.start.position, r.end.position).name);
        }

        ControllingMount = _mount;
    }

	/// <summary>
	/// Snaps a loose mount onto the scope and binds its ranges automatically. A TubeSize metadata
	/// mismatch rejects the mount before anything changes.
	/// </summary>
	public void AddScopeMount(GunModelPart _scopeMount)
	{
        if (scope.partInfo.GetMetadataValue("TubeSize") != _scopeMount.partInfo.GetMetadataValue("TubeSize"))
        {
            Debug.LogWarning("Scope TubeSize does not match Scope Mount TubeSize");
            return;
        }

		ScopeMountInformation mount = new ScopeMountInformation (scope);
		mount.mount = _scopeMount;
        mount.mount.scopeGroup = this;
		// The mount is added before it is placed, so the validity checks below include it.
		mounts.Add (mount);

        // With several ranges, the mount is first moved so its first range starts at the midpoint
        // of the scope's first attach range. The matching below then starts from there.
        if(mount.ranges.Count > 1)
        {
            Vector3 range1Start = mount.ranges[0].start.position;
            Vector3 range1End = mount.ranges[0].end.position;
            Vector3 point1Start = mount.scope.attachRanges[0].start.position;
            Vector3 point1End = mount.scope.attachRanges[0].end.position;

            Vector3 point1Middle = point1Start + 0.5f * (point1End - point1Start);

            mount.mount.transform.position = ((point1Middle - range1Start) + mount.mount.transform.position);
        }

		// Each range is bound to its best scope range and slid along it. The mount start is
		// projected onto the bound range and clamped; the end is put where that start would place
		// it and clamped again, and the start follows at its fixed offset. Example: bound range
		// along x from 0 to 10, mount range from 12 to 15. The start clamps to 10 and the end, at
		// 13, also clamps to 10, so the mount moves by -5 and its range runs from 7 to 10. Later
		// ranges are measured after earlier moves.
		for(int rangeIndex = 0; rangeIndex < _scopeMount.attachRanges.Count; ++rangeIndex)
		{
			Vector3 rangeMountStart = mount.ranges [rangeIndex].start.position;
			Vector3 rangeMountEnd = mount.ranges [rangeIndex].end.position;
			AttachRange bestMatch = getBestAttachRange(rangeMountStart, rangeMountEnd);
			mount.boundRangeNames.Add (bestMatch.name);

            float t;

            Vector3 rangePack1Start = mount.boundRanges[rangeIndex].start.position;
            Vector3 rangePack1End = mount.boundRanges[rangeIndex].end.position;

            Vector3 rangeMountVector = (rangeMountStart - rangeMountEnd);

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMountStart);

            if(t < 0)
            {
                t = 0;
            }
            if(t > 1)
            {
                t = 1;
            }

            Vector3 projectedPoint = rangePack1Start + t * (rangePack1End - rangePack1Start);
            Vector3 projectedLocation = projectedPoint - rangeMountVector;

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, projectedLocation);
            if(t < 0)
            {
                t = 0;
            }
            if(t > 1)
            {
                t = 1;
            }

            projectedLocation = rangePack1Start + t * (rangePack1End - rangePack1Start);
            projectedPoint = projectedLocation + rangeMountVector;

            mount.mount.transform.position = ((projectedPoint - rangeMountStart) + mount.mount.transform.position);
		}

        // If any mount now lies outside its range, the pass is repeated from the last range back
        // to the first, rebinding each. The first range is placed last, so its position wins.
        if(!AreAllMountsValid())
        {
            for (int rangeIndex = _scopeMount.attachRanges.Count - 1; rangeIndex >= 0; --rangeIndex)
            {
                Vector3 rangeMountStart = mount.ranges[rangeIndex].start.position;
                Vector3 rangeMountEnd = mount.ranges[rangeIndex].end.position;
                AttachRange bestMatch = getBestAttachRange(rangeMountStart, rangeMountEnd);
                mount.boundRangeNames[rangeIndex] = bestMatch.name;

                float t;

                Vector3 rangePack1Start = mount.boundRanges[rangeIndex].start.position;
                Vector3 rangePack1End = mount.boundRanges[rangeIndex].end.position;

                Vector3 rangeMountVector = (rangeMountStart - rangeMountEnd);

                t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMountStart);

                if (t < 0)
                {
                    t = 0;
                }
                if (t > 1)
                {
                    t = 1;
                }

                Vector3 projectedPoint = rangePack1Start + t * (rangePack1End - rangePack1Start);
                Vector3 projectedLocation = projectedPoint - rangeMountVector;

                t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, projectedLocation);
                if (t < 0)
                {
                    t = 0;
                }
                if (t > 1)
                {
                    t = 1;
                }

                projectedLocation = rangePack1Start + t * (rangePack1End - rangePack1Start);
                projectedPoint = projectedLocation + rangeMountVector;

                mount.mount.transform.position = ((projectedPoint - rangeMountStart) + mount.mount.transform.position);
            }
        }

        // Collisions between the scope and this mount are switched off only when every mount in
        // the group ends up within its bound range.
        if (AreAllMountsValid())
        {
            _scopeMount.RemoveCollision(scope.gameObject);
            scope.RemoveCollision(_scopeMount.gameObject);
        }
        else
        {
            Debug.LogError("Scope mount could not bind to object, not added to scope group");
        }
	}

	/// <summary>
	/// Snaps a mount to the scope with the same slide-and-clamp as AddScopeMount, but keeps the
	/// existing bindings. Both lists are indexed together, so there must be at least as many bound
	/// ranges as mount ranges.
	/// </summary>
	private void calculateNewPosition(ScopeMountInformation mountInfo){

        
		float t;

			for (int rangeIndex = 0; rangeIndex < mountInfo.ranges.Count; ++rangeIndex) {
            Vector3 rangePack1Start = mountInfo.boundRanges[rangeIndex].start.position;
            Vector3 rangePack1End = mountInfo.boundRanges[rangeIndex].end.position;
            Vector3 rangeMountStart = mountInfo.ranges[rangeIndex].start.position;
            Vector3 rangeMountEnd = mountInfo.ranges[rangeIndex].end.position;
            Vector3 rangeMountVector = (rangeMountStart - rangeMountEnd);

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMountStart);
            if (t < 0)
            {
                t = 0;
            }
            if (t > 1)
            {
                t = 1;
            }

            Vector3 projectedPoint = rangePack1Start + t * (rangePack1End - rangePack1Start);
            Vector3 projectedLocation = projectedPoint - rangeMountVector;

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, projectedLocation);

            if (t < 0)
            {
                t = 0;
            }

            if (t > 1)
            {
                t = 1;
            }

            projectedLocation = rangePack1Start + t * (rangePack1End - rangePack1Start);
            projectedPoint = projectedLocation + rangeMountVector;

            mountInfo.mount.transform.position = ((projectedPoint - rangeMountStart) + mountInfo.mount.transform.position);
        }

	}

	/// <summary>
	/// Moves the scope to follow a mount. The mount start is projected onto the bound scope range
	/// and clamped, giving an offset from the range to the mount. The mount end is projected onto
	/// the range shifted by that offset and clamped, and the scope moves by the gap between the
	/// mount end and that range point. Example: range 0 to 10 along x, mount from (3,1) to (6,1):
	/// the end gives t 0.6 and the scope moves (0,1). With the end at (12,1), t clamps to 1 and the
	/// scope moves (2,1).
	/// </summary>
	private void calculateNewScopePosition(ScopeMountInformation controllingMount){
			float t;
			for (int rangeIndex = 0; rangeIndex < controllingMount.ranges.Count; ++rangeIndex) {

				Vector3 rangePack1Start = controllingMount.boundRanges [rangeIndex].start.position;
				Vector3 rangePack1End = controllingMount.boundRanges [rangeIndex].end.position;
				Vector3 rangeMountStart = controllingMount.ranges [rangeIndex].start.position;
				Vector3 rangeMountEnd = controllingMount.ranges [rangeIndex].end.position;


				t = ScopeGroup.calculateT (rangePack1Start, rangePack1End, rangeMountStart);

				if (t < 0) {
					t = 0;
				}
				if (t > 1) {
					t = 1;
				}

				Vector3 projectedPoint = rangePack1Start + t * (rangePack1End - rangePack1Start);
				Vector3 scopeRangeOnMount = rangeMountStart - projectedPoint;
				Vector3 projectedScope1 = rangePack1Start + scopeRangeOnMount;
				Vector3 projectedScope2 = rangePack1End + scopeRangeOnMount;

                float scopeRangePackT = ScopeGroup.calculateT(projectedScope1, projectedScope2, rangeMountEnd);

                if (scopeRangePackT < 0)
                {
                    scopeRangePackT = 0;
                }
                if (scopeRangePackT > 1)
                {
                    scopeRangePackT = 1;
                }

                projectedPoint = rangePack1Start + scopeRangePackT * (rangePack1End - rangePack1Start);
                scopeRangeOnMount = rangeMountEnd - projectedPoint;
                projectedScope1 = rangePack1Start + scopeRangeOnMount;
                projectedScope2 = rangePack1End + scopeRangeOnMount;


                scope.transform.position = ((projectedScope1 - rangePack1Start) + scope.transform.position);
			}
	}

	/// <summary>
	/// Handles the release of a dragged part. Returns false when either argument is null or the
	/// group ends up floated off the gun. Otherwise returns true, even if some mounts are left
	/// marked incompatible.
	/// </summary>
	public bool MouseReleased(AccessoriesManagerMode _accessoriesManagerMode, Transform controllingObject)
	{
		if(_accessoriesManagerMode == null || controllingObject == null)
		{
			return false;
		}
		
		GunModelPart sceneObject = controllingObject.GetComponent<GunModelPart>();

        // Loose MountOptic or MountLight parts touching the scope join the group first. Parts
        // already in a group are skipped, and parts whose TubeSize differs from the scope's are
        // left where they are.
        List<GunModelPart> partsToAdd = new List<GunModelPart>();

        foreach (GameObject collidingObj in scope.collidingObjects)
        {
            if (collidingObj == null)
            {
                continue;
            }

            GunModelPart collidingPart = collidingObj.GetComponent<GunModelPart>();
            ScopeGroup cachedScopeGroup = collidingPart.scopeGroup;
            if (cachedScopeGroup != null)
            {
                continue;
            }

            if (collidingPart.partInfo.category == Category.GetCategory("MountOptic") ||
                collidingPart.partInfo.category == Category.GetCategory("MountLight"))
            {
                partsToAdd.Add(collidingPart);
            }
        }

        foreach(GunModelPart part in partsToAdd)
        {
            if (scope.partInfo.GetMetadataValue("TubeSize") != part.partInfo.GetMetadataValue("TubeSize"))
            {
                continue;
            }

            // The part is taken out of the gun model before joining, so from then on it reaches
            // the gun only through the group.
            GunModel.currentGun.RemovePart(part);
            AddScopeMount(part);
        }

        // When the scope itself was dropped, each mount is snapped to it and a gun mount point is
        // looked up. The first mount that can be seated becomes the part through which the rest of
        // the group is seated.
        if (sceneObject == scope)
		{
            bool scopeMountSucceeded = false;
            foreach(ScopeMountInformation info in mounts)
            {
                calculateNewPosition(info);
                Transform mountTransform = null;

                List<Transform> invalidPoints = new List<Transform>();
                
                GunModelPart parentPart;
                string serializedMountPoint = info.mount.partInfo.mountPointName;

                float t = _accessoriesManagerMode.FindBestMountPoint(info.mount, out mountTransform, out parentPart, null, serializedMountPoint);
                if(mountTransform == null)
                {
                    continue;
                }

                //Try to find the best mount point max 3 times, make sure the position would be valid on the scope group
                for (int tryCount = 0; tryCount < 3; ++tryCount)
                {
                    // A point is accepted only when the manager's returned value is below 1 and
                    // every range of the mount would stay within its bound scope range there.
                    // Rejected points go into invalidPoints so the next lookup skips them, for at
                    // most three checks.
                    if (t < 1 && isNewMountPositionValid(info, mountTransform.transform.position))
                    {
                        info.mount.transform.position = mountTransform.transform.position;
                        info.mount.IncompatiblePart(false);

                        if (!scopeMountSucceeded)
                        {
                            scopeMountSucceeded = true;
                            sceneObject = info.mount;
                        }

                        break;
                    }
                    else
                    {
                        if(mountTransform == null)
                        {
                            break;
                        }
                        else
                        {
                            invalidPoints.Add(mountTransform.transform);
                            t = _accessoriesManagerMode.FindBestMountPoint(info.mount, out mountTransform, out parentPart, invalidPoints, serializedMountPoint);
                            continue;
                        }
                    }
                }

                if(scopeMountSucceeded)
                {
                    break;
                }
            }

            // When no mount could be seated, the group is taken off the gun and the group object
            // and every mount are moved under the float area. The manager's mount point display is
            // refreshed before returning.
            if(!scopeMountSucceeded)
            {
                //remove from gun
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.CalculateTotalMSRP();
                this.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();

                foreach(ScopeMountInformation info in mounts)
                {
                    info.mount.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                }

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();

                return false;
            }
		}

        // Finds the entry for the part now controlling the group: either the dragged mount or the
        // mount chosen above. Dropping a part that is not a mount of this group only logs an error
        // and carries on.
        ScopeMountInformation cMount = null;
        foreach(ScopeMountInformation mInfo in mounts)
        {
            if(mInfo.mount == sceneObject)
            {
                cMount = mInfo;
                break;
            }
        }

        if(cMount != null)
        {
            ControllingMount = cMount.mount;
            Transform mountTransform = null;
            GunModelPart parentPart;
            string serializedMountPoint = cMount.mount.partInfo.mountPointName;
            float t = _accessoriesManagerMode.FindBestMountPoint(cMount.mount, out mountTransform, out parentPart, null, serializedMountPoint);

            // The controlling mount is reseated in the gun model. The group and the mount are
            // removed and added again under parentPart at the chosen point, and the price total is
            // recalculated. Only then does the scope move to follow the mount.
            if (t < 1)
            {
                //try to mount new controlling mount
                cMount.mount.transform.position = mountTransform.transform.position;
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.RemovePartRecursive(cMount.mount);
                GunModel.currentGun.AddPartRecursive(cMount.mount, parentPart.uniqueIndex, mountTransform.name);
                GunModel.currentGun.AddScopeGroup(this, parentPart.uniqueIndex, mountTransform.name, false);
                GunModel.currentGun.CalculateTotalMSRP();

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();

                calculateNewScopePosition(cMount);
            }
            else
            {
                //remove from gun
                GunModel.currentGun.RemoveScopeGroup(this);
                GunModel.currentGun.CalculateTotalMSRP();
                this.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();

                foreach (ScopeMountInformation info in mounts)
                {
                    info.mount.transform.parent = SceneUtils.GetAccessoriesFloatAreaTransform();
                }

                _accessoriesManagerMode.SetActiveMountPoints(true);
                _accessoriesManagerMode.SetFloatAreaMountPoints();

                return false;
            }
        }
        else
        {
            Debug.LogError("Updating scope group could not find the controlling mount");
        }

        // Every other mount is snapped to the scope and seated on a gun mount point, with up to
        // three checks and rejected points excluded. Unlike for the controlling mount, only the
        // range fit is tested, not the manager's returned value. A mount that finds no point stays
        // in the group but is marked incompatible.
        foreach (ScopeMountInformation mInfo in mounts)
        {
            if(mInfo == cMount)
            {
                continue;
            }

            //Calculate Bind Position
            calculateNewPosition(mInfo);

            Transform mountTransform = null;
            GunModelPart parentPart;
            List<Transform> invalidPoints = new List<Transform>();
            string serializedMountPoint = mInfo.mount.partInfo.mountPointName;

            float t = _accessoriesManagerMode.FindBestMountPoint(mInfo.mount, out mountTransform, out parentPart, null, serializedMountPoint);
            bool shouldBind = false;
            for (int i = 0; i < 3; ++i)
            {
                if (mountTransform == null)
                {
                    break;
                }

                if (isNewMountPositionValid(mInfo, mountTransform.transform.position))
                {
                    mInfo.mount.transform.position = mountTransform.transform.position;
                    shouldBind = true;
                    mInfo.mount.IncompatiblePart(false);

                    GunModel.currentGun.RemovePartRecursive(mInfo.mount);
                    GunModel.currentGun.AddPartRecursive(mInfo.mount, parentPart.uniqueIndex, mountTransform.name);
                    break;
                }
                else
                {
                    invalidPoints.Add(mountTransform.transform);
                    t = _accessoriesManagerMode.FindBestMountPoint(mInfo.mount, out mountTransform, out parentPart, invalidPoints, serializedMountPoint);
                    continue;
                }
            }

            if(!shouldBind)
            {
                mInfo.mount.IncompatiblePart(true);
            }
        }
        

		return true;
	}

    /// <summary>
    /// Checks whether moving the mount to _newPosition would keep both ends of each of its ranges
    /// within the bound scope range. It shifts the range ends by the move and tests their t. The
    /// limits allow 0.001 slack: t of 1.0005 passes, while 1.001 or -0.001 fails. Only position
    /// along the range is tested, not distance from it.
    /// </summary>
    public bool isNewMountPositionValid(ScopeMountInformation _mountInfo, Vector3 _newPosition)
    {
        float t = 0.0f;
        for(int rangeIndex = 0; rangeIndex < _mountInfo.ranges.Count; ++rangeIndex)
        {
            Vector3 rangePack1Start = _mountInfo.boundRanges[rangeIndex].start.position;
            Vector3 rangePack1End = _mountInfo.boundRanges[rangeIndex].end.position;
            Vector3 rangeMountStart = _newPosition + (_mountInfo.ranges[rangeIndex].start.position - _mountInfo.mount.transform.position);
            Vector3 rangeMountEnd = _newPosition + (_mountInfo.ranges[rangeIndex].end.position - _mountInfo.mount.transform.position);

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMountStart);

            if(t <= -0.001f || t >= 1.001f)
            {
                return false;
            }

            t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMountEnd);

            if (t <= -0.001f || t >= 1.001f)
            {
                return false;
            }
        }

        return true;
    }

	/// <summary>
	/// Runs while a part is dragged. Moving the scope pulls every mount to it; moving a mount pulls
	/// the scope to that mount and then every other mount to the scope.
	/// </summary>
	public void UpdateMove(Transform controllingObject){
        if (controllingObject == scope.transform)
        {
            foreach (ScopeMountInformation mount in mounts)
            {
                calculateNewPosition(mount);
            }
        }
        else
        {
            ScopeMountInformation controllingMount = null;
            foreach(ScopeMountInformation mount in mounts)
            {
                if(mount.mount.transform == controllingObject)
                {
                    controllingMount = mount;
                    break;
                }
            }

            if(controllingMount != null)
            {
                calculateNewScopePosition(controllingMount);
            }
            else
            {
                Debug.LogError("Updating scope group could not find the controlling mount");
            }

            foreach (ScopeMountInformation mount in mounts)
            {
                if(mount == controllingMount)
                {
                    continue;
                }

                //Calculate Bind Position
                calculateNewPosition(mount);
            }
        }
	}

    /// <summary>
    /// True when both ends of every range of every mount lie within their bound scope range, with
    /// the same 0.001 slack as isNewMountPositionValid. An empty group counts as valid.
    /// </summary>
    private bool AreAllMountsValid()
    {
        float t;
        foreach (ScopeMountInformation mount in mounts)
        {
            for (int rangeIndex = 0; rangeIndex < mount.ranges.Count; ++rangeIndex)
            {

                Vector3 rangePack1Start = mount.boundRanges[rangeIndex].start.position;
                Vector3 rangePack1End = mount.boundRanges[rangeIndex].end.position;
                Vector3 rangeMount1Start = mount.ranges[rangeIndex].start.position;
                Vector3 rangeMount1End = mount.ranges[rangeIndex].end.position;

                t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMount1Start);


                if (t <= -0.001f)
                {
                    return false;
                }

                if (t >= 1.001f)
                {
                    return false;
                }

                t = ScopeGroup.calculateT(rangePack1Start, rangePack1End, rangeMount1End);

                if (t <= -0.001f)
                {
                    return false;
                }
                if (t >= 1.001f)
                {
                    return false;
                }

            }
        }

        return true;
    }

	/// <summary>
	/// Builds a group from saved bundle data. A new group object goes under the gun model and the
	/// scope under the group. Each bundle part whose parentPartIndex equals the scope's uniqueIndex
	/// is loaded as a mount and placed by its saved mount point and percent. Returns null on a null
	/// argument, or when no mount loads, after destroying everything it created.
	/// </summary>
	public static ScopeGroup CreateFromBundleParts(GunModel _gunModel, GunModelPart _modelPart, BundleInformation _bundle, List<BundlePart> _scopeGroupBundleParts)
	{
		if (_gunModel == null || _modelPart == null || _bundle == null || _scopeGroupBundleParts == null)
		{
			return null;
		}

		Debug.Log("[ScopeGroup] Creating scope group for: " + _modelPart.name);

		GameObject groupObj = new GameObject("ScopeGroup_" + _modelPart.name);
		if(groupObj == null)
		{
			return null;
		}

		ScopeGroup scopeGroup = groupObj.AddComponent<ScopeGroup>();
		if (scopeGroup == null)
		{
			return null;
		}

        SceneUtils.ParentAndResetTransform(scopeGroup.transform, _gunModel.transform);

        scopeGroup.scope = _modelPart;
        scopeGroup.scope.scopeGroup = scopeGroup;
        SceneUtils.ParentAndResetTransform(_modelPart.transform, scopeGroup.transform);

		List<GunModelPart> activeScopeMounts = new List<GunModelPart>();

		bool didFindAMountPart = true;
		// Each pass takes the first matching part and removes it from _scopeGroupBundleParts, so
		// the caller's list shrinks as parts are used. The loop ends when a pass finds no match.
		// The break right after Remove stops the enumeration from continuing over the changed
		// list.
		while (didFindAMountPart)
		{
			didFindAMountPart = false;
			
			BundlePart scopeMountPart = null;
			foreach (BundlePart part in _scopeGroupBundleParts)
			{
				// Parts lacking a mount point or percent are skipped and stay in the caller's
				// list.
				if (part == null || part.mountPoint == null || part.mountPercent == null)
				{
					continue;
				}

				// Only parts attached directly to the scope match. A negative index never matches,
				// even against a scope whose uniqueIndex is negative.
				if (!(part.parentPartIndex >= 0 && 
					part.parentPartIndex == _modelPart.uniqueIndex)){
					continue;
				}

				scopeMountPart = part;
				_scopeGroupBundleParts.Remove(scopeMountPart);

				break;
			}

			if (scopeMountPart != null)
			{
				didFindAMountPart = true;

				GunModelPart scopeMountModel = GunModelPart.LoadFromBundlePart(_bundle, scopeMountPart);

                SceneUtils.ParentAndResetTransform(scopeMountModel.transform, scopeGroup.transform);

				activeScopeMounts.Add(scopeMountModel);

				string mountPoint = scopeMountPart.mountPoint;

				float mountPercent = 0.0f;
				// Parsed with the invariant culture, so 0.25 reads as 0.25 while 0,25 fails. A
				// failed parse logs a warning and places the mount at 0.
				if (!float.TryParse(scopeMountPart.mountPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out mountPercent))
				{
					Debug.LogWarning("[ScopeGroup] Failed to parse mountPercent: " + scopeMountPart.mountPercent + " for Scope Group " + scopeGroup.scope.name);
				}

				scopeGroup.AddScopeMount(scopeMountModel, mountPoint, mountPercent);
			}
		}

		if(scopeGroup.mounts.Count <= 0 || scopeGroup.mounts[0].mount == null)
		{
			scopeGroup.scope.Destroy();

            foreach (GunModelPart part in activeScopeMounts)
            {
                part.Destroy();
            }

			UnityEngine.Object.Destroy(groupObj);

            return null;
		}
        else
        {
            //move all pieces together

            Vector3 pos = scopeGroup.transform.position - scopeGroup.mounts[0].mount.transform.position;

            // Every piece moves by the same amount, the group position minus the first mount's
            // position. The first mount then sits at the group's origin, and the scope and other
            // mounts keep their layout relative to it.
            foreach(ScopeMountInformation mInfo in scopeGroup.mounts)
            {
                mInfo.mount.transform.position += pos;
            }

            scopeGroup.scope.transform.position += pos;
        }

		return scopeGroup;
	}

    /// <summary>
    /// Reduces a mount range to a single point taken from both of its ends and picks the scope
    /// range for that point.
    /// </summary>
    private AttachRange getBestAttachRange(Vector3 _rangeStart, Vector3 _rangeEnd)
    {
        Vector3 rangeMountVector = (_rangeStart - _rangeEnd);
        Vector3 rangeStart = _rangeStart + 0.5f * rangeMountVector;
        return getBestAttachRange(rangeStart);
    }

    /// <summary>
    /// Picks the scope range whose t for _pos is nearest 0, which is not the range nearest in
    /// distance. Example: t values 0.3 and -1.2 pick the first. Returns null when the scope has no
    /// attach ranges. A range with |t| of 99999.9 or more is never picked.
    /// </summary>
    private AttachRange getBestAttachRange(Vector3 _pos)
    {
        if(scope == null || scope.attachRanges == null || scope.attachRanges.Count == 0)
        {
            return null;
        }

        float t = 99999.9f;
        AttachRange maxRange = null;

        foreach(AttachRange range in scope.attachRanges)
        {
            float rangeT = Mathf.Abs(ScopeGroup.calculateT(range.start.position, range.end.position, _pos));

            if(rangeT < t)
            {
                t = rangeT;
                maxRange = range;
            }
        }

        return maxRange;
    }

    /// <summary>
    /// Projects _proj onto the line through _p1 and _p2 and returns its place as an unclamped
    /// fraction: 0 at _p1, 1 at _p2, and below 0 or above 1 outside. Example: _p1 (0,0,0), _p2
    /// (2,0,0) and _proj (1,5,0) give 2 / 4 = 0.5. A zero-length segment returns 0 instead of
    /// dividing by zero.
    /// </summary>
    public static float calculateT(Vector3 _p1, Vector3 _p2, Vector3 _proj)
    {
        Vector3 v = _p2 - _p1;
        float sqrLength = v.sqrMagnitude;
        if (sqrLength == 0.0f)
        {
            return 0;
        }
        else
        {
            return Vector3.Dot(_proj - _p1, v) / sqrLength;
        }
    }
}

/// <summary>
/// Binds one mount to its group's scope. Entry i of boundRangeNames names the scope attach range
/// that the mount's attach range i is bound to.
/// </summary>
[System.Serializable]
public class ScopeMountInformation
{
    public ScopeMountInformation(GunModelPart _scope)
    {
        this.scope = _scope;        
    }

    public GunModelPart scope;
    public GunModelPart mount;
    /// <summary>
    /// Stores names rather than references; boundRanges resolves them against the scope on each
    /// read.
    /// </summary>
    public List<string> boundRangeNames = new List<string>();

    public List<AttachRange> ranges
    {
        get
        {
            return mount.attachRanges;
        }
    }

    /// <summary>
    /// Builds a new list on each read, in boundRangeNames order. A name with no scope range is
    /// dropped, which shifts later entries down. A name matching several scope ranges adds each of
    /// them.
    /// </summary>
    public List<AttachRange> boundRanges
    {
        get
        {
            List<AttachRange> bRanges = new List<AttachRange>();
            foreach (string rangeName in boundRangeNames)
            {
                foreach (AttachRange range in scope.attachRanges)
                {
                    if (range.name == rangeName)
                    {
                        bRanges.Add(range);
                    }
                }
            }

            return bRanges;
        }
    }

    /// <summary>
    /// The fraction along the first bound scope range at which the mount's first range starts.
    /// Returns 0 when either list is empty.
    /// </summary>
    public float GetT()
    {
        if(boundRanges.Count == 0 || ranges.Count == 0)
        {
            return 0;
        }

        return ScopeGroup.calculateT(boundRanges[0].start.position, boundRanges[0].end.position, ranges[0].start.position);
    }

    /// <summary>
    /// Moves the mount so its first range starts at fraction _t along its first bound scope range,
    /// so at least one binding is needed. Example: bound range (0,0,0) to (0,0,10), _t 0.5 and
    /// range start (0,1,1) move the mount by (0,-1,4).
    /// </summary>
    public void SetFromT(float _t)
    {
        Vector3 rangeStart = boundRanges[0].start.position;
        Vector3 rangeEnd = boundRanges[0].end.position;

        Vector3 startPoint = ranges[0].start.position;
        Vector3 packPoint = rangeStart + (_t) * (rangeEnd - rangeStart);
        Vector3 offset = packPoint - startPoint;

        mount.transform.position += offset;
    }
}
