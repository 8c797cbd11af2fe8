/*
 * Loads dealers from a Dealers XML document into a static registry keyed by numeric id, and serves
 * lookups and logos from it. LoadDealersFromXml passes each Dealer element to ProcessDealerNode.
 * NeedToLoadDealers reports whether the registry is empty, and ClearDealers empties it for a
 * reload.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

[Serializable]
public class Dealer
{
	#region Constants
	#endregion

	#region Variables

	public int		id 				= -1;
	public string	name;
	public string	logoFilename;
	public string	dealerPreURL;
	public static Dictionary<int, Dealer> dealers = new Dictionary<int, Dealer>();

	private Texture2D 	logo;

	#endregion

	#region Functions
	///* Constructor Deconstructor ***/////////////////////////////////////////////
	public Dealer(string _name)
	{
		name = _name;
	}


	///* Public Functions */////////////////////////////////////////////////////
	public static bool NeedToLoadDealers()
	{
		if(dealers.Count > 0)
		{
			return false;
		}
		return true;
	}
	
	public static void ClearDealers()
	{
		dealers.Clear();
	}
	
	/// <summary>
	/// Loads the logo from UIManager.vendorLogos on the first call and caches it. A null result is
	/// not cached, so later calls try again.
	/// </summary>
	public Texture2D GetLogo()
	{
		if(logo != null)
		{
			return logo;
		}
		
		if(logoFilename != null)
		{
			logo = UIManager.vendorLogos.LoadAsset<Texture2D>(logoFilename);
		}
		return logo;
	}
	 
	public static Dealer GetDealer(int _dealerId)
	{
		if(dealers.TryGetValue(_dealerId, out Dealer dealer))
		{
			return dealer;
		}
		
		Debug.LogWarning("[Dealer] Unable to find dealer id " + _dealerId + " in list of current dealers");
		return null;
	}
	
	public static bool LoadDealersFromXml(string _content)
	{
		Debug.Log("[Dealer] Loading Dealers from " + _content);
		XmlNode rootNode = XML.LoadRootXmlNode(_content, "Dealers");
		if(rootNode == null)
		{
			return false;
		}

		foreach(XmlNode node in rootNode.ChildNodes)
		{
			if(XML.InvalidXmlNode(node, "Dealer"))
			{
				continue;
			}
			
			ProcessDealerNode(node);
			
			
		}
		
		return true;
	}
	
	private static void ProcessDealerNode(XmlNode _node)
	{
		// Needs an id and at least one of name or filename; a dealer with only a filename gets the
		// name "NO NAME".
		if(_node.Attributes["id"] == null || (_node.Attributes["name"] == null && _node.Attributes["filename"] == null))
		{
			return;
		}

		string tempName = "NO NAME";
		if(_node.Attributes["name"] != null)
		{
			tempName = _node.Attributes["name"].Value;
		}
		Dealer newDealer = new Dealer(tempName);
		// Parses straight into the new dealer's id; a non-numeric or negative id drops the dealer
		// with a warning.
		if(!int.TryParse(_node.Attributes["id"].Value, out newDealer.id) || newDealer.id < 0)
		{
			Debug.LogWarning("[Dealer] ProcessDealerNode() - Unable to parse dealer index " + _node.Attributes["id"].Value);
			return;
		}
		
		if(_node.Attributes["filename"] != null)
		{
			newDealer.logoFilename = _node.Attributes["filename"].Value;
		}

		
		if(_node.Attributes["dealerURL"] != null)
		{
			newDealer.dealerPreURL = _node.Attributes["dealerURL"].Value.Trim();
		}
		

		
		// Uses indexer assignment, so a later node with the same id replaces the earlier dealer
		// instead of throwing.
		dealers[newDealer.id] = newDealer;
		
	}
		
	
	#endregion
}
