using System;
using System.Globalization;
using System.Xml;
using UnityEngine;

/// <summary>
/// Reads the XML the game downloads and ships: root nodes, and rects, vectors and colours kept as attributes.
/// </summary>
public static class XML
{
	/// <summary>
	/// Parses _content and returns its root node when it is named _rootName, else null
	/// </summary>
	public static XmlNode LoadRootXmlNode(string _content, string _rootName)
	{
		if (string.IsNullOrEmpty(_content))
		{
			Debug.LogWarning("[XML] LoadRootXmlNode() - no content for " + _rootName);
			return null;
		}

		XmlDocument document = new XmlDocument();
		try
		{
			document.LoadXml(_content.Trim('\uFEFF', ' ', '\t', '\r', '\n'));
		}
		catch (XmlException e)
		{
			Debug.LogWarning("[XML] LoadRootXmlNode() - unable to parse " + _rootName + ": " + e.Message);
			return null;
		}

		XmlNode root = document.DocumentElement;
		if (root == null || !root.Name.Equals(_rootName))
		{
			Debug.LogWarning("[XML] LoadRootXmlNode() - root node " + _rootName + " not found");
			return null;
		}
		return root;
	}

	/// <summary>
	/// Loads the text asset at _resourcePath (under Resources) and returns its root node named _rootName
	/// </summary>
	public static XmlNode LoadRootXmlNodeFromFile(string _resourcePath, string _rootName)
	{
		TextAsset asset = Resources.Load(_resourcePath, typeof(TextAsset)) as TextAsset;
		if (asset == null)
		{
			Debug.LogWarning("[XML] LoadRootXmlNodeFromFile() - unable to load " + _resourcePath);
			return null;
		}
		return LoadRootXmlNode(asset.text, _rootName);
	}

	/// <summary>
	/// True for a node to skip: a comment or text, or an element not named _name (when _name is given)
	/// </summary>
	public static bool InvalidXmlNode(XmlNode _node, string _name)
	{
		if (_node == null || _node.NodeType != XmlNodeType.Element)
		{
			return true;
		}
		return _name != null && !_node.Name.Equals(_name);
	}

	public static bool NodeContainsRect(XmlNode _node)
	{
		return _node.Attributes != null && _node.Attributes["x"] != null && _node.Attributes["y"] != null
			&& _node.Attributes["width"] != null && _node.Attributes["height"] != null;
	}

	public static Rect GetRectFromNode(XmlNode _node)
	{
		return new Rect(GetFloat(_node, "x", 0.0f), GetFloat(_node, "y", 0.0f), GetFloat(_node, "width", 0.0f), GetFloat(_node, "height", 0.0f));
	}

	public static Vector3 GetVector3FromNode(XmlNode _node)
	{
		return new Vector3(GetFloat(_node, "x", 0.0f), GetFloat(_node, "y", 0.0f), GetFloat(_node, "z", 0.0f));
	}

	/// <summary>
	/// Reads the attributes r, g, b and a (0 to 1, a defaults to 1)
	/// </summary>
	public static Color GetColorFromNode(XmlNode _node)
	{
		return new Color(GetFloat(_node, "r", 0.0f), GetFloat(_node, "g", 0.0f), GetFloat(_node, "b", 0.0f), GetFloat(_node, "a", 1.0f));
	}

	private static float GetFloat(XmlNode _node, string _attribute, float _default)
	{
		if (_node.Attributes == null || _node.Attributes[_attribute] == null)
		{
			return _default;
		}
		float value;
		if (!float.TryParse(_node.Attributes[_attribute].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			Debug.LogWarning("[XML] Unable to parse " + _attribute + " (" + _node.Attributes[_attribute].Value + ")");
			return _default;
		}
		return value;
	}
}
