/*
 * Manages a set of either-or bundle choices (stock, receiver, adapter, adapter stock, adapter
 * receiver) on the current gun model while its explode group is shown. EnteredExplodeGroup
 * resolves each button's bundle and reads which bundle part is mounted. It compares that with the
 * previous entry to keep or discard a saved original gun, removes parts that conflict with a new
 * choice, hides buttons whose bundle cannot mount, and builds scratch part hierarchies for those
 * that can. ButtonPressed hides the current gun as originalGun, makes a working copy the current
 * gun, strips conflicting parts from it and destroys scratch parts. ExitedExplodeGroup destroys
 * scratch parts unless ButtonPressed set enteringPartSelectMode, and it always clears that flag.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The attribute makes Unity add an ExplodeGroup alongside this component; EnteredExplodeGroup
/// still returns early if GetComponent finds none.
/// </summary>
[RequireComponent(typeof(ExplodeGroup))]
public class R700ExplodeGroup : MonoBehaviour
{
	[System.Serializable]
	public class R700Button
	{
		public ExplodeButton button;
		public ExplodeButton bundleButton;
		public string buttonCategory;
		public string rootPartCategoryName;
		public int bundleId;
		public BundleInformation bundleInfo;
		/// <summary>
		/// Id of the matching bundle part mounted on the gun, or -1 when none is mounted or only a
		/// scratch part is. It persists between entries so changes can be detected.
		/// </summary>
		public int currentPart = -1;
	};

	/// <summary>
	/// Only tested against null; EnteredExplodeGroup does nothing when it is null.
	/// </summary>
	public string eitherOrGroupName;
	/// <summary>
	/// If the current gun has no part in this category, EnteredExplodeGroup returns before touching
	/// any state.
	/// </summary>
	public string	commonRootPartCategoryName;
	public R700Button stockButton;
	public R700Button recieverButton;
	public R700Button adapterButton;
	public R700Button	adapterStockButton;
	public R700Button	adapterRecieverButton;
	
	/// <summary>
	/// Set by ButtonPressed and cleared by ExitedExplodeGroup, so scratch parts survive only the
	/// exit that follows a press.
	/// </summary>
	private bool enteringPartSelectMode = false;
	/// <summary>
	/// Non-null only between a button press and the next entry; it holds the hidden gun while
	/// GunModel.currentGun is a copy.
	/// </summary>
	private GunModel originalGun;
	/// <summary>
	/// Created lazily by CreateScratchGroup and set to null after its parts are destroyed.
	/// </summary>
	private List<GunModelPart> scratchParts;
	/// <summary>
	/// Id of the SlidingStock part seen at the previous entry, or -1 if there was none.
	/// </summary>
	public int prevSlidingStock = -1;
	
	/// <summary>
	/// The order of steps matters. Part ids are re-read before the original gun is resolved, and
	/// conflicts are removed before the fit checks, so buttons and scratch groups match the final
	/// gun.
	/// </summary>
	public void EnteredExplodeGroup(System.Collections.Generic.List<UnityEngine.GameObject> _explodeNodes)
	{
		if(eitherOrGroupName == null)
		{
			return;
		}
		
		ExplodeGroup eitherOrGroup = gameObject.GetComponent<ExplodeGroup>();
		if(eitherOrGroup == null)
		{
			return;
		}

		GunModelPart commonGunPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(commonRootPartCategoryName));
		if(commonGunPart == null)
		{
			return;
		}
		
		// A bundleId of 0 leaves bundleInfo as it was, which may be null; every lookup below then
		// yields -1, false or null for that button.
		if(stockButton.bundleId != 0)
		{
			stockButton.bundleInfo = BundleInformation.GetBundleInformation(stockButton.bundleId);
		}
		
		if(recieverButton.bundleId != 0)
		{
			recieverButton.bundleInfo = BundleInformation.GetBundleInformation(recieverButton.bundleId);
		}
		
		if(adapterButton.bundleId != 0)
		{
			adapterButton.bundleInfo = BundleInformation.GetBundleInformation(adapterButton.bundleId);
		}
		
		if(adapterStockButton.bundleId != 0)
		{
			adapterStockButton.bundleInfo = BundleInformation.GetBundleInformation(adapterStockButton.bundleId);
		}
		
		if(adapterRecieverButton.bundleId != 0)
		{
			adapterRecieverButton.bundleInfo = BundleInformation.GetBundleInformation(adapterRecieverButton.bundleId);
		}
		
		//remember the last state
		int prevAdapterId = adapterButton.currentPart;
		// The ids from the previous entry are snapshotted before being overwritten, so each one
		// can be compared with what is mounted now.
		int prevStockId = stockButton.currentPart;
		int prevAdapterStockId = adapterStockButton.currentPart;
		int prevRecieverId = recieverButton.currentPart;
		int prevAdapterRecieverId = adapterRecieverButton.currentPart;
		
		stockButton.currentPart = GetCurrentPartID(stockButton);
		recieverButton.currentPart = GetCurrentPartID(recieverButton);
		adapterButton.currentPart = GetCurrentPartID(adapterButton);
		adapterStockButton.currentPart = GetCurrentPartID(adapterStockButton);
		adapterRecieverButton.currentPart = GetCurrentPartID(adapterRecieverButton);
		
		//determine if the Sliding Stock part has changed at all
		GunModelPart slidingStock = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock"));
		// Stays -1 when the gun has no SlidingStock part.
		int curSlidingStock = -1;
		
		if(slidingStock != null)
		{
			curSlidingStock = slidingStock.partInfo.id;
		}
		
		bool destroyOriginalCopy = false;
		//we have a copy of the gun in scratch mode, so destroy it if any of the bundles their not originally in.
		if(originalGun != null)
		{
			// Any changed id means a choice was applied to the copy. The sliding stock counts only
			// when one is present now: going from 7 to -1 alone does not trigger this, while going
			// from -1 to 7 or from 7 to 9 does.
			if((prevStockId == -1 && stockButton.currentPart != -1) ||
				prevStockId != stockButton.currentPart ||
				(prevRecieverId == -1 && recieverButton.currentPart != -1) ||
				prevRecieverId != recieverButton.currentPart ||
				(prevAdapterStockId == -1 && adapterStockButton.currentPart != -1) ||
				prevAdapterStockId != adapterStockButton.currentPart ||
				(prevAdapterRecieverId == -1 && adapterRecieverButton.currentPart != -1) ||
				prevAdapterRecieverId != adapterRecieverButton.currentPart ||
				(prevSlidingStock == -1 && curSlidingStock != -1) || (curSlidingStock != -1 && prevSlidingStock != curSlidingStock) ||
				(prevAdapterId == -1 && adapterButton.currentPart != -1) || prevAdapterId != adapterButton.currentPart)
			{
				destroyOriginalCopy = true;
			}
		}
	
		//if we are switching groups, destroy the original
		if(destroyOriginalCopy)
		{
			// A change was made, so the edited copy stays as the current gun and the hidden
			// original is destroyed.
			GameObject.Destroy(originalGun.gameObject);
			originalGun = null;	
		}
		else if(originalGun != null)
		{
			// Nothing changed, so the copy is discarded and the original is restored, with its
			// MSRP recalculated.
			Debug.Log("[EitherOrExplodeGroup] EnteredExplodeGroup - Scratch bundle did not change");
			GameObject.Destroy(GunModel.currentGun.gameObject);
			GunModel.currentGun = originalGun;
			GunModel.currentGun.CalculateTotalMSRP();
			originalGun = null;
		}
		
		//set the current parts and remove them from the gun model
		if(prevAdapterId != adapterButton.currentPart)
		{
			//we added the adapter
			if(prevAdapterId == -1)
			{
				// The newly added adapter takes over the receiver extension and stock as children.
				// The adapter sub-buttons are then re-read so their ids reflect the new parenting.
				GunModelPart stockAdapter = GunModel.currentGun.GetCategoryPart(Category.GetCategory("StockAdapter"));
				
				GunModelPart reciever = GunModel.currentGun.GetCategoryPart(Category.GetCategory("ReceiverExtension"));
				if(reciever != null)
				{
					GunModel.currentGun.ReparentPart(reciever, stockAdapter);
				}
				
				GunModelPart stock = GunModel.currentGun.GetCategoryPart(Category.GetCategory("Stock"));
				if(stock != null)
				{
					GunModel.currentGun.ReparentPart(stock, stockAdapter);
				}
				
				adapterStockButton.currentPart = GetCurrentPartID(adapterStockButton);
				adapterRecieverButton.currentPart = GetCurrentPartID(adapterRecieverButton);
			}
		}
		else if(prevStockId != stockButton.currentPart && stockButton.currentPart != -1)
		{
			// A newly chosen stock excludes the receiver extension and the sliding stock. Both are
			// passed to ScratchOrRemovePart and RemovePart, and the receiver-side ids are reset to
			// -1.
			GunModelPart recieverExtension = GunModel.currentGun.GetCategoryPart(Category.GetCategory("ReceiverExtension"));
			GunModel.currentGun.ScratchOrRemovePart(recieverExtension);
			GunModel.currentGun.RemovePart(recieverExtension);
				
			GunModelPart slidingReciever = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock"));
			GunModel.currentGun.ScratchOrRemovePart(slidingReciever);
			GunModel.currentGun.RemovePart(slidingReciever);
				
			recieverButton.currentPart = adapterRecieverButton.currentPart = -1;
		}
		else if(prevAdapterStockId != adapterStockButton.currentPart && adapterStockButton.currentPart != -1)	
		{
			// This handles a newly chosen adapter stock in the same way as a new stock.
			GunModelPart recieverExtension = GunModel.currentGun.GetCategoryPart(Category.GetCategory("ReceiverExtension"));
			GunModel.currentGun.ScratchOrRemovePart(recieverExtension);
			GunModel.currentGun.RemovePart(recieverExtension);
				
			GunModelPart slidingReciever = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock"));
			GunModel.currentGun.ScratchOrRemovePart(slidingReciever);
			GunModel.currentGun.RemovePart(slidingReciever);
			
			recieverButton.currentPart = adapterRecieverButton.currentPart = -1;
		}
		else if(prevRecieverId != recieverButton.currentPart && recieverButton.currentPart != -1)
		{
			// A newly chosen receiver excludes the stock, so the stock-side ids are reset to -1.
			GunModelPart stock = GunModel.currentGun.GetCategoryPart(Category.GetCategory("Stock"));
			GunModel.currentGun.ScratchOrRemovePart(stock);
			GunModel.currentGun.RemovePart(stock);
			
			stockButton.currentPart = adapterStockButton.currentPart = -1;
		}
		else if(prevAdapterRecieverId != adapterRecieverButton.currentPart && adapterRecieverButton.currentPart != -1)		
		{
			// This handles a newly chosen adapter receiver in the same way as a new receiver.
			GunModelPart stock = GunModel.currentGun.GetCategoryPart(Category.GetCategory("Stock"));
			GunModel.currentGun.ScratchOrRemovePart(stock);
			GunModel.currentGun.RemovePart(stock);	
			
			stockButton.currentPart = adapterStockButton.currentPart = -1;
		}

		//see if the current part fits in the gun, if it does not the disable the button and add a scratch group
		if(!EitherOrFitsInCurrentGun(stockButton))
		{
			if(stockButton.bundleButton != null)
			{
				stockButton.bundleButton.gameObject.SetActive(false);
			}
			
			stockButton.button.gameObject.SetActive(false);
		}
		
		if(!EitherOrFitsInCurrentGun(recieverButton))
		{
			if(recieverButton.bundleButton != null)
			{
				recieverButton.bundleButton.gameObject.SetActive(false);
			}
			
			recieverButton.button.gameObject.SetActive(false);
		}
		
		if(!EitherOrFitsInCurrentGun(adapterButton))
		{
			if(adapterButton.bundleButton != null)
			{
				adapterButton.bundleButton.gameObject.SetActive(false);
			}
			
			adapterButton.button.gameObject.SetActive(false);
		}
		else
		{
			// The adapter gets a scratch group whenever it fits.
			CreateScratchGroup(adapterButton);
		}
		
		//if the adapter stock fits in the gun, make a scratch group, else see if we can create the stock bundle
		if(!EitherOrFitsInCurrentGun(adapterStockButton))
		{
			if(adapterStockButton.bundleButton != null)
			{
				adapterStockButton.bundleButton.gameObject.SetActive(false);
			}
			
			adapterStockButton.button.gameObject.SetActive(false);
			
			if(EitherOrFitsInCurrentGun(stockButton))
			{
				CreateScratchGroup(stockButton);	
			}
		}
		else
		{
			CreateScratchGroup(adapterStockButton);
			
			if(stockButton.bundleButton != null)
			{
				stockButton.bundleButton.gameObject.SetActive(false);
			}
			
			stockButton.button.gameObject.SetActive(false);
		}
		
		//if the adapter reciever fits in the gun, make a scratch group, else see if we can create the reciever bundle
		if(!EitherOrFitsInCurrentGun(adapterRecieverButton))
		{
			if(adapterRecieverButton.bundleButton != null)
			{
				adapterRecieverButton.bundleButton.gameObject.SetActive(false);
			}
			
			adapterRecieverButton.button.gameObject.SetActive(false);
			
			if(EitherOrFitsInCurrentGun(recieverButton))
			{
				CreateScratchGroup(recieverButton);	
			}
		}
		else
		{
			CreateScratchGroup(adapterRecieverButton);
			
			if(recieverButton.bundleButton != null)
			{
				recieverButton.bundleButton.gameObject.SetActive(false);
			}
			
			recieverButton.button.gameObject.SetActive(false);
		}
		
		//lastly remember the Sliding Stock settings
		prevSlidingStock = curSlidingStock;
	}
	
	/// <summary>
	/// For each top-level bundle part (parentPartIndex -1), this searches the root part's children
	/// for one of the same category and returns the first match's id. Example: root has children
	/// Grip(id 4) and Stock(id 12), and the bundle's top part is a Stock, so it returns 12. It
	/// returns -1 for no root, no bundle or no match.
	/// </summary>
	private int GetCurrentPartID(R700Button in_button)
	{
		GunModelPart commonPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(in_button.rootPartCategoryName));
		if(commonPart == null)
		{
			return -1;
		}
		BundleInformation bundleInfo = in_button.bundleInfo;
		if(bundleInfo == null)
		{
			return -1;
		}
		
		foreach(BundlePart part in bundleInfo.bundleParts)
		{
			if(part.parentPartIndex == -1)
			{
				List<GunModelPart> commonChildParts = commonPart.GetChildren();
				foreach(GunModelPart commonChildPart in commonChildParts)
				{
					if(commonChildPart.partInfo.category == part.part.category)
					{
						// A scratch part in that slot counts as nothing mounted, so it is never
						// mistaken for a committed choice.
						if(commonChildPart.isScratchPart)
						{
							return -1;
						}
						
						return commonChildPart.partInfo.id;
					}
				}
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// This uses the same lookup as GetCurrentPartID but returns the part itself, or null where
	/// that method returns -1.
	/// </summary>
	private GunModelPart GetCurrentPart(R700Button in_button)
	{
		GunModelPart commonPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(in_button.rootPartCategoryName));
		if(commonPart == null)
		{
			return null;
		}
		BundleInformation bundleInfo = in_button.bundleInfo;
		if(bundleInfo == null)
		{
			return null;
		}
		
		foreach(BundlePart part in bundleInfo.bundleParts)
		{
			if(part.parentPartIndex == -1)
			{
				List<GunModelPart> commonChildParts = commonPart.GetChildren();
				foreach(GunModelPart commonChildPart in commonChildParts)
				{
					if(commonChildPart.partInfo.category == part.part.category)
					{
						if(commonChildPart.isScratchPart)
						{
							return null;
						}
						
						return commonChildPart;
					}
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// This checks only that a mount point with the top-level part's name exists on the root part,
	/// not whether something already occupies it.
	/// </summary>
	private bool EitherOrFitsInCurrentGun(R700Button in_button)
	{
		GunModelPart commonPart = GunModel.currentGun.GetCategoryPart(Category.GetCategory(in_button.rootPartCategoryName));
		if(commonPart == null)
		{
			return false;
		}
		BundleInformation bundleInfo = in_button.bundleInfo;
		if(bundleInfo == null)
		{
			return false;
		}
		
		foreach(BundlePart part in bundleInfo.bundleParts)
		{
			if(part.parentPartIndex == -1)
			{
				if(commonPart.GetMountPointTransform(part.part.mountPointName) != null)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Builds one scratch copy of every part in the bundle, links the copies into the bundle's
	/// tree, and attaches the tree under the button's parent transform.
	/// </summary>
	private void CreateScratchGroup(R700Button _buttonInfo)
	{
		int partNum = _buttonInfo.bundleInfo.bundleParts.Count;
		if(partNum == 0)
		{
			return;
		}
		
		BundlePart[] bundleParts = new BundlePart[partNum];
		foreach(BundlePart bundlePart in _buttonInfo.bundleInfo.bundleParts)
		{
			// Bundle indices are 1-based, so index 1 fills slot 0. An index above the part count
			// throws IndexOutOfRangeException.
			bundleParts[bundlePart.index - 1] = bundlePart;
			//check if a part in the bundle is eighter category, thus in the gun a second time
			if(GunModel.currentGun.GetCategoryPart(bundlePart.part.category) != null)
			{
				return;
			}
		}
		
		if(scratchParts == null)
		{
			scratchParts = new List<GunModelPart>();
		}
		
		GunModelPart[] gunParts = new GunModelPart[partNum];
		foreach(BundlePart bundlePart in bundleParts)
		{
			int curIndex = bundlePart.index - 1;
			// The name joins the bundle's display name and the bundle part id.
			gunParts[curIndex] = GunModelPart.CreateInstance("ScratchBundlePart_" + _buttonInfo.bundleInfo.displayName + bundlePart.id);
			if(gunParts[curIndex] == null)
			{
				// A failed instance leaves its slot null and is skipped.
				continue;	
			}
			
			gunParts[curIndex].isScratchPart = true;
			
			gunParts[curIndex].SetPartInfo(bundlePart.part,true);
			gunParts[curIndex].LoadPrefab();
			// parentPartIndex is also 1-based. Because slots fill in index order, a parent must
			// have a lower index than its child or the child is linked to a null slot.
			if(bundlePart.parentPartIndex > 0)
			{
				gunParts[curIndex].SetParentPart(gunParts[bundlePart.parentPartIndex - 1], gunParts[curIndex].partInfo.mountPointName);
			}
		}
		
		// Slot 0, the part with index 1, is treated as the tree root.
		SceneUtils.ParentAndResetTransform(gunParts[0].transform, _buttonInfo.button.transform.parent.transform);
		
		//add all the new gun parts to the list we use to remove on scratch
		foreach(GunModelPart createdParts in gunParts)
		{
			scratchParts.Add(createdParts);
		}
	}

	/// <summary>
	/// Called when the group is left. After a button press it only clears the flag, so the scratch
	/// parts stay in place.
	/// </summary>
	public void ExitedExplodeGroup()
	{
		//if we are entering a part select mode, we dont want to undo the scratch.
		if(!enteringPartSelectMode)
		{
			if(scratchParts == null)
			{
				return;
			}
			
			//if we are not entering a select mode, destroy all scratch parts we created.
			for (int i = 0; i < scratchParts.Count; i++)
			{
				scratchParts[i].Destroy();
			}
			scratchParts = null;
		}
		enteringPartSelectMode = false;	
	}

	/// <summary>
	/// Prepares part selection for the pressed button on a throwaway copy, so EnteredExplodeGroup
	/// can later keep it or revert to the original.
	/// </summary>
	public void ButtonPressed(ExplodeButton _pressedButton)
	{
		enteringPartSelectMode = true;

		//move gun to normal pos
		originalGun = GunModel.currentGun;
		// The original is moved to its normal position before being copied, so the copy starts
		// there too.
		originalGun.MoveToNormalPosition(true);
		
		//remember original gun
		GunModel.currentGun = originalGun.CreateCopy();
		originalGun.Show(false);
		GunModel srcGun = GunModel.currentGun;
	
		// The stock excludes the receiver, the adapter, both adapter sub-parts and the sliding
		// stock. Each part found is hidden and removed from the copy.
		if(_pressedButton == stockButton.button || _pressedButton == stockButton.bundleButton)
		{
			GunModelPart part = GetCurrentPart(recieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterRecieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		
			part = GetCurrentPart(adapterButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterStockButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock")); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		}
		
		// The receiver excludes the stock, the adapter and its sub-parts, but leaves the sliding
		// stock.
		if(_pressedButton == recieverButton.button || _pressedButton == recieverButton.bundleButton)
		{
			GunModelPart part = GetCurrentPart(stockButton);
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterRecieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		
			part = GetCurrentPart(adapterButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterStockButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		}
			
		// The adapter excludes every other choice and the sliding stock.
		if(_pressedButton == adapterButton.button || _pressedButton == adapterButton.bundleButton)
		{
			GunModelPart part = GetCurrentPart(recieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterRecieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(stockButton);
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterStockButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock")); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		}
			
		// The adapter stock excludes the receiver, the adapter receiver, the stock and the sliding
		// stock; the adapter itself stays.
		if(_pressedButton == adapterStockButton.button || _pressedButton == adapterStockButton.bundleButton)
		{
			GunModelPart part = GetCurrentPart(recieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(adapterRecieverButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		
			part = GetCurrentPart(stockButton); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GunModel.currentGun.GetCategoryPart(Category.GetCategory("SlidingStock")); 
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		}
	
		// The adapter receiver excludes the stock, the receiver and the adapter stock.
		if(_pressedButton == adapterRecieverButton.button || _pressedButton == adapterRecieverButton.bundleButton)
		{
			GunModelPart part = GetCurrentPart(stockButton);  
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			part = GetCurrentPart(recieverButton);
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
			
			
			part = GetCurrentPart(adapterStockButton);
			if(part != null)
			{
				part.ShowPart(false);
				srcGun.RemovePart(part);
			}
		}
		
		// Scratch parts are destroyed here because the following ExitedExplodeGroup skips that
		// while enteringPartSelectMode is set.
		if(scratchParts != null)
		{
			//destroy all scratch parts we created.
			for (int i = 0; i < scratchParts.Count; i++)
			{
				scratchParts[i].Destroy();
			}
			scratchParts = null;
		}
	}
}
