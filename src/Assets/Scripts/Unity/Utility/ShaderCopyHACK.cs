using UnityEngine;

/// <summary>
/// Shaders are not serialized into the asset bundles: point every material of a loaded object at the shader of its name.
/// </summary>
public static class ShaderCopyHACK
{
	public static void HACKFixShadersFromAssetBundle(GameObject _object, bool _includeInactive = true)
	{
		foreach (Renderer renderer in _object.GetComponentsInChildren<Renderer>(_includeInactive))
		{
			foreach (Material material in renderer.sharedMaterials)
			{
				if (material != null && material.shader != null)
				{
					material.shader = Shader.Find(material.shader.name);
				}
			}
		}
	}
}
