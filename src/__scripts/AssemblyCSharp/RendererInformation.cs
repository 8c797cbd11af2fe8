/*
 * Caches the SWAP shaders and a renderer's starting materials, then recolors or re-textures the
 * renderer by switching each cached material between the diffuse and camo shader families. Awake
 * must run before the other calls: it fills the shared static shaders and, if originalMaterials is
 * still null, stores the renderer's materials. SetCamo and SetColor edit originalMaterials in
 * place and reassign them to the renderer. ApplySpecialMaterial fills every slot with one material
 * without touching that array, so RevertToOriginalMaterials can restore it. AttachRange holds a
 * named start/end transform pair that can be unparented or destroyed together.
 */
using System;

using UnityEngine;

public class RendererInformation : MonoBehaviour {
	public static Shader camoShader = null;
	public static Shader diffuseShader = null;
	public static Shader lowResDiffuseShader = null;
	public static Shader lowResCamoShader = null;

	/// <summary>
	/// The array that camo and color edits change in place and that RevertToOriginalMaterials
	/// restores.
	/// </summary>
	public Material[] originalMaterials = null;
	
	public RendererInformation() {
	}
	
	public void Awake() {
		// needs to be here cause when loading through prefab instantiation it doesn't set right off the bat
		camoShader = Shader.Find("SWAP_Camo");
		diffuseShader = Shader.Find("SWAP_Diffuse");
		lowResDiffuseShader = Shader.Find("SWAP_Diffuse_LowRes");
		lowResCamoShader = Shader.Find("SWAP_Camo_LowRes");
		
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return;
		}
		if(originalMaterials == null) {
			originalMaterials = GetComponent<Renderer>().materials;
		}
	}
	
	public void SetOriginalMaterials(Material _material) {
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return;
		}
		int cnt = GetComponent<Renderer>().materials.Length;
		// Replaces the stored array with the same material reference in every slot, so later
		// SetCamo or SetColor loops visit that one material once per slot.
		originalMaterials = new Material[cnt];
		for(int i = 0; i < cnt; i++) {
			originalMaterials[i] = _material;
		}
		GetComponent<Renderer>().materials = originalMaterials;
	}

	/// <summary>
	/// Unlike SetOriginalMaterials, this leaves originalMaterials untouched, so the change can be
	/// undone.
	/// </summary>
	public void ApplySpecialMaterial(Material _material) {
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return;
		}
		int cnt = GetComponent<Renderer>().materials.Length;
		Material[] mats = new Material[cnt];
		for(int i = 0; i < cnt; i++) {
			mats[i] = _material;
		}
		GetComponent<Renderer>().materials = mats;
	}
	
	public void RevertToOriginalMaterials() {
		if(GetComponent<Renderer>()!=null && originalMaterials != null) {
			GetComponent<Renderer>().materials = originalMaterials;
		}
	}
	
	// ===== UTILITY FUCNTIONS ==== //
	public bool SetCamo(CamoSwatch _camoSwatch, float _camoScale) {
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return false;
		}
		if(originalMaterials == null) {
			return false;
		}
		// Diffuse materials first switch to the matching camo shader, full or low-res. Any camo
		// material then gets the swatch texture and spread. Materials with other shaders are left
		// unchanged.
		foreach(Material mat in originalMaterials) {
			if(mat.shader.name == diffuseShader.name) {
				mat.shader = camoShader;
			}
			if(mat.shader.name == lowResDiffuseShader.name) {
				mat.shader = lowResCamoShader;
			}

			if(mat.shader.name == camoShader.name || mat.shader.name == lowResCamoShader.name) {
				mat.SetTexture("_Camo", _camoSwatch.texture);
				mat.SetFloat("_CamoSpread", _camoScale);
			}
		}
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}
		
	public bool SetColor(ColorSwatch _colorSwatch) {
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return false;
		}
		if(originalMaterials == null) {
			return false;
		}
		// The reverse of SetCamo: camo shaders go back to their diffuse versions, and only diffuse
		// materials take the swatch color.
		foreach(Material mat in originalMaterials) {
			if(mat.shader.name == camoShader.name) {
				mat.shader = diffuseShader;
			}
			if(mat.shader.name == lowResCamoShader.name) {
				mat.shader = lowResDiffuseShader;
			}
			
			if(mat.shader.name == diffuseShader.name || mat.shader.name == lowResDiffuseShader.name) {
				mat.color = _colorSwatch.color;
			}
		}
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}
	
	public bool SetCamoScale(float _camoScale) {
		if(GetComponent<Renderer>()==null || GetComponent<Renderer>().materials.Length == 0) {
			return false;
		}
		// Compares shader objects rather than names, and only against the full-res camo shader, so
		// low-res camo materials keep their old spread.
		foreach(Material mat in originalMaterials) {
			if(mat.shader == camoShader) {
				mat.SetFloat("_CamoSpread", _camoScale);
			}
		}
		GetComponent<Renderer>().materials = originalMaterials;
		return true;
	}
}

[System.Serializable]
public class AttachRange {
	public string name;
	public Transform start;
	public Transform end;
	
	public AttachRange(string _name, Transform _start, Transform _end) {
		name = _name;
		start = _start;
		end = _end;
	}
	
	/// <summary>
	/// Unparents both ends through SceneUtils but keeps the references.
	/// </summary>
	public void DetachMountPoints() {
		if(start!=null) {
			SceneUtils.ParentAndResetTransform(start, null);
		}
		if(end!=null) {
			SceneUtils.ParentAndResetTransform(end, null);
		}
	}
	
	/// <summary>
	/// Destroys both objects and clears the fields, so repeated calls do nothing.
	/// </summary>
	public void DestroyMountPoints() {
		if(start!=null) {
			GameObject.Destroy(start.gameObject);
		}
		start = null;
		if(end!=null) {
			GameObject.Destroy(end.gameObject);
		}
		end = null;
	}
}
