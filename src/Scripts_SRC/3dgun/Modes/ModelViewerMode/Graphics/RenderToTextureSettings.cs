/*
 * Declares an empty class marked serializable, holding no fields or methods.
 */
using UnityEngine;

[System.Serializable]
public class RenderToTextureSettings {
}
