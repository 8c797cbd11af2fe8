using UnityEngine;
using System.Globalization;
using System.Collections;

public class GunModel : MonoBehaviour {

	public delegate void ApplyBundleComplete();
	
	public static GunModel currentGun = null;
	public static GunModel heroGun = null;
	public static GunModel downloadingGun = null;
	public static Caliber activeCaliber = new Caliber("cal223rem");
	
	public ApplyBundleComplete applyBundleCB = null;
	
	public string gunType; //"AR15", "AR308", "AK", etc.
	public string gunCaliber = null;
	public bool wasModified = false;
	public int uniqueIndex = 1;
	public System.Collections.Generic.List<GunModelPart> parts;
	public System.Collections.Generic.List<BundleInformation> bundles = new System.Collections.Generic.List<BundleInformation>();
	public System.Collections.Generic.List<ScopeGroup> groups;
	
	public bool loaded = false; //true once all parts are loaded and positioned.
	public bool loadFailed = false;
	
	public Category rootCategory = null;
	public GunModelPart rootPart = null;
	
	private bool partsMoving = false;
	public delegate void PartsNoLongerMovingDelegate(bool _interrupted);
	private PartsNoLongerMovingDelegate partsNoLongerMovingCallback;
	
	public float gunTotalMSRP = 0f;
	
	private static UILabel priceTallyLabel = null;
	
	public System.Collections.Generic.Dictionary<BundleInformation, float> bundlePrices = new System.Collections.Generic.Dictionary<BundleInformation, float>();
	
	private DownloadingState downloadingGunState = DownloadingState.Idle;
	
	#region General Gun Methods
	
	public static GunModel CreateInstance(string _gunType, string _rootCategory) {
		GameObject gunModelObject = new GameObject("GunModel - NO NAME");
		if (gunModelObject == null) {
			Debug.LogWarning("[GunModel] Could not create GameObject for new GunModel");
			return null;
		}
		
		GunModel gunModel = gunModelObject.AddComponent<GunModel>();
		if (gunModel == null) {
			Debug.LogWarning("[GunModel] Could not create GunModelPart for new GunModel");
			return null;
		}
		
		gunModel.gunType = _gunType;
		gunModel.rootCategory = Category.GetCategory(_rootCategory);
		
		gunModel.Show(false);
		
		Transform modelNodeTransform = SceneUtils.GetGunModelNodeTransform();
		if (modelNodeTransform != null) {
			SceneUtils.ParentAndResetTransform(gunModel.transform, modelNodeTransform);
		}
		
		return gunModel;
	}
	
	
	private void Awake() {
		uniqueIndex = 1;
		parts = new System.Collections.Generic.List<GunModelPart>();
		groups = new System.Collections.Generic.List<ScopeGroup>();
		rootPart = null;
		gunTotalMSRP = 0;
		wasModified = false;
	}
	
	public void OnDestroy()
	{
		Debug.Log("[GunModel] OnDestroy() - " + this.name);
		
		rootPart = null;
		if (parts != null) {
			System.Collections.Generic.List<GunModelPart> partsCopy = new System.Collections.Generic.List<GunModelPart>();
			foreach (GunModelPart part in parts) {
				partsCopy.Add(part);
			}
			foreach (GunModelPart mdlPart in partsCopy) {
				if (mdlPart != null && mdlPart.partInfo != null) {
					mdlPart.Destroy();
				}
			}
			parts.Clear();
			parts = null;
		}
		if (bundles != null) {
			bundles.Clear();
		}
		bundles = null;
	}
	
	#endregion Construction / Destruction
	
	#region Gun Model Management
	
	public void ScratchModel() { 
		foreach(GunModelPart part in parts) {
			if (part != null)
				part.ScratchPart();		
		}
	}
	
	public GunModel CreateCopy() {
		Show(true);
		//hold up, get started.  This copy should copy with the proper 
		//parent/child structure intact, as well as the scope groups - you know - everything and the 
		//kitchen sink.
		
		//deep copy, but instantiates its own fresh parts in the process.
		GunModel gunCopy = (GunModel)MonoBehaviour.Instantiate(this); 
		SceneUtils.ParentAndResetTransform(gunCopy.transform, SceneUtils.GetGunModelNodeTransform());
		gunCopy.name = this.name + "_Copy";
		gunCopy.uniqueIndex = this.uniqueIndex;
		gunCopy.loaded = this.loaded;
		gunCopy.loadFailed = this.loadFailed;
		gunCopy.rootCategory = Category.GetCategory(this.rootCategory.id);
			
		//the copy will have its own GunModelPart but bare components, so let's fill these in 
		//with deep copies of their corresponding parts
		gunCopy.bundles.Clear();
		
		System.Collections.Generic.List<GunModelPart> componentParts = new System.Collections.Generic.List<GunModelPart>();
	    foreach (GunModelPart cmpPart in gunCopy.GetComponentsInChildren<GunModelPart>()) { 
			componentParts.Add(cmpPart);
		}
		
		System.Collections.Generic.List<ScopeGroup> cmpGroups = new System.Collections.Generic.List<ScopeGroup>();
	    foreach (ScopeGroup cmpGroup in gunCopy.GetComponentsInChildren<ScopeGroup>()) { 
			cmpGroups.Add(cmpGroup);
		}
		
		
		System.Collections.Generic.List<GunModelPart> mountedParts = new System.Collections.Generic.List<GunModelPart>();
		if (this.groups != null) {
			foreach(ScopeGroup gp in this.groups) {
				if (gp.scope != null) {
					mountedParts.Add(gp.scope);
				}
				foreach(ScopeMountInformation mountInfo in gp.mounts) {
					if (mountInfo.mount != null) {
						mountedParts.Add(mountInfo.mount);
					}
				}
			}
		}

		
		foreach(GunModelPart modelPart in this.parts) {
			if (modelPart == null || modelPart.partInfo == null) {
				continue;
			}
			
			if (mountedParts.Contains(modelPart)) continue;
			
			GunModelPart componentPart = null;
			foreach(GunModelPart cP in componentParts) {
				if (cP.uniqueIndex == modelPart.uniqueIndex) {
					componentPart = cP;
					break;
				}
			}
			
			if (componentPart == null) {
				continue;
			}
			
			componentPart.FinishCopying(modelPart);
			if (modelPart == rootPart) {
				gunCopy.rootPart = componentPart;
			}
			
			//now add this to its parent in the copy.
			//this is slightly tricky if this modelpart is a the scope mount or primary mount of scopegroup
			//(they won't have their parent nodes set.)  Don't want to add twice.
			
			GunModelPart parent = modelPart.GetParentPart();
			int parentIndex = -1;
			string nodeName = null;
			if (parent != null) {
				parentIndex = parent.uniqueIndex;
				if (modelPart.transform.parent != null) {
					nodeName = modelPart.transform.parent.name;
				}
			}
			
			GunModelPart firstParent = gunCopy.GetPart(parentIndex);
			gunCopy.AddPart(componentPart, firstParent, nodeName);
			//we're done doing stuff to this modelPart - remove it from the list
			//so we don't attempt to double add it.
			componentParts.Remove(componentPart);
		}	
		
		if (this.groups != null) {
			foreach(ScopeGroup gp in this.groups) {
				if (gp == null) {
					continue;
				}
				ScopeGroup copyGroup = null;
				foreach(ScopeGroup cmpGroup in cmpGroups) { 
					if (cmpGroup.uniqueIndex == gp.uniqueIndex) {
						copyGroup = cmpGroup;
						break;
					}
				}
				
				if (copyGroup == null) {
					Debug.LogWarning("[GunModel] Failed to create scope group copy for " + this.name);
					continue;
				}
				
				GunModelPart copyPart = null;		
				//hmm.  time to add the scope-specific
				foreach(GunModelPart cP in componentParts) {
					if (cP.uniqueIndex == gp.scope.uniqueIndex) {
						copyPart = cP;
						copyPart.FinishCopying(gp.scope);
						break;
					}
				}
				
				if (copyPart == null) {
					continue;
				}
				//we'll deal with this in the next part, after we attach the mounts
				componentParts.Remove(copyPart);
				
				copyGroup.scope = copyPart;
				
				foreach(ScopeMountInformation mountInfo in gp.mounts) {
					GunModelPart copyMount = null;
					foreach(GunModelPart cP in componentParts) {
						if (cP.uniqueIndex == mountInfo.mount.uniqueIndex) {
							copyMount = cP;
							cP.FinishCopying(mountInfo.mount);
							break;
						}
					}
					
					if (copyMount == null) { continue; }
					
					//don't register the scope with the model until after the
					//primary and secondary mounts are in, otherwise this will break

					
					if (copyPart != null && copyPart.uniqueIndex < copyMount.uniqueIndex) {
						gunCopy.AddGunModelPart(copyPart);
						copyPart = null;
					}
					
					
					gunCopy.AddGunModelPart(copyMount);

					componentParts.Remove(copyMount);
					
					ScopeMountInformation copyMountInfo = new ScopeMountInformation(copyGroup.scope);
					
					copyMountInfo.mount = copyMount;
					copyMountInfo.mount.scopeGroup = copyGroup;
					 
					foreach(string mountRange in mountInfo.boundRangeNames) {
						copyMountInfo.boundRangeNames.Add(mountRange);
					}
					
					copyMountInfo.SetFromT(mountInfo.GetT());
					copyGroup.mounts.Add(copyMountInfo);
				}
				
				if (copyPart != null) { 
					gunCopy.AddGunModelPart(copyPart);
				}
				
				gunCopy.groups.Add(copyGroup);
				cmpGroups.Remove(copyGroup);
			}
		}
		
		gunCopy.bundlePrices = new System.Collections.Generic.Dictionary<BundleInformation, float>(this.bundlePrices);
		
		foreach(GunModelPart p in componentParts) {
			GameObject.Destroy(p.gameObject);
		}

		foreach(ScopeGroup cG in cmpGroups) {
			GameObject.Destroy(cG.gameObject);
		}

		gunCopy.ResetUniqueIndices();
		
		return gunCopy;
	}
	
	public int GetUniqueIndex() {
		return uniqueIndex++;
	}
	
	public void ResetUniqueIndices() {
		if (this.parts == null) {
			return;
		}
		this.uniqueIndex = 1;
		foreach(GunModelPart part in this.parts) {
			part.uniqueIndex = GetUniqueIndex();
			part.GenerateName();
		}
	}
	
	#region Public Bundle
	public void SetUserBundlePrice(BundleInformation _bundle, float _price) {
		if (bundlePrices.ContainsKey(_bundle)) {
			bundlePrices[_bundle] = _price;
		} else {
			bundlePrices.Add(_bundle,_price);
		}
	}

	public float GetUserBundlePrice(BundleInformation _bundle) {
		if (bundlePrices.ContainsKey(_bundle)) {
			return bundlePrices[_bundle];
		}
		
		return 0f;
	}
	#endregion Public Bundle
	public bool IsLoaded()
	{
		if (loaded) {
			return true;
		}
		
		if (parts.Count == 0) {
			return false;
		}
		
		loaded = true; //assume that we're loaded, until proven false below
		loadFailed = false; //assume no failure, until proven true below
		foreach (GunModelPart mptInfo in parts){
			if (mptInfo.loadFailed) {
				loaded = false;
				loadFailed = true;
				break;
			}
			if (!mptInfo.modelLoaded) {
				loaded = false; //actually, we continue to go through all the parts, so that
								//we can know if any of the parts failed to load.
			}
		}
		return loaded;
		
	}
	
	#endregion General Gun Methods
	
	#region Bundle Management
	public bool AddBundle(BundleInformation _bundleInfo)
	{
		if (_bundleInfo == null) {
			return false;
		}
		
		BundleInformation localBundle = BundleInformation.GetBundleInformation(_bundleInfo.id);
		if (localBundle == null) {
			return false;
		}
		
		if (this.bundles == null) {
			return false;
		}
		
		if (this.bundles.Contains(localBundle)) {
			Debug.Log("[GunModel] Trying to add the same bundle to the gun "+_bundleInfo.displayName);
			return false;
		}
		
		this.bundles.Add(localBundle);
		
		return true;
	}
	
	public void RemoveBundle(BundleInformation _bundleInfo)
	{
		if (_bundleInfo == null) {
			return;
		}
		
		if (this.bundles == null || !this.bundles.Contains(_bundleInfo)) {
			return;
		}

		Debug.Log("[GunModel] Removing bundle "+_bundleInfo.displayName);
		//if bundle modelparts are removed, don't scrap them
		//set to null - the spec says untouched.
		foreach(GunModelPart part in parts) {
			if (part.partOfBundle == _bundleInfo) {
				part.SetBundle(null,null);
			}
		}
		
		this.bundles.Remove(_bundleInfo);
	}
	#endregion Bundle Management
	#region Scope Group Management
	public bool AddScopeGroup(ScopeGroup _group, int _parentPartIndex = -1, string _mountPoint = null, bool _moveAsGroup=false) {
		if (this.groups.Contains(_group)) {
			Debug.LogWarning("[GunModel] Trying to add the same group to the model " + this.name);
			return false;
		}
		
		GunModelPart parentPart = null;
		foreach(GunModelPart part in this.parts) {
			if (part.uniqueIndex == _parentPartIndex) {
				parentPart = part;
				break;
			}
		}
		
		if (parentPart == null) {
			Debug.LogWarning("[GunModel] Failed to add group to model (" + this.name + ") because parent part (" + _parentPartIndex + ") was not found");
			return false;
		}
		
		//first, repare the scope - this will reset it's parent transform relative to the parent part
		_group.SetParentPart(parentPart, _mountPoint, _moveAsGroup);
		
		//regenerate the uniqueIndex because we're siting around idling in this GunModel.
		if (_group.uniqueIndex < 0) {
			_group.uniqueIndex = GetUniqueIndex();
			_group.GenerateName();
		}
  		//now add the scope to this model
		this.groups.Add(_group);
		//finalize it into the model hierarchy indices and whatnot
		AddToPartList(_group.scope);
		return true;
	}
	
	public void RemoveScopeGroup(ScopeGroup _group) {
		if (_group == null) {
			return;
		}
		
		if (this.groups == null || !this.groups.Contains(_group)) {
			return;
		}
		
		this.groups.Remove(_group);
		
		//passerbys that for some reason still have a reference to this particular scopegroup 
		//can ask GetUniqueIndex to confirm whether or not it has been removed.  
		//silly, but possibly a neater alternative than, say, nulling out the reference.
		_group.uniqueIndex = -1;
		
		
		//scopegroups are gameobjects, so deal with all their parts...
		System.Collections.Generic.List<GunModelPart> parts = _group.GetParts();
		foreach(GunModelPart g in parts) {
			RemovePartRecursive(g);
		}
	}
	#endregion Scope Group Management
	#region Model Part Management
	public void AddPartRecursive(GunModelPart _part, int _uniqueIndex, string _mountPointName) {
		currentGun.AddPart(_part,GetPart(_uniqueIndex),_mountPointName);
		//ok, because this might have its own children (in the case of scope groups - the scope-scope), 
		//we're going to want to grab all the components and recursively add them
		GunModelPart[] children = _part.gameObject.GetComponentsInChildren<GunModelPart>();
		foreach(GunModelPart child in children) {
			if (child == _part) {
				continue;
			}
			
			//because itemInfo.component.GetComponentsInChildren will also return _part,
			//we can check to see if we need to deal with this being the parent of a scopegroup
			if (child.scopeGroup && child.scopeGroup.scope == child) {
				//this child is a scope.  let's deal with it first
				if (child.scopeGroup.parentPart) {
					AddScopeGroup(child.scopeGroup, child.scopeGroup.parentPart.uniqueIndex, child.scopeGroup.transform.parent.name, true);
				}
			} else if (child) {
				//this child is a simple part
				AddPart(child,GetPart(child.parentPart.uniqueIndex),child.transform.parent.name);
			}
		}
	}

	public void RemovePartRecursive(GunModelPart _part)
	{
		if (currentGun != null) {
			currentGun.RemovePart(_part);
		}
		//ok, because this might have its own children (in the case of scope groups - the scope-scope), 
		//we're going to want to grab all the components and recursively remove them
		GunModelPart[] children = _part.gameObject.GetComponentsInChildren<GunModelPart>();
		foreach(GunModelPart child in children) {
			if (child == _part) {
				continue;
			}
			
			//because itemInfo.component.GetComponentsInChildren will also return _part,
			//we can check to see if we need to deal with this being the parent of a scopegroup
			if (child.scopeGroup && child.parentPart) {
				//this child is a scope.  let's deal with it first
				RemoveScopeGroup(child.scopeGroup);
			}
			
			if (child) {
				//this child is a simple part
				RemovePart(child);
			}
		}
	}
	
	public bool ReparentPart(GunModelPart _modelPart, GunModelPart _parentPart, string _mountPoint = null) {
		if (_modelPart.parentPart != null) {
			//remove from current parent
			_modelPart.parentPart.RemoveChild(_modelPart);
		}
		RemovePart(_modelPart);
		
		//add as child to new parent
		bool result = AddPart(_modelPart, _parentPart, _mountPoint);
		if (result) {
			_parentPart.AddChild(_modelPart);
		}
		
		return result;
	}
	
	
	public bool AddPart(GunModelPart _modelPart, GunModelPart _parentPart = null, string _mountPoint = null)
	{
		if (this.parts.Contains(_modelPart)) {
			Debug.LogWarning("[GunModel] Trying to add the same part (" + _modelPart.name + ") to the model " + this.name);
			return false;
		}
		
		if (_parentPart == null) {
			if (_modelPart.partInfo.category != this.rootCategory) {
				Debug.LogWarning("[GunModel] Failed to add root part (" + _modelPart.name + ") to model " + this.name);
				return false;
			}
			
			rootPart = _modelPart;
			SceneUtils.ParentAndResetTransform(rootPart.transform, this.transform);
			
		} else {
			if (!_modelPart.SetParentPart(_parentPart, _mountPoint, null)) {
				Debug.LogWarning("[GunModel] Failed to add root part (" + _modelPart.name + ") to parent part " + _parentPart.name);
				return false;
			}
		}
		
		this.AddToPartList(_modelPart);
		return true;
	}
	
	private void AddToPartList(GunModelPart _modelPart) {
		//be sure part is actually in parts
		if (parts.Contains(_modelPart)) {
			Debug.LogWarning("[GunModel] Trying to add the same part to the list of parts in the gun model");
			return;
		}

		if (!_modelPart.modelLoaded) {
			loaded = false;
		}
		
		bool partAdded = true;
		//want to insert this part into the correct double-link hierarchy order
		if (_modelPart.HasChildren()) {//if it has children, insert before the first child that is in the gun
			int minIdx = parts.Count;
			foreach(GunModelPart childPart in _modelPart.GetChildren()) {
				int childInsertIndex = parts.IndexOf(childPart);
				if (childInsertIndex < minIdx && childInsertIndex >= 0) {
					minIdx = childInsertIndex;
				}
			}
			if (minIdx < parts.Count) {
				partAdded = false;
				//at this point, index should be = to the first child - so insert there
				parts.Insert(minIdx, _modelPart);
			}
		}
		
		if (partAdded) {//then it wasn't added to the list of parts with children - so just add it to the end
			parts.Add(_modelPart);
		}
		
		if (_modelPart.uniqueIndex < 0) {
			_modelPart.uniqueIndex = GetUniqueIndex();
			_modelPart.GenerateName();
		}
		
		_modelPart.gunModel = this;
		if (!_modelPart.isScratchPart) //scratch parts shouldn't be added to the bundles
		{
			if (_modelPart.partOfBundle != null && !bundles.Contains(_modelPart.partOfBundle)) {
				AddBundle(_modelPart.partOfBundle);
			}
		}
	}
	
	public void UpdateBundles()
	{
		this.bundles.Clear();
		foreach(GunModelPart modelPart in parts) {
			if (!modelPart.isScratchPart) //scratch parts shouldn't be added to the bundles
			{
				if (modelPart.partOfBundle != null && !bundles.Contains(modelPart.partOfBundle)) {
					AddBundle(modelPart.partOfBundle);
				}
			}
		}
	}
	
    private void RemoveFromPartList(GunModelPart _modelPart)
	{
		if (this.parts.Contains(_modelPart)) {
			this.parts.Remove(_modelPart);
		}
		
		_modelPart.uniqueIndex = -1;
		_modelPart.gunModel = null;
		if (_modelPart.partOfBundle != null) {
			BundleInformation localBundle = _modelPart.partOfBundle;
			if (this.bundles.Contains(localBundle)) {
				//search other parts to see if this bundle is necessary
				bool bundleCanBeRemoved = true;
				foreach(GunModelPart part in this.parts) {
					if (localBundle == part.partOfBundle) {
						bundleCanBeRemoved = false;
						break;
					}
				}
				if (bundleCanBeRemoved) {
					RemoveBundle(localBundle);
				}
				
			}
		}
	}
	
    public GunModelPart GetRootPart()
	{
		return rootPart;
	}
	
	public GunModelPart GetPart(PartInformation _partInfo)
	{
		foreach(GunModelPart part in this.parts) {
			if (part.partInfo == _partInfo) {
				return part;
			}
		}
		
		return null;
	}
	
	public GunModelPart GetPart(int _index)
	{
		foreach(GunModelPart part in this.parts) {
			if (part.uniqueIndex == _index) {
				return part;
			}
		}
		
		return null;
	}
	
	public float GetLenghtOfPull()
	{
		System.Collections.Generic.List<string> compCategories;
		switch(SceneManager.GunType)
		{
		case "HK9X":
			compCategories = new System.Collections.Generic.List<string>{"ReceiverExtension", "SlidingStock", "ButtStock", "StockAdapter", "Stock"};
			break;
		case "GLOCK":
			compCategories = new System.Collections.Generic.List<string>{"FramePlug", "Slide", "Frame"};
			break;
		case "T22":
			compCategories = new System.Collections.Generic.List<string>{"ReceiverExtension", "SlidingStock", "Chassis", "StockAdapter", "Stock"};
			break;	
		case "AK":
			compCategories = new System.Collections.Generic.List<string>{"ButtStock", "ReceiverExtension", "SlidingStock", "RearTrunnion", "StockAdapter", "GripPlate", "Grip"};
			break;
		case "R700":
			compCategories = new System.Collections.Generic.List<string>{"Stock", "ReceiverExtension", "SlidingStock", "ChassisStock", "ButtPad"};
			break;
		case "AR308":
		case "AR15":
		default:
			compCategories = new System.Collections.Generic.List<string>{"Stock", "ReceiverExtension", "SlidingStock", "Grip"};
			break;
		}
		
		GunModelPart closeComponent;
		GunModelPart farComponent;
		//need to do this on a per-rifle basis to take into account diff rifle architecture
		switch(SceneManager.GunType)
		{
			//For most gun types, the shortest part is TriggerGroup, and the furthest is Receiver
		case "HK9X":
			closeComponent = GetCategoryPart(Category.GetCategory("Trigger"));
			farComponent = GetCategoryPart(Category.GetCategory("Receiver"));
			break;
		case "GLOCK":
			closeComponent = GetCategoryPart(Category.GetCategory("Trigger"));
			farComponent = GetCategoryPart(Category.GetCategory("Frame"));
			break;
		case "T22":
			closeComponent = GetCategoryPart(Category.GetCategory("TriggerGuardAssembly"));
			farComponent = GetCategoryPart(Category.GetCategory("Receiver"));
			break;	
		case "AK":
			closeComponent = GetCategoryPart(Category.GetCategory("TriggerGroup"));
			farComponent = GetCategoryPart(Category.GetCategory("Receiver"));
			break;
		case "R700":
			closeComponent = GetCategoryPart(Category.GetCategory("TriggerGroup"));
			farComponent = GetCategoryPart(Category.GetCategory("Chassis"));
			break;
		case "AR308":
		case "AR15":
		default:
			closeComponent = GetCategoryPart(Category.GetCategory("TriggerGroup"));
			farComponent = GetCategoryPart(Category.GetCategory("LowerReceiver"));
			break;
		}
			
		Bounds bounds = new Bounds(closeComponent.transform.position, Vector3.zero);
			//get all of the touching components left over
		foreach(string category in compCategories)
		{
			GunModelPart modelPart = GetCategoryPart(Category.GetCategory(category));
			if (modelPart) {
				bounds.Encapsulate(modelPart.GetBoundsNoChildren());
			}
		}
			
		//then, now that we've grabbed everything, add the back half of rec to the list
		if (farComponent != null) {
			Bounds farBounds = new Bounds(farComponent.transform.position, Vector3.zero);
			farBounds.Encapsulate(farComponent.GetBoundsNoChildren());
			Vector3 localExtents = farBounds.center + farBounds.size/2;
			bounds.Encapsulate(localExtents);
		}
			
	    return bounds.size.z;
	}
	
	public float GetOverallLength() {
		System.Collections.Generic.List<string> compCategories;
		switch(SceneManager.GunType)
		{
		case "HK9X":
			compCategories = new System.Collections.Generic.List<string>{"Barrel","Stock","MuzzleDevice","ReceiverExtension",
			"QDSuppressor","SlidingStock","HandGuard","ButtStock"};
			break;	
		case "GLOCK":
			compCategories = new System.Collections.Generic.List<string>{"Barrel","MuzzleDevice","Slide",
			"QDSuppressor","Frame","GripPlug"};
			break;	
		case "T22":
			compCategories = new System.Collections.Generic.List<string>{"Barrel","MuzzleDevice","ReceiverExtension",
			"QDSuppressor","SlidingStock","Chassis"}; //no longer has a separate receiver
			break;	
		case "AK":
			compCategories = new System.Collections.Generic.List<string>{"Barrel","ButtStock","MuzzleDevice","ReceiverExtension",
			"QDSuppressor","SlidingStock","FrontSight","RearTrunnion","GasBlock","Receiver","StockAdapter","GripPlate","Grip"};
			break;
		case "R700":
			compCategories = new System.Collections.Generic.List<string>{"Barrel","Stock","MuzzleDevice","ReceiverExtension",
			"QDSuppressor","SlidingStock","Chassis","ChassisMount","ChassisStock","ButtPad"}; //no longer has a separate receiver
			break;
		case "AR308":
		case "AR15":
		default:
			compCategories = new System.Collections.Generic.List<string>{"Barrel","Stock","MuzzleDevice","ReceiverExtension",
			"QDSuppressor","SlidingStock","HandGuard","LowerReceiver","Grip"};
			break;
		}
		
		Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
		foreach(string category in compCategories)
		{
			GunModelPart modelPart = GetCategoryPart(Category.GetCategory(category));
			if (modelPart) {
				bounds.Encapsulate(modelPart.GetBoundsNoChildren());
			}
		}	
	    return bounds.size.z;
	}
	
	public int CountMetadata(string metadataName)
	{
		int metadataCount = 0;
		foreach(GunModelPart modelPart in parts) {
			if (modelPart.isScratchPart) continue;
			if (modelPart.partInfo.metadata.ContainsKey(metadataName))
			{
				string val = modelPart.partInfo.GetMetadataValue(metadataName);
				switch(val.ToUpper()) {
					case "TRUE":
					case "YES":
						metadataCount++;
						break;
					default:
						int parsedMetadataCount = 0;
						if (int.TryParse(val,out parsedMetadataCount)) {
							metadataCount += parsedMetadataCount;
						}
						break;	
				}
			}			
		}
		
		return metadataCount;
	}

    public GunModelPart GetCategoryPart(Category _category, string _mountPoint = null)
	{
		if (this.parts == null) {
			return null;
		}
		
		foreach(GunModelPart modelPart in this.parts) {
			if (modelPart == null || modelPart.partInfo == null) {
				Debug.LogWarning("[GunModel] Found a null part in the list of gun model parts");
				continue;
			}
			if (modelPart.partInfo.category == _category) {
				if (_mountPoint == null || (modelPart.transform.parent != null && modelPart.transform.parent.name.Equals(_mountPoint))) {
					return modelPart;
				}
			}
		}
		
		return null;
	}
	
	public GunModelPart GetPartWithMountPointByName(string name)
	{
		foreach(GunModelPart modelPart in this.parts) {
			if (modelPart.mountPoints == null) {
				continue;
			}
			foreach(UnityEngine.Transform mount in modelPart.mountPoints) {
				if (mount.name == name) {
					return modelPart;
				}
			}
		}
		return null;
	}
	
	public string GetWeightString()
	{
		bool containsScratchPart = false;
		float gunWeightOz = 0;
		foreach(GunModelPart modelPart in parts) {
			float modelPartWeight = modelPart.partInfo.weight;
			if (modelPartWeight >= 0) {
				gunWeightOz += modelPartWeight;
			} else {
				containsScratchPart = true;
			}
		}
		string ret = string.Empty;
		if (containsScratchPart) {
			ret = "~";
		}
		if (gunWeightOz > 16) {
			ret = ret + ((int)(gunWeightOz/16)).ToString("0") + " lbs " + (gunWeightOz%16).ToString("0.00") + " oz";
		} else {
			ret = ret + gunWeightOz.ToString("0.00") + " oz";
		}
		return ret;
	}
	
	
	public void CalculateTotalMSRP()
	{
		gunTotalMSRP = 0;
		foreach(GunModelPart modelPart in parts) {
			if (modelPart == null || modelPart.partInfo == null) {
				Debug.LogWarning("[GunModel] Found bad modelPart in parts list");
				continue;
			}
			//if this part is loaded as a scratch part or it's part of a bundle, don't count it.
			//Bundle MSRP is calculated separately.
			if (modelPart.isScratchPart || modelPart.partOfBundle != null || modelPart.BeingDestroyed) {
				continue;	
			}
			gunTotalMSRP += modelPart.partInfo.MSRPVal;
		}
		foreach(BundleInformation bundle in bundles) {
			gunTotalMSRP += bundle.MSRPVal;
		}
		
		if (currentGun == this) {
			UpdateCurrentGunMSRP();
		}
		
		
	}
	
	public void CheckForConflicts()
	{
		foreach (GunModelPart currentPart in parts){
			if (currentPart == null) {
				Debug.Log("[GunModel] Found a null part in gun model parts");
				continue;
			}
			
			if (currentPart.isScratchPart) //don't perform this for scratch parts - it makes the part annoying to remove
			{
				continue;
			}
			
			PartInformation pInfo = currentPart.partInfo;
		    bool foundConflict = CheckPartForConflict(pInfo, true);
			currentPart.IncompatiblePart(foundConflict);
		}
	}
	
	public bool PartCausesConflict(PartInformation _part, bool _applyIncompatibleMaterialToModel = false)
	{
		return CheckPartForConflict(_part, _applyIncompatibleMaterialToModel);
	}
	
	private bool CheckPartForConflict(PartInformation _part, bool _applyIncompatibleMaterial)
	{
		if (_part == null) {
			return false;
		}
		GunModelPart existingPart = GetCategoryPart(_part.category);
		if (existingPart != null && existingPart.partInfo == _part) {
			existingPart = null;
		}
		PartConflicts possibleConflicts = PartConflicts.possibleConflicts;
		if (possibleConflicts == null) {
			return false;
		}
		bool result = false;
		//all of these searches need to pass, and this has to be rather efficient.
		foreach(string searchName in possibleConflicts.searchList.Keys) {
			PartConflict_Search bundleSearch = possibleConflicts.searchList[searchName];
			if (bundleSearch == null) {
				Debug.Log("[GunModel] Found a null search: " + searchName);
				continue;
			}
			if (searchName == "MuzzleToGasblock") {
				Debug.Log("pause");	
			}
			
			if (!bundleSearch.PartSatisfiesSearchCriteria(_part)) {
				continue;
			}
			
			foreach(PartConflict pConflict in possibleConflicts.partConflicts) {
				if (!pConflict.ContainsSearch(bundleSearch)) {
					continue;
				}
				
				System.Collections.Generic.List<GunModelPart> conflictedParts = new System.Collections.Generic.List<GunModelPart>();
				bool conflictFound = true;
				foreach(PartConflict_Search searchCriteria in pConflict.searchCriteria) {
					if (searchCriteria == null || searchCriteria == bundleSearch) {
						continue;
					}
					
					GunModelPart foundPart = null;
					foreach(GunModelPart gunPart in parts) {
						if (gunPart == null) {
							Debug.Log("[GunModel] Found a null part in gun model parts");
							continue;
						}
				
						PartInformation gunPartInfo = gunPart.partInfo;
						if (existingPart != null && existingPart == gunPart) {
							gunPartInfo = _part;
						} else if (_part.category == searchCriteria.category) {
							gunPartInfo = _part;
						} else if (gunPart.isScratchPart) {
							continue;
						}
						
						
						if (gunPartInfo == null) {
							continue;
						}
						
						if (gunPartInfo.category != searchCriteria.category) {
							continue;
						}
						
						if (!searchCriteria.PartSatisfiesSearchCriteria(gunPartInfo)) {
							continue;
						}
						
						foundPart = gunPart;
						break;
					}
					
					if (foundPart == null) {
						conflictFound = false;
					} else {
						conflictedParts.Add(foundPart);
					}
				}
				
				if (conflictFound) {
					result = true;
					if (_applyIncompatibleMaterial) {
						foreach(GunModelPart conflictedPart in conflictedParts) {
							conflictedPart.IncompatiblePart(true);
						}
					}
				}
			}
		}
		
		return result;
	}
	
	public void RemovePart(GunModelPart _modelPart)
	{
		if (_modelPart == null) {
			return;
		}
		
		if (this.parts == null || !this.parts.Contains(_modelPart)) {
			return;
		}
		
		RemoveFromPartList(_modelPart);
	}
	
	public bool AddGunModelPart(GunModelPart _modelPart)
	{
		if (_modelPart == null || _modelPart.partInfo == null) {
			return false;
		}
		
		_modelPart.ShowPart(true);
		
		if (!_modelPart.partInfo.isAccessory && GetCategoryPart(_modelPart.partInfo.category) != null) {//there can only be one part of this category on the gun
			Debug.LogWarning("[GunModel] Trying to add gun model part of category " + _modelPart.partInfo.category.name + " when a part with that category already exists");
			return false;
		}
		
		AddToPartList(_modelPart);
		_modelPart.gunModel = this;	
		return true;
	}
	
	public bool SwapParts(GunModelPart _partInGun, GunModelPart _swapPart, 
		GunModelPart _originalPart, bool removeUnattachedParts=false) {
		if (_partInGun == null || _swapPart == null) {
			return false;
		}
		if (!parts.Contains(_partInGun)) {
			Debug.LogWarning("[GunModel] Trying to swap a part that is not in the gun model");
			return false;
		}
		//DEAL WITH CHILDREN
		//first - deal with this part's children - reparent them, (and recursively, their children)
		//to the swap part.  If this fails, delete.
		//first, if this part has a children, we need to process them.
		
		
		//this is hard - we want the _originalpart to 
		//preside, because this is the state the model preferred initially, and just
		//try to replicate this part using metadata.  However, there are cases where this is
		//impossible.  For example, if we're replacing a Gasblock Mount with a QuadRail, and a MIL-x 
		//foregrip was attached, we'll grab the mil-x foregrip from the gas block mount instead of the quad rail
		System.Collections.Generic.List<GunModelPart> children =  null;
		if (_originalPart != null) {
			children = _originalPart.GetChildren(); 
        }
		
		if (children == null || children.Count <= 0) {
			children = _partInGun.GetChildren(); 
		}
		foreach(GunModelPart child in children) {
			if (!child.AttachToPossibleParentPart(_swapPart)) {
				Debug.Log("[GunModel] Failed to attach " + child.name + " to " + _swapPart.name);
				child.ShowPart(false);
				if (removeUnattachedParts) {
					RemovePart(child);
				} else if (_originalPart != null && !child.AttachToPossibleParentPart(_originalPart)) {
					Debug.LogWarning("[GunModel] Failed to attach " + child.name + " to " + _originalPart.name);
				}
			} else {
				child.ShowPart(true);
				Debug.Log("[GunModel] Attaching " + child.name + " to " + _swapPart.name);
			}
			
		}
		if (rootPart == _partInGun) {
			Debug.Log("[GunModel] Swapped root part ("+_swapPart.name+")");
			rootPart = _swapPart;
			SceneUtils.ParentAndResetTransform(rootPart.transform, this.transform);
		}
		
		RemoveFromPartList(_partInGun);
		AddToPartList(_swapPart);
		_swapPart.gunModel = this;
		
		return true;
	}
	
	public bool SwapParts(GunModelPart _originalPart, GunModelPart _swapPart) {
		if (_originalPart == null || _swapPart == null) {
			return false;
		}
		
		//make sure scratch parts are shown.
		_swapPart.ShowPart(true);
		if (!parts.Contains(_originalPart)) {
			Debug.LogWarning("[GunModel] Trying to swap a part that is not in the gun model");
			return false;
		}
		//DEAL WITH CHILDREN
		//first - deal with this part's children - reparent them, (and recursively, their children)
		//to the swap part.  If this fails, delete.
		//first, if this part has a children, we need to process them.
		//we need to follow the mount requirements for attaching the children - for example
		//if we don't do this, we'll have piccies for when we put a plain GasBlock on an AK
		//because GasBlocks are supposed to attach to Barrels.
		//so, instead of using AttachToParent, we're going to need to go through each part, 
		//and look for a mounting point that matches the part category
		ReparentChildren(_originalPart.GetChildren(), _swapPart);
		
		if (_originalPart.parentPart != null) {
			//old part has a parent - we'll want to reparent it to the new part.
			if (!_swapPart.AttachToPossibleParentPart(_originalPart.parentPart)) {
				Debug.LogWarning("[GunModel] Failed to attach swap part ("+_swapPart.name+") to original part's parent part (" + _originalPart.name + ")");
			}
		} else if (rootPart == _originalPart) {//reset the model's root part
			SceneUtils.ParentAndResetTransform(_swapPart.transform,this.transform);
			rootPart = _swapPart;
		}
		RemoveFromPartList(_originalPart);
		_originalPart.Destroy();
		
		AddToPartList(_swapPart);
		_swapPart.gunModel = this;
		
		return true;
	}
	
	private void ReparentChildren(System.Collections.Generic.List<GunModelPart> _children, GunModelPart _swapPart) {
		int i = 0;
		while(i < _children.Count) {
			GunModelPart child = _children[i];
			if (child == null) {
				i++;
				continue;
			}
			//this checks to see if we can directly attach the child to the _swapPart
			if (!child.AttachToPossibleParentPart(_swapPart)) {
				Debug.Log("[GunModel] Failed to attach " + child.name + " to " + _swapPart.name);
				if (child.partInfo == null) {
					i++;
					continue;
				}
				//loop through all parts, and look for a mountPoint that accepts this category
				GunModelPart newParent = null;
				string mountPointName = "MNT_" + child.partInfo.category.name;
				foreach(GunModelPart part in parts) {
					if (part == child.parentPart) {
						continue;
					}
					if (part.mountPoints == null) {
						continue;
					}
					foreach(Transform mountPoint in part.mountPoints) {
						if (mountPoint.name == mountPointName) {
							newParent = part;
							Debug.Log("Found a potential parent " + newParent.name);
							break;
						}
					}
				}
				if (newParent != null) {//we found a matching mount part - reparent this child
					if (!ReparentPart(child, newParent)) {//if we fail, get rid of the part and reparent its children
						ReparentChildren(child.GetChildren(), _swapPart);
						child.Destroy();
						i++;
					}
				} else {//our last resort - reparent any children of this child, and get rid of the child
					ReparentChildren(child.GetChildren(), _swapPart);
					child.Destroy();
					i++;
				}
			} else {
				//removed from list of children - attachedToPossibleParentPart does all work for us.
				Debug.Log("[GunModel] Attached " + child.name + " to " + _swapPart.name);
				i++;	
			}
		}
	}
	
	public bool CanAttachCategory(Category _category) {
		
		if (_category == null) {
			return false;
		}
		
		if (_category == rootCategory) { //is this the root category?
			return true; //then we can always add it.
		}
		
		GunModelPart existingCategoryPart = GetCategoryPart(_category);
		GunModelPart matchingMountPointPart = null;
		if (existingCategoryPart == null) { //if we don't have one already, see if we can find one?
			matchingMountPointPart = GetPartWithMountPointByName("MNT_" + _category.name);
			if (matchingMountPointPart == null) {
				return false;
			}
			return true;
		}
		
		matchingMountPointPart = existingCategoryPart.GetParentPart();
		if (matchingMountPointPart == null) {
			return false;
		}
		//finally, does the parent part allow for this category...
		return matchingMountPointPart.GetMountPointTransform(existingCategoryPart.partInfo.mountPointName) != null;
	}
	
	public bool CanAttachOptionalPart(string _categoryName, Category _parentPartCategory) {
		GunModelPart parentPart = GetCategoryPart(_parentPartCategory);
		if (parentPart == null) {
			return false;
		}
		return parentPart.GetMountPointTransform("MNT_" + _categoryName) != null;
	}
	
	public IEnumerator AttachDefaultPartIfMissing(string _categoryName, Category _parentPartCategory) {

		Category partCategory = Category.GetCategory(_categoryName);
		GunModelPart existingPart = GetCategoryPart(partCategory);
		if (existingPart != null) {
			yield break;
		}
		GunModelPart parentPart = GetCategoryPart(_parentPartCategory);
		if (parentPart == null) {
			yield break;
		}
		
		//If the category is optional in this caliber, we don't want to attach!
		if (partCategory.optionalInCalibers[(int)GunModel.activeCaliber.calSize]) {
			yield break;
		}
		
		int idToLoad = partCategory.defaultPartID;
		if (idToLoad == -1) {
			yield break;
		}
		
		System.Collections.Generic.List<int> missingPartIds = new System.Collections.Generic.List<int>();
		missingPartIds.Add(idToLoad);
		if (missingPartIds != null) {
			yield return(PartInformation.DownloadInformation(WebUtils.PartListQuery(missingPartIds, true), null, false));
			if (PartInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could not download specified parts required for the gun");
				this.downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		if (PartInformation.availableGunParts.ContainsKey(idToLoad)) {
			PartInformation defaultPartInfo = PartInformation.availableGunParts[idToLoad];
			GunModelPart gunModelPart = GunModelPart.CreateInstance(defaultPartInfo.displayName, null);
			gunModelPart.SetPartInfo(defaultPartInfo, true);
			gunModelPart.ScratchPart();
			gunModelPart.LoadPrefab();
			AddPart(gunModelPart, parentPart, "MNT_" + _categoryName);
		}
		yield break;
	}
	
	public void ScratchOrRemovePart(GunModelPart _modelPart) {
		if (_modelPart == null) {
			return;
		}
		
		if (this.parts == null || !this.parts.Contains(_modelPart)) {
			return;
		}
		//if this part is not optional in this caliber, scratch it.
		
		if (_modelPart.partInfo.isAccessory || _modelPart.partInfo.category.OptionalInThisCaliber()) {//otherwise, actually remove it.
			_modelPart.Destroy();
		} else {
			if (_modelPart.partOfBundle != null) {
				BundleInformation localBundle = _modelPart.partOfBundle;
				if (this.bundles.Contains(localBundle)) {
					//search other parts to see if this bundle is necessary
					bool bundleCanBeRemoved = true;
					foreach(GunModelPart part in this.parts) {
						if (localBundle != part.partOfBundle) {
							continue;
						}
						if (_modelPart == part) {
							continue;	
						}
						
						bundleCanBeRemoved = false;
						break;
					}
					if (bundleCanBeRemoved) {
						RemoveBundle(localBundle);
					}
				}
			}
			_modelPart.ScratchPart();
			
			//this is sort of redundant
			System.Collections.Generic.List<GunModelPart> childrenToRemove = new System.Collections.Generic.List<GunModelPart>();
			foreach(GunModelPart childModelPart in _modelPart.GetChildren()) {
				//remove all children that are accessories
				if (childModelPart == null || childModelPart.partInfo == null ||
					!childModelPart.partInfo.isAccessory) {
					continue;
				}
				childrenToRemove.Add(childModelPart);
			}
			
			foreach(GunModelPart cGMP in childrenToRemove) {
				cGMP.Destroy();
			}
			
		}
	}
	
	public void MoveToNormalPosition(bool _snapToNormalPostion = false)
	{
		partsMoving = !_snapToNormalPostion;
		foreach(GunModelPart modelPart in parts) {
			if (modelPart == null) {
				Debug.LogWarning("[GunModel] modelpart is null");
				continue;
			}
	     	modelPart.MoveToSavedTransform(_snapToNormalPostion);
	     	modelPart.ShowPart(true);
		}
		
	}
	
	public void MoveToExplodeNodes(System.Collections.Generic.List<GameObject> _explodeNodes, 
		System.Collections.Generic.List<string> _hiddenPartCategories, bool _snapToExplodePositions = false) {
		
		if (_explodeNodes == null) {
			Debug.LogWarning("[GunModel] No specified explode nodes");
			return;
		}
		partsMoving = !_snapToExplodePositions;
		System.Collections.Generic.List<GunModelPart> stashedParts = new System.Collections.Generic.List<GunModelPart>();
		foreach(GunModelPart modelPart in parts) {
			if (modelPart == null) {
				Debug.LogWarning("[GunModel] model is null or has no game object in MoveToExplodeGroup");
				continue;
			}
			Category modelCategory = modelPart.partInfo.category;
			GameObject matchingExplodeNode = null;
			
			foreach(GameObject explodeNode in _explodeNodes) {
				if (!explodeNode.name.Equals(modelCategory.name)) {
					continue;
				}
				if (!explodeNode.active) {
					continue;
				}
				matchingExplodeNode = explodeNode;
				break;
			}
			
			if (matchingExplodeNode != null) {
				modelPart.MoveToTransform(matchingExplodeNode.transform, _snapToExplodePositions);
				modelPart.ShowPart(true);
			} else {
				modelPart.ShowPart(false);
				stashedParts.Add(modelPart);
			}
		}
		
		foreach(GunModelPart part in stashedParts) {
			if (part == null || part.partInfo == null) {
				continue;
			}
			if (_hiddenPartCategories.Contains(part.partInfo.category.name)) {
				continue; //this part isn't in the list of required rifle categories to look at, so move on
			}
			
			GunModelPart parentPart = null;
			if (part.scopeGroup != null) { //do final check to see if this is a scope group mount or scope part
				parentPart = part.scopeGroup.parentPart; //if it's a scope part, replace the part with 
				//the scope's primary mount point for the sake of this explode routine
			} else {//else just grab the real parent
				parentPart = part.GetParentPart();
			}
			while (parentPart != null && parentPart.partInfo != null && !parentPart.shown) {
				if (_hiddenPartCategories.Contains(parentPart.partInfo.category.name)) {
					parentPart = null;
				} else {
					parentPart = parentPart.GetParentPart();
				}
			}
			if (parentPart != null) {
				part.ShowPart(true);
			}
		}
	}
	
	public void Show(bool _show)
	{
		foreach(GunModelPart part in this.parts) {
			part.ShowPart(_show);
		}
	}
	
	#endregion Model Part Management
	
	#region Rendering
	
	public void GhostAllParts() 
	{
		GhostAllPartsExcept(null, true);
	}
	
	public void GhostAllPartsExceptCategory(Category _category)
	{
		GhostAllPartsExcept(_category, true);
	}

	public void GhostAllPartsExceptAccessories()
	{
		GhostAllPartsExcept(null, false);
	}

	private void GhostAllPartsExcept(Category _category, bool _includeAccessories)
	{
		foreach(GunModelPart modelPart in parts) {
			if (modelPart == null) {
				Debug.LogWarning("[GunModel] model part is null - something went wrong");
				continue;
			}
			bool ghostPart = true;
			
			if (!_includeAccessories && modelPart.partInfo.isAccessory) {
				ghostPart = false;
			}
			if (_category != null && modelPart.partInfo.category == _category) {
				ghostPart = false;
			}
			
			if (ghostPart) {
				Debug.Log("[GunModel] " + modelPart.name + " (" + modelPart.partInfo.category +") will be ghosted");
			} else {
				Debug.Log("[GunModel] " + modelPart.name + " (" + modelPart.partInfo.category +") will NOT be ghosted");
			}
			if (ghostPart) { 
				modelPart.GhostPart(true);
			}
		}		
	}
	
	public void UnghostAllParts()
	{
		foreach(GunModelPart modelPart in parts) {
			if (modelPart == null) {
				Debug.LogWarning("[GunModel] Found null model part in list of parts");
				continue;
			}
			modelPart.GhostPart(false);
		}		
	}
	
	public void Update() {
		if (parts == null) {
			return;
		}
		
		if (downloadingGunState == DownloadingState.ModelData) {
			if (IsLoaded()) {
				downloadingGunState = DownloadingState.Finished;
			} else if (this.loadFailed) {
				downloadingGunState = DownloadingState.Failed;
			}
			
		} else {
		bool modelMoving = false;
			foreach(GunModelPart modelPart in parts) {
				if (modelPart != null)
				{
	         		modelPart.Update();
	         		if (modelPart.moveToTransform) modelMoving = true;
				}
			}
		
			//partsMoving will be set to TRUE any time a MoveToNormalPosition or MoveToExplodeGroup routine is issues on this gunModel
			//we need to wait until all parts are done moving before calling the callback - and then it only needs to be called once
			//so we say partsMoving will be set to true when any of the move to functions are called, and then moveToTransform becomes false for all
			//mdlParts, we set it back to false, and call the callback once.
		
			if (partsMoving && !modelMoving) {
		    	partsMoving = false;
				StartCoroutine(SendPartsNoLongerMovingCallback());
		    }
		}	
	}
	
	public IEnumerator SendPartsNoLongerMovingCallback()
	{
		yield return new WaitForEndOfFrame(); yield return new WaitForEndOfFrame();
		if (partsNoLongerMovingCallback != null) {
			partsNoLongerMovingCallback(false);
		}
		partsNoLongerMovingCallback = null;
	}
	
	public void SetPartsNoLongerMovingCallback(PartsNoLongerMovingDelegate _callback)
	{
		if (partsNoLongerMovingCallback != null) {
			partsNoLongerMovingCallback(true);
		}
		partsNoLongerMovingCallback = null;
		partsNoLongerMovingCallback += _callback;
	}
	
	public void EnableMeshColliders(bool _enable) {
		foreach(GunModelPart modelPart in parts) {
			modelPart.EnableMeshColliders(_enable);
		}
	}
	
	public void AddRigidBodies(bool _add) {
		foreach(GunModelPart modelPart in parts) {
			modelPart.AddRigidBody(_add);
		}
	}
	
	#endregion Rendering
	
	#region Server Interactivity
	
	private static void UpdateCurrentGunMSRP()
	{
		Debug.Log("[GunModel] UpdateCurrentGunMSRP : " + currentGun.gunTotalMSRP.ToString("$0.00"));
		if (priceTallyLabel == null) {
			priceTallyLabel = (UILabel) UIManager.GetUIElement("PriceTally", UIElementType.Label);
		}
		
		if (priceTallyLabel == null) {
			return;
		}
		priceTallyLabel.SetDynamicText(currentGun.gunTotalMSRP.ToString("$0.00"));
		
	}
	
    public bool DownloadFailed()
	{
		return downloadingGunState == DownloadingState.Failed;	
	}
	

	public void FullGunDownloadedCallback(Object _assetBundle, string identifier)
	{
		AssetBundle localBundle = (AssetBundle)_assetBundle;
		if (localBundle != null) {	
			foreach(GunModelPart modelPart in parts) {
				modelPart.LoadPrefabFromBundle(localBundle, identifier);
			}
		} else {
			Debug.LogError("[GunModel] Failed to download asset bundle for full gun");
		}
	}
	
	public IEnumerator DownloadFullGun(BundleInformation _fullGunBundle, string _gunName = null) {
		Debug.Log("[GunModel] DownloadFullGun");
		this.downloadingGunState = DownloadingState.ModelData;
		if (!LoadGunFromBundle(_fullGunBundle)) {
			Debug.LogWarning("[GunModel] Failed to load specified gun");
			this.downloadingGunState = DownloadingState.Failed;
			yield break;
		}
		if (_gunName != null) {
			name = _gunName + " - " + name;
		}
		//now that we've successfully loaded the parts into the gun, load their
		//prefabs from the shared bundle
		foreach(GunModelPart modelPart in this.parts) {
			modelPart.LoadPrefab();
		}
	}
	
	public bool LoadGunFromBundle(BundleInformation _fullGunBundle)
	//load the full gun from a bundle
	{
		this.name = _fullGunBundle.displayName;
		//load the correct caliber by extracting it from metadata
		this.gunCaliber = _fullGunBundle.GetMetadataValue("Caliber");
		System.Collections.Generic.List<BundlePart> remainingBundleParts = new System.Collections.Generic.List<BundlePart>();
		foreach (BundlePart bundlePart in _fullGunBundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			remainingBundleParts.Add(bundlePart);
		}
		
		System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GunModelPart>> mountGroup 
			= new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GunModelPart>>();
		System.Collections.Generic.Dictionary<int, float> initialGroupTvals 
			= new System.Collections.Generic.Dictionary<int, float>();
		
		bool firstPass = true;
		foreach(BundlePart bundlePart in _fullGunBundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			if (!remainingBundleParts.Contains(bundlePart)) {
				continue;
			}
			remainingBundleParts.Remove(bundlePart);
			
			GunModelPart part = GunModelPart.LoadFromBundlePart(_fullGunBundle, bundlePart);
			if (firstPass) {
				if (bundlePart.index > 1 ||bundlePart.parentPartIndex > 0 ||
					!part.partInfo.category.name.Equals(SceneManager.GunRootCategory)) {
					Debug.LogWarning("[GunModel] First part " + part.name + " is not the root part or contains bad data");
					part.Destroy();
					return false;
				}
				AddPart(part);
				firstPass = false;
				continue;
			}
			
			GunModelPart componentParent = GetPart(bundlePart.parentPartIndex);
			if (componentParent == null) {
				Debug.LogWarning("[GunModel] Failed to find parent part with index (" + bundlePart.parentPartIndex + ")");
				part.Destroy();
				continue;
			}
			
			if (bundlePart.mountGroupName == null) {
				AddPart(part, componentParent, bundlePart.mountPoint);
				if (bundlePart.mountPoint != null && bundlePart.mountPoint.StartsWith("UMNT_")) {
					part.LockedToParent = true;
				}
				continue;
			}
			

			System.Collections.Generic.List<GunModelPart> parts = null;
			bool newGroup = false;
			if (!mountGroup.ContainsKey(bundlePart.mountGroupName)) {
				parts = new System.Collections.Generic.List<GunModelPart>();
				mountGroup[bundlePart.mountGroupName] = parts;
				newGroup = true;
			} else {
				parts = mountGroup[bundlePart.mountGroupName];		
			}
			
			parts.Add(part);
			
			if (newGroup) {
				AddPart(part, componentParent, bundlePart.mountPoint);
				float initialTVal = 0;
				if (!float.TryParse(bundlePart.mountPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out initialTVal)) {
					Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
					part.Destroy();
					continue;
				}
				initialGroupTvals[part.uniqueIndex] = initialTVal;
				continue;
			}

			if (bundlePart.mountPercent == null) {
				GameObject mountGroup1Object = new GameObject(bundlePart.mountGroupName);
				ScopeGroup scopeGroup = mountGroup1Object.AddComponent<ScopeGroup>();
				scopeGroup.scope = part;
				part.scopeGroup = scopeGroup;
				if (!initialGroupTvals.ContainsKey(componentParent.uniqueIndex)) {
					Debug.LogWarning("[GunModel] Failed to find original mount percent for uniqueIndex (" + componentParent.uniqueIndex + ")");
					part.Destroy();
					continue;
				}
				AddScopeGroup(scopeGroup, componentParent.parentPart.uniqueIndex, componentParent.transform.parent.name);
				part.transform.localPosition = Vector3.zero;
				part.transform.localRotation = Quaternion.identity;
				part.transform.localScale = Vector3.one;
				float initialTVal = initialGroupTvals[componentParent.uniqueIndex];
				scopeGroup.AddPrimaryMount(componentParent, bundlePart.mountPoint,initialTVal);	
			} 
			else
			{
				float tVal = 0f;
				if (!float.TryParse(bundlePart.mountPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out tVal)) {
					Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
					part.Destroy();
					continue;
				}
				ScopeGroup scopeGroup = null;
				foreach(ScopeGroup group in this.groups) {
					if (!group.name.Equals(bundlePart.mountGroupName)) continue;
					scopeGroup = group;
					break;
				}
				if (scopeGroup == null) {
					Debug.LogWarning("[GunModel] Failed to find expected mount group (" + bundlePart.mountGroupName + ")");
					part.Destroy();
					continue;
				}
				
				AddPart(part, componentParent, bundlePart.mountPoint);
				scopeGroup.AddScopeMount(part);
			}
		}
		
		ResetUniqueIndices();
		
		return true;
	}
	
	public bool ApplyBundle(BundleInformation _bundle, ApplyBundleComplete _callback = null) {
		//before applying bundle parts, we need to make sure that
		//this bundle doesn't conflict with any other parts in the gun,
		//namely it's an eitherOrGroup bundle.  
		if (_callback != null) {
			this.applyBundleCB = _callback;
		}
		foreach(EitherOrGroup eitherOrGroup in EitherOrGroup.eitherOrGroups) {
			//we look through the gun model and see if we already have parts from an 
			//eitherorgroup bundle
			BundleInformation existingBundle = null;
			foreach(GunModelPart part in parts) {
				if (eitherOrGroup.rootCategoryA == part.partInfo.category) {
					existingBundle = eitherOrGroup.groupA;
					break;
				}
				if (eitherOrGroup.rootCategoryB == part.partInfo.category) {
					existingBundle = eitherOrGroup.groupB;
					break;
				}
			}
			
			if (existingBundle == null) {
				continue;
			}
			BundleInformation foundEOGBundle = null;
			foreach(BundlePart part in _bundle.bundleParts) {
				if (eitherOrGroup.rootCategoryA == part.part.category) {
					foundEOGBundle = eitherOrGroup.groupA;
					break;
				}
				if (eitherOrGroup.rootCategoryB == part.part.category) {
					foundEOGBundle = eitherOrGroup.groupB;
					break;
				}
			}
			
			if (foundEOGBundle != null && foundEOGBundle != existingBundle) {
				Debug.Log("[GunModel] ApplyBundle - gun contains parts from one either-or-group (" + eitherOrGroup.name + 
					") group and the bundle contains parts from the other group");
				foreach(BundlePart part in existingBundle.bundleParts) {
					GunModelPart gunPart = GetCategoryPart(part.part.category);
					if (gunPart != null) {
						Debug.Log("[GunModel] ApplyBundle - deleting either or part (" + gunPart.name + ")");
						RemovePart(gunPart);
						gunPart.Destroy();
					}
				}
			}
		}
		
		loaded = false;//set this to false so that ApplyBundle knows to take new
		//measurements for length of pull from the new model
		BundleDownloadedCallback(null, string.Empty, _bundle);
		return true;
	}
	
	public void BundleDownloadedCallback(Object _assetBundle, string identifier, BundleInformation _bundle) {
		AssetBundle localBundle = (AssetBundle)_assetBundle;
		AddBundle(_bundle);
		
		System.Collections.Generic.List<BundlePart> remainingBundleParts = new System.Collections.Generic.List<BundlePart>();
		foreach (BundlePart bundlePart in _bundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			remainingBundleParts.Add(bundlePart);
		}
		
		System.Collections.Generic.Dictionary<int, GunModelPart> componentsByBundlePartsIndex 
			= new System.Collections.Generic.Dictionary<int, GunModelPart>();
		System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GunModelPart>> mountGroup 
			= new System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<GunModelPart>>();
		System.Collections.Generic.Dictionary<int, float> initialGroupTvals 
			= new System.Collections.Generic.Dictionary<int, float>();
		foreach(BundlePart bundlePart in _bundle.bundleParts) {
			if (bundlePart == null) {
				continue;
			}
			if (!remainingBundleParts.Contains(bundlePart)) {
				continue;
			}
			Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id);
			remainingBundleParts.Remove(bundlePart);
			
			GunModelPart part = GunModelPart.LoadFromBundlePart(_bundle,bundlePart);
			
			GunModelPart componentParent = null;
			if (bundlePart.parentPartIndex > 0 && componentsByBundlePartsIndex.ContainsKey(bundlePart.parentPartIndex)) {
				//there is a numeric reference to a parent that has already been instantiated - use it
				componentParent = componentsByBundlePartsIndex[bundlePart.parentPartIndex];
			} else if (bundlePart.parentPartCategory != null) {//check to see if there is no parent category specified - for root parts
				componentParent = GetCategoryPart(bundlePart.parentPartCategory);
			}
			//also try to see if there's an existing part with the same category and mountPoint - we'll search for this later if parent fails
			GunModelPart originalPart = GetCategoryPart(part.partInfo.category, bundlePart.mountPoint);
			
			//if they're both null - this is bad data (perhaps deleted database reference) - skip
			if (componentParent == null && originalPart == null) {
				Debug.Log("[BundleSelectMode] Found bundle part without parent part or original part (" + bundlePart.id + ")");
				part.Destroy();
				continue;
			}
			
			if (bundlePart.scratch) {//then this bundlepart is to be entirely ignored
								   //(there was a sub part that was deleted - applyBundle ADDS to existing guns, does not
				                   //edit them.  For full guns, we shouldn't have this issue, as their scratch parts were translated as real parts
				Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is a scratch part");
				System.Collections.Generic.List<BundlePart> childBundleParts = new System.Collections.Generic.List<BundlePart>();
				//options: look up the parent category inside of this bundlepart, and expand the search 
				//from there - allow for multiple depth.  OR - just use the stored index - which is 
				//already at the direct parent of this bundle.  Assume there is only one descendent for this
				for (int i = bundlePart.index; i < _bundle.bundleParts.Count; i++) {
					if (_bundle.bundleParts[i].parentPartIndex == bundlePart.index) {
						childBundleParts.Add(_bundle.bundleParts[i]);
					}
				}
				if (childBundleParts.Count <= 0) {
					Debug.LogWarning("[GunModel] Failed to find child bundle parts for the scratch bundle part (" + bundlePart.index + ")");
					part.Destroy();
					continue;
				}

				//check to see if any of the mount points in this scratch bundle match the original part.  If they do,
				//use this one instead of scratching - aesthetically more pleasing
				if (originalPart != null) {
					bool allMountPointsMatch = false;
					foreach(BundlePart cBP in childBundleParts) {
						string cBPmountPointName = cBP.mountPoint;
						if (cBPmountPointName == null) {//check to see if the bundle part has a void mountpoint - substitute the create from part
							PartInformation cBPInfo = PartInformation.GetPartInformation(cBP.id);
							if (cBPInfo != null) {
								cBPmountPointName = cBPInfo.mountPointName;
							}
						}
						
						foreach(Transform t in originalPart.mountPoints) {
							if (!t.name.Equals(cBPmountPointName)) {
								continue;
							}
							cBPmountPointName = null;
							break;
						}
						if (cBPmountPointName != null) {
							allMountPointsMatch = true;
							break;
						}
					}
					
					if (allMountPointsMatch) {
						if (!SwapParts(originalPart, part)) {
							Debug.LogError("[BundleSelectMode] Failed to swap parts back to the original part");
							part.Destroy();
							continue;
						}
						componentsByBundlePartsIndex.Add(bundlePart.index,part);
						//FOR FULL GUN - still need to load model part from the shared bundle
						part.LoadPrefab();
						originalPart.Destroy();
						continue;
					}

					//if none of the children match their mountpoints as required from the scratch bundle, add this part
					//into the list for the original part to look up when instantiating the downstream parts.
					componentsByBundlePartsIndex.Add(bundlePart.index, originalPart);
					//don't keep this new generic part around
					part.Destroy();
					continue;
				}
			}
			
			
			Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is not a scratch part");
			componentsByBundlePartsIndex.Add(bundlePart.index, part);
			
			if (localBundle != null) {
				part.LoadPrefabFromBundle(localBundle, identifier);
			} else {
				part.LoadPrefab();
			}
			
			if (bundlePart.mountGroupName == null) {
				if (originalPart != null) {
					Debug.Log("[GunModel] ApplyBundle - Swapping Bundle part id: " + bundlePart.id + " for original part " + originalPart.name);
					if (!SwapParts(originalPart, part)) {
						Debug.LogError("[BundleSelectMode] Failed to swap parts");
						part.Destroy();
						continue;
					}
					originalPart.Destroy();
					continue;
				}
				
				Debug.Log("[GunModel] ApplyBundle - Attaching Bundle part id: " + bundlePart.id + " to parent part " + componentParent.name);
				if (!AddPart(part, componentParent, bundlePart.mountPoint)) {
					Debug.LogWarning("[GunModel] Failed to add bundle part (" + bundlePart.index +": "+ part.name + ")");
					part.Destroy();
					continue;
				}
				if (bundlePart.mountPoint != null && bundlePart.mountPoint.StartsWith("UMNT_")) {
					part.LockedToParent = true;
				}
				continue;
			}

			Debug.Log("[GunModel] ApplyBundle - Bundle part id: " + bundlePart.id + " is a mount group part");
			
			//this is a mount group part - we dealing with these is somewhat of a pita
			//the issue with mount group parts is that all three parts need to be in place before we add the scopegroup to the model
			//the reason for this is that the primary mount/scope's parent first need be an accurate part, and so when
			//we add this to the model, it rebinds to whatever scope mount point it's attached to.  Needless to say.
			//This seems like an expensive operation, so we want to 'add' the scope group as few times as possible
			System.Collections.Generic.List<GunModelPart> parts = null;
			bool newGroup = false;
			if (!mountGroup.ContainsKey(bundlePart.mountGroupName)) {
				parts = new System.Collections.Generic.List<GunModelPart>();
				mountGroup[bundlePart.mountGroupName] = parts;
				newGroup = true;
			} else {
				parts = mountGroup[bundlePart.mountGroupName];		
			}
			
			parts.Add(part);
			
			if (newGroup) {//this is the first of the group being loaded.
				if (!AddPart(part, componentParent, bundlePart.mountPoint)) {
					Debug.LogWarning("[GunModel] Failed to add first mount group bundle part (" + bundlePart.index +": "+ part.name + ")");
					part.Destroy();
					continue;
				}
					
				//don't add to the group list, just the model when this part was seed for the group
				float initialTVal = 0;
				if (!float.TryParse(bundlePart.mountPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out initialTVal)) {
					Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
					part.Destroy();
					continue;
				}
				initialGroupTvals[part.uniqueIndex] = initialTVal;
				continue;
			}
	
			//the third part is any part where the mountPercent is null.  Which, if a valid .Fitting file, can only be the seed part
			if (bundlePart.mountPercent == null) {
				GameObject mountGroup1Object = new GameObject(bundlePart.mountGroupName);
				ScopeGroup scopeGroup = mountGroup1Object.AddComponent<ScopeGroup>();
				scopeGroup.scope = part;
				part.scopeGroup = scopeGroup;
				if (!initialGroupTvals.ContainsKey(componentParent.uniqueIndex)) {
					Debug.LogWarning("[GunModel] Failed to find original mount percent for uniqueIndex (" + componentParent.uniqueIndex + ")");
					part.Destroy();
					continue;
				}
				AddScopeGroup(scopeGroup, componentParent.parentPart.uniqueIndex, componentParent.transform.parent.name);
				//manage component references like transform.parent
				part.transform.localPosition = Vector3.zero;
				part.transform.localRotation = Quaternion.identity;
				part.transform.localScale = Vector3.one;
				//the scopeGroup also needs a downloaded *tvalue* before we can call AddPrimaryMount
				float initialTVal = initialGroupTvals[componentParent.uniqueIndex];
				scopeGroup.AddPrimaryMount(componentParent, bundlePart.mountPoint,initialTVal);	
			} 
			else
			//the second part is any part with a mount_point attribute.  We only care if this part has a tValue - 
			//which signifies it's the secondary mount, as opposed to the sigth.
			{
				float tVal = 0f;
				if (!float.TryParse(bundlePart.mountPercent, NumberStyles.Float, CultureInfo.InvariantCulture, out tVal)) {
					Debug.LogWarning("[GunModel] Failed to parse mount percent (" + bundlePart.mountPercent + ")");
					part.Destroy();
					continue;
				}
				ScopeGroup scopeGroup = null;
				foreach(ScopeGroup group in this.groups) {
					if (!group.name.Equals(bundlePart.mountGroupName)) continue;
					scopeGroup = group;
					break;
				}
				if (scopeGroup == null) {
					Debug.LogWarning("[GunModel] Failed to find expected mount group (" + bundlePart.mountGroupName + ")");
					part.Destroy();
					continue;
				}
				
				AddPart(part, componentParent, bundlePart.mountPoint);
				scopeGroup.AddScopeMount(part);
			}
		}
		ResetUniqueIndices();
		if (applyBundleCB != null) {
			applyBundleCB();
			applyBundleCB = null;
		}
	}
	
	public IEnumerator DownloadSavedGunFromGUID(string _guid) {
		Debug.Log("[GunModel] DownloadSavedGunFromGUID " + _guid);
		DownloadRequest request = WebUtils.SharedGunQuery(_guid);
		yield return WebUtils.singleton.StartCoroutine(request.WaitForDownloadRequest());
		if (!string.IsNullOrEmpty(request.error)) {
			Debug.LogError("[GunModel] Failed to download shared gun from the web " + request.error);
			this.downloadingGunState = DownloadingState.Failed;
			yield break;
		} else {
			Debug.Log("[GunModel] DownloadSavedGunFromGUID() content " + request.Text);
			System.Xml.XmlNode node = XML.LoadRootXmlNode(request.Text, "SavedGun");
			
			if (node == null) {
				Debug.LogError("[GunModel] Failed to download shared gun - invalid content");
            	this.downloadingGunState = DownloadingState.Failed;
            	yield break;
			}
			yield return(StartCoroutine(DownloadSavedGun(node)));
		}
		yield break;
	}
	
		
	
	public IEnumerator DownloadSavedGun(System.Xml.XmlNode _savedGunNode, bool _loadHidden = false) {
		Debug.Log("[GunModel] DownloadSavedGun");
		System.Collections.Generic.List<int> missingPartIds = GetRequiredPartIdsFromXml(_savedGunNode);
		if (missingPartIds != null) {
			yield return(PartInformation.DownloadInformation(WebUtils.PartListQuery(missingPartIds, true), null, false));
			if (PartInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could download specified parts required for the gun");
				this.downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): GetRequiredBundleIdsFromXml()");
		System.Collections.Generic.List<int> missingBundleIds = GetRequiredBundleIdsFromXml(_savedGunNode);
		if (missingBundleIds != null) {
			yield return(BundleInformation.DownloadInformation(WebUtils.BundleListQuery(missingBundleIds), true, true));
			if (BundleInformation.DownloadFailed()) {
				Debug.LogWarning("[GunModel] Could download specified bundles required for the gun");
				this.downloadingGunState = DownloadingState.Failed;
				yield break;
			}
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): LoadGunFromXml()");
		
		if (!LoadGunFromXml(_savedGunNode)) {
			Debug.LogWarning("[GunModel] Failed to load specified gun");
			this.downloadingGunState = DownloadingState.Failed;
			yield break;
		}
		
		Debug.Log("[GunModel] DownloadSavedGun(): LoadPrefab()");
		//now that we've successfully loaded the parts into the gun, load their
		//prefabs
		foreach(GunModelPart modelPart in this.parts) {
			modelPart.LoadPrefab();
		}
		
		if (_loadHidden) {
			Show(false);
		}
		this.downloadingGunState = DownloadingState.ModelData;
	}
	#region Form Data

	public void AddFormData(WWWForm _form, bool _userSave) {
		ResetUniqueIndices();
		_form.AddField("gunType", this.gunType);
		_form.AddField("caliber", GunModel.activeCaliber.getString());
	
		int gunId = 0;
		switch(this.gunType) {
			case "AR15":
				gunId = 1;
				break;
			case "AR308":
				gunId = 2;
				break;
			case "R700":
				gunId = 5;
				break;
			case "AK":
				gunId = 3;
				break;
			case "T22":
				gunId = 4;
				break;
			case "GLOCK":
				gunId = 6;
				break;
			case "HK9X":
				gunId = 7;
				break;
		}
		
		_form.AddField("gunID", gunId);
		_form.AddField("numBundles", this.bundles.Count);
		//write the bundles first
		for(int i = 0; i < this.bundles.Count;i++) {
			BundleInformation bundle = this.bundles[i];
			if (bundle == null) {
				continue;
			}
			//count from 1 for id
			string index = (i+1).ToString("D3");
			_form.AddField("bundle_" + index, bundle.id);
			
			if (_userSave && this.bundlePrices.ContainsKey(bundle)) {
				_form.AddField("bundlePrice_" + index, this.bundlePrices[bundle].ToString("0.00", CultureInfo.InvariantCulture));
			}
		}
		
		_form.AddField("numParts", this.parts.Count);
		
		for(int i = 0; i < this.parts.Count; i++) {
			GunModelPart part = this.parts[i];
			if (part == null) {
				continue;
			}
			//count from 1 for the purpose of the id
			string index = (i+1).ToString("D3");
			
			_form.AddField("partIndex_" + index, part.uniqueIndex);
			
			_form.AddField("partId_" + index, part.partInfo.id);
			//multiple ways we handle the question of parents here	
			//the standard way - all parts have another part as parent and a mount node inside that part
			GunModelPart parent = part.parentPart;
			string nodeName = null;
			ScopeMountInformation scopeInfo = null;
			if (part.scopeGroup != null) {
				if (part.scopeGroup.scope == part) {//the scope's parent will be the scopegroup parent
					parent = part.scopeGroup.mounts[0].mount;
					nodeName = part.scopeGroup.mounts[0].boundRangeNames[0];
				} else { //the scope mount's parent reference will be kept with the mountInfo
					foreach(ScopeMountInformation mountInfo in part.scopeGroup.mounts) {
						if (mountInfo == null || mountInfo.mount != part) { 
							continue;
						}
						scopeInfo = mountInfo;
						break;
					}
				}
			}
			
			if (parent != null && parent.partInfo != null && parent.partInfo.category != null) {
				_form.AddField("parentPartIndex_" + index, parent.uniqueIndex);
				_form.AddField("parentPartCategoryId_" + index, parent.partInfo.category.id);
				if (nodeName == null && part.transform.parent != null && !part.transform.parent.name.Equals(part.partInfo.mountPointName)) {
					nodeName = part.transform.parent.name;
				}
				if (nodeName != null) {
					_form.AddField("mountPoint_" + index, nodeName);
					if (scopeInfo != null) {
						_form.AddField("mountPercent_" + index, scopeInfo.GetT().ToString(CultureInfo.InvariantCulture));
					}
					if (part.scopeGroup != null) {
						_form.AddField("mountGroupName_" + index, part.scopeGroup.name);
					}
				}
			}
			
			if (part.partOfBundle != null) {
				_form.AddField("partBundleId_" + index, part.partOfBundle.id);
			}
			if (part.GetComponent<Animation>() != null && part.currentAnimation != null && part.GetComponent<Animation>().clip != null && !part.currentAnimation.Equals(part.GetComponent<Animation>().clip.name)) {
				_form.AddField("partAnimation_" + index, part.currentAnimation);
			}
			if (part.isScratchPart) {
				_form.AddField("partScratch_" + index, 1);
			}
			if (part.isFlipped) {
				_form.AddField("partFlipped_" + index, 1);
			}
			if (part.colorSwatch != null && part.colorSwatch.id >= 0) {
				_form.AddField("partColorId_" + index, part.colorSwatch.id);
			}
			if (part.camoSwatch != null && part.camoSwatch.id >= 0) {
				_form.AddField("partCamoId_" + index, part.camoSwatch.id);
				_form.AddField("partCamoScale_" + index, part.camoScale.ToString("0.00", CultureInfo.InvariantCulture));
			}
			if (_userSave && part.userPrice != 0f) {
				_form.AddField("partPrice_" + index, part.userPrice.ToString("0.00", CultureInfo.InvariantCulture));
			}
		}
	}

	#endregion Form Data
	#region XML

	private System.Xml.XmlNode LoadGunRootXmlNode(string _content) { //special case because it's a shared gun
		Debug.Log("[GunModel] Loading gun model from content");
		System.Xml.XmlNode gunRootNode = XML.LoadRootXmlNode(_content, "GunModel");
		if (gunRootNode == null) {
			Debug.LogWarning("[GunModel] Could not find GunModel node");
			return null;
		}
		//Gun Type?
		if (gunRootNode.Attributes["caliber"] == null || gunRootNode.Attributes["rootCategoryId"] == null) {
			Debug.LogWarning("[GunModel] Could not find GunModel information");
			return null;
		}
		
		Category guntypeCategory = Category.GetCategory(SceneManager.GunRootCategory);
		int categoryId = -1;
		if (!int.TryParse(gunRootNode.Attributes["rootCategoryId"].Value, out categoryId) ||
			guntypeCategory == null ||
			guntypeCategory != Category.GetCategory(categoryId)) {
			Debug.LogWarning("[GunModel] Invalid rootCategory");
			return null;
		}
		
		if (gunRootNode.Attributes["name"] != null) {
			this.name = gunRootNode.Attributes["name"].Value;
		} else {
			this.name = "Gun_NoName";
		}
		
		this.gunCaliber = gunRootNode.Attributes["caliber"].Value;
		GunModel.activeCaliber.SetFromString(this.gunCaliber);
		
		return gunRootNode;
	}
	
	private System.Xml.XmlNode LoadFullGunRootXmlNode(string _content) {
		Debug.Log("[GunModel] Loading full gun model from content:\n" + _content);
		//Root Node is a bundle, not a saved gun.
		System.Xml.XmlNode bundleNode = XML.LoadRootXmlNode(_content, "Bundle");
		
		if (bundleNode == null) {
			Debug.LogWarning("[GunModel] Could not find FullGun's Bundle node");
			return null;
		}
		if (bundleNode.Attributes["name"] != null) {
			this.name = bundleNode.Attributes["name"].Value;
		} else {
			this.name = "FullGun_NoName";
		}	
		//next, loop through the children looking for Metadata
		foreach(System.Xml.XmlNode childNode1 in bundleNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode1, "Metadata")) {
				continue;
			}
			foreach(System.Xml.XmlNode childNode2 in childNode1.ChildNodes) {
				if (XML.InvalidXmlNode(childNode2, "Caliber")) {
					continue;
				}
				this.gunCaliber = childNode2.InnerText;
				GunModel.activeCaliber.SetFromString(this.gunCaliber);
				break;
			}
			break;
		}
		
		foreach(System.Xml.XmlNode childNode1 in bundleNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode1, null)) {
				continue;
			}
			if (childNode1.Name.Equals("Parts")) {
				return childNode1;
			}
		}
		return null;
	}

	public System.Collections.Generic.List<int> GetRequiredPartIdsFromXml(System.Xml.XmlNode _rootNode) {
		if (_rootNode == null) {
			return null;
		}
		System.Xml.XmlNode partNode = null; 
		foreach(System.Xml.XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Parts")) {
				continue;
			}
			partNode = childNode;
			break;
		}
		if (partNode == null) {
			return null;
		}
		System.Collections.Generic.List<int> missingPartIds = new System.Collections.Generic.List<int>();
		foreach(System.Xml.XmlNode childNode in partNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Part")) {
				continue;
			}
			int id = -1;
			if (childNode.Attributes["id"] == null || !int.TryParse(childNode.Attributes["id"].Value, out id) || id <= 0) {
			    Debug.LogWarning("[GunModel] Part node does not contain a valid part id");
				continue;
			}
			if (!PartInformation.ContainsPartInformation(id)) {
				missingPartIds.Add(id);
			}
		}
		
		if (missingPartIds.Count > 0) {
			return missingPartIds;
		}
		return null;
	}
	
	public System.Collections.Generic.List<int> GetRequiredBundleIdsFromXml(System.Xml.XmlNode _rootNode) {
		if (_rootNode == null) {
			return null;
		}
		System.Xml.XmlNode bundleNode = null; 
		foreach(System.Xml.XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Bundles")) {
				continue;
			}
			bundleNode = childNode;
			break;
		}
		if (bundleNode == null) {
			return null;
		}
		System.Collections.Generic.List<int> missingBundleIds = new System.Collections.Generic.List<int>();
		foreach(System.Xml.XmlNode childNode in bundleNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Bundle")) {
				continue;
			}
			int id = -1;
			if (childNode.Attributes["id"] == null || !int.TryParse(childNode.Attributes["id"].Value, out id) || id <= 0) {
			    Debug.LogWarning("[GunModel] Bundle node does not contain a valid bundle id");
				continue;
			}
			if (!BundleInformation.ContainsBundleInformation(id)) {
				missingBundleIds.Add(id);
			}
		}
		if (missingBundleIds.Count > 0) {
			return missingBundleIds;
		}
		return null;
	}
	
	public bool LoadGunFromXml(System.Xml.XmlNode _rootNode) {
		if (_rootNode == null) {
			return false;
		}
		System.Xml.XmlNode dataNode = null;
		System.Xml.XmlNode bundleNode = null;
		System.Xml.XmlNode partsNode = null;
		foreach(System.Xml.XmlNode childNode in _rootNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, null)) {
				continue;
			}
			switch(childNode.Name) {
				case "Data":
					dataNode = childNode;
					break;
				case "Bundles":
					bundleNode = childNode;
					break;
				case "Parts":
					partsNode = childNode;
					break;
			}
		}
		
		if (dataNode == null || partsNode == null) {
			//required nodes.
			return false;
		}
		foreach(System.Xml.XmlNode dataChildNode in dataNode.ChildNodes) {//right now, this only has one option - caliber
			if (XML.InvalidXmlNode(dataChildNode, null)) {
				continue;
			}
			switch(dataChildNode.Name) {
				case "Gun":
					break;
				case "Caliber":
					this.gunCaliber = dataChildNode.InnerText.Trim();
					GunModel.activeCaliber.SetFromString(this.gunCaliber);
					break;
			}
		}
		
		if (bundleNode != null) { //bundles will not be specified for full guns - they'll be inline
			foreach(System.Xml.XmlNode bundleChildNode in bundleNode.ChildNodes) {
				if (XML.InvalidXmlNode(bundleChildNode, "Bundle")) {
					continue;
				}
				if (bundleChildNode.Attributes["id"] == null) {
					continue;
				}
				int tempBundleId = -1;
				
				if (!int.TryParse(bundleChildNode.Attributes["id"].Value,out tempBundleId) || tempBundleId <= 0) {
					Debug.LogWarning("[GunModel] Failed to process bundleId: " + bundleChildNode.Attributes["id"].Value);
					continue;
				}
				
				//we should really already have the bundle from when the model was downloaded.  If
				//we don't, this bundle probably no longer exists.
				BundleInformation bundle = BundleInformation.GetBundleInformation(tempBundleId);
				if (bundle == null) { 
					continue;
				}
				this.bundles.Add(bundle);
				//bundles are optionally specified to have a price per-gun.
				if (bundleChildNode.Attributes["price"] != null) {
					float tempPrice= 0f;
					if (float.TryParse(bundleChildNode.Attributes["price"].Value, NumberStyles.Float, CultureInfo.InvariantCulture,out tempPrice) && tempPrice > 0) {
						this.bundlePrices.Add(bundle, tempPrice);
					}
				}
			}
		}
		
		System.Collections.Generic.List<System.Xml.XmlNode> mountGroupNodes = new System.Collections.Generic.List<System.Xml.XmlNode>();
		System.Collections.Generic.List<string> emptyScopeGroups = new System.Collections.Generic.List<string>();
		System.Collections.Generic.List<ScopeGroup> newScopeGroups = new System.Collections.Generic.List<ScopeGroup>();
		
		foreach(System.Xml.XmlNode childNode in partsNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Part") || childNode.Attributes["index"] == null ||
				childNode.Attributes["parentPartIndex"] == null) {
				continue;
			}
			if (childNode.Attributes["mountGroupName"] != null) {
				//in this dictionary system, we'll load all the 
				//parts once we find the .mountGroupPercent second variable.
				//Note that we don't create GunModelParts yet - we need to hold off until 
				//the first T-Value is specified, so that we know where to mount it
				if (childNode.Attributes["mountPercent"] == null) {
					emptyScopeGroups.Add(childNode.Attributes["index"].Value);
					Debug.Log("Found scope part index " + childNode.Attributes["index"].Value);
				} else {
					//this is an actual group to use
					mountGroupNodes.Add(childNode);
				}
			}
		}
		
		System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Xml.XmlNode, GunModelPart>> combinedList = 
			new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Xml.XmlNode, GunModelPart>>();

		
		bool firstPass = true;
		foreach(System.Xml.XmlNode childNode in partsNode.ChildNodes) {
			if (XML.InvalidXmlNode(childNode, "Part")) {
				Debug.LogWarning("[GunModel] Load gun from XML node does not contain a valid part node");
				continue;
			}
			if (childNode.Attributes["index"] == null) {
				Debug.LogWarning("[GunModel] Load gun from XML node has no index");
				continue;
			}

			if (childNode.Attributes["id"] == null) {
				Debug.LogWarning("[GunModel] Part node does not contain a valid part id");
				break; //should have loaded all part information at this point.
			}
			
			GunModelPart part = GunModelPart.LoadFromXMLNode(childNode);
			if (part == null) {
				Debug.LogWarning("[GunModel] Failed to load part " + childNode.Attributes["id"].Value);
				return false;
			}
			if (childNode.Attributes["scratch"] != null) {
				part.isScratchPart = true;
			}
			if (childNode.Attributes["flipped"] != null) {
				part.isFlipped = true;
			}
			if (childNode.Attributes["price"] != null) {
				float.TryParse(childNode.Attributes["price"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out part.userPrice);
			}
			if (childNode.Attributes["bundleId"] != null) {
                int tempId = -1;
				if (int.TryParse(childNode.Attributes["bundleId"].Value, out tempId) && tempId > 0) {
					BundleInformation bundle = BundleInformation.GetBundleInformation(tempId);
					if (bundle != null) {
						part.partOfBundle = bundle;
					}
				}
				if (part.partOfBundle == null) {
					Debug.LogWarning("[GunModel] Failed to parse or find bundle id " + childNode.Attributes["bundleId"].Value);
				}	
			}
			
			if (firstPass) {
				if (!part.partInfo.category.name.Equals(SceneManager.GunRootCategory)) {
					Debug.LogWarning("[GunModel] First part " + part.name + " is not the root part");
					return false;
				}
				AddPart(part);
				firstPass = false;
			} else {
				if (childNode.Attributes["parentPartIndex"] == null) {
					Debug.LogWarning("[GunModel] Parent index not provided for " + part.name + " skipping part");
					continue;
				}

				int parentIndex = int.Parse(childNode.Attributes["parentPartIndex"].Value);
				string nodeName = null;
				bool lockedToParent = false;
				if (childNode.Attributes["mountPoint"] != null) {
					nodeName = childNode.Attributes["mountPoint"].Value;
					if (nodeName.StartsWith("UMNT_")) {
						lockedToParent = true;
					}
				}
				else if (part.partInfo.mountPointName.StartsWith("UMNT_")) {
					lockedToParent = true;	
				}
				
				
				Debug.Log("Processing node index " + childNode.Attributes["index"].Value);
				if (childNode.Attributes["mountGroupName"] != null) {
					if (childNode.Attributes["mountPercent"] != null) {
						//mounts carry a mount percent - add them right now,
						//because we add the scopes with respect to their first scopeMount
						combinedList.Add(new System.Collections.Generic.KeyValuePair<System.Xml.XmlNode, GunModelPart>(childNode, part));
						AddPart(part, GetPart(parentIndex), nodeName);
						if (lockedToParent == true) {
							part.LockedToParent = true;
						}
					} else {//otherwise, we've parsed all other parts required for this scopegroup, 
						//contrive the scopegroup.
						GameObject mountGroupObject = new GameObject("mountGroup");
						ScopeGroup scopeGroup = mountGroupObject.AddComponent<ScopeGroup>();
						scopeGroup.scope = part;
						part.scopeGroup = scopeGroup;
						newScopeGroups.Add(scopeGroup);
						
						GunModelPart parent = null;
						foreach(GunModelPart gp in this.parts) { 
							if (gp.uniqueIndex == parentIndex) {
								parent = gp;
								break;
							}
						}
						if (parent == null || parent.parentPart == null) {
							Debug.LogWarning("Failed to find mount point for scope when loading scope group");
							continue;
						}
						AddScopeGroup(scopeGroup, parent.parentPart.uniqueIndex, parent.transform.parent.name, false);
						scopeGroup.name = childNode.Attributes["mountGroupName"].Value.ToString();
						//manage component references like transform.parent
						part.transform.localPosition = Vector3.zero;
						part.transform.localRotation = Quaternion.identity;
						part.transform.localScale = Vector3.one;
			
						//now pair up with the correct nodes to set up the correct mount mount percent
						foreach(System.Collections.Generic.KeyValuePair<System.Xml.XmlNode,GunModelPart> kvp in combinedList) {
					
							//hmm.  it lists name in the main list, but tvalue in the combined list
							if (scopeGroup.name == kvp.Key.Attributes["mountGroupName"].Value.ToString()) {
								ScopeMountInformation mountInfo = scopeGroup.AddScopeMountFromXml(kvp.Value);
								if (kvp.Value.uniqueIndex == parentIndex) {
									string tVal = kvp.Key.Attributes["mountPercent"].Value;
									float tValFloat = 0f;
									if (!float.TryParse(tVal, NumberStyles.Float, CultureInfo.InvariantCulture, out tValFloat)) {
										Debug.LogWarning("Failed to parse float when loading scope group");
									}
									
									//floating point precision is bugging me here
									foreach(AttachRange range in scopeGroup.scope.attachRanges) {
										if (range.name == nodeName) {
											mountInfo.boundRangeNames.Add(range.name);
											scopeGroup.SetFromT(mountInfo,tValFloat);
											break;
										}
									}
								}
							}
						}
					}
				} else {
					AddPart(part, GetPart(parentIndex), nodeName);
					if (lockedToParent == true) {
						part.LockedToParent = true;
					}
				}
			}
		}

		//gun might be a little bit borked after AddPart - need to perform a recalculate pass.
		foreach(ScopeGroup scopeGroup in newScopeGroups) {
			scopeGroup.mounts.Clear();
			foreach(System.Collections.Generic.KeyValuePair<System.Xml.XmlNode,GunModelPart> kvp in combinedList) {
					
				//hmm.  it lists name in the main list, but tvalue in the combined list
				if (scopeGroup.name == kvp.Key.Attributes["mountGroupName"].Value.ToString()) {
					scopeGroup.AddScopeMountFromXml(kvp.Value);
				}
			}
			scopeGroup.RebindAllMounts();
		}
		
		ResetUniqueIndices();
		return true;
	}
	
	#endregion
	#endregion
}
