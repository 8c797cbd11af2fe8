/*
 * Maps caliber identifiers between the Diameter enum and the short strings used in data, and holds
 * one chosen caliber per instance. The constructor and SetFromString go through
 * GetDiameterFromString, and getString goes back through GetStringFromDiameter. Any name or value
 * without a mapping logs a warning and falls back to cal223rem.
 */
using UnityEngine;

#region Header Tags
#pragma warning disable 649 //Disable never assigned warning.
#endregion

public class Caliber
{
	#region Enumerations

	/// <summary>
	/// Values are used as array indexes elsewhere, so the explicit numbers matter: allcal is 0, and
	/// calCount ends up as 18, one past cal300wm at 17.
	/// </summary>
	public enum Diameter
	{      
				allcal = 0,
				cal22lr = 1,
				cal223rem = 2,
				cal65grendel = 3,
				cal68spc = 4,
				cal300blk = 5,
				cal9mm = 6,
				cal308Win = 7,
				cal65cm = 8,
				calr700 = 9,
				cal545x39 = 10,
				cal762x39 = 11,
				cal1911 = 12,
				calAK = 13,
				calGLOCK = 14,
				calHK9X = 15,
				cal308GII = 16,
				cal300wm = 17,
                calCount,
	}
	#endregion

	#region Variables

	public Diameter			calSize = Diameter.cal223rem;
	#endregion

	#region Functions
	

	public Caliber(string _calName)
	{
		SetFromString(_calName);
	}
	
	public void SetFromString(string _calName)
	{
		calSize = GetDiameterFromString(_calName);
	}
	
	public string getString()
	{
		return GetStringFromDiameter(calSize);
	}
	
	/// <summary>
	/// Matching is exact and case-sensitive. "223" is an extra alias for cal223rem. Every other
	/// accepted string is spelled the same as its enum member, so the strings from
	/// GetStringFromDiameter parse back to the same value.
	/// </summary>
	public static Diameter GetDiameterFromString(string _calName)
	{
        switch(_calName)
        {
            case "223":
            case "cal223rem":
                return Diameter.cal223rem;
            case "cal22lr":
                return Diameter.cal22lr;
            case "cal300blk":
                return Diameter.cal300blk;
            case "cal65grendel":
                return Diameter.cal65grendel;
            case "cal68spc":
                return Diameter.cal68spc;
            case "cal9mm":
                return Diameter.cal9mm;
            case "cal308Win":
                return Diameter.cal308Win;
            case "cal65cm":
                return Diameter.cal65cm;
            case "cal308GII":
                return Diameter.cal308GII;
            case "cal545x39":
                return Diameter.cal545x39;
            case "cal762x39":
                return Diameter.cal762x39;
            case "cal300wm":
                return Diameter.cal300wm;
        }

        Debug.LogWarning("Unsupported caliber named: " + _calName);
		return Diameter.cal223rem;
	}
	
	/// <summary>
	/// Members without a case here, such as allcal or calCount, reach default, log a warning and
	/// come back as "cal223rem".
	/// </summary>
	public static string GetStringFromDiameter(Diameter _diameter)
	{
		switch(_diameter)
		{
			case Diameter.cal223rem:
				return "cal223rem";
			case Diameter.cal22lr:
				return "cal22lr";
			case Diameter.cal300blk:
				return "cal300blk";
			case Diameter.cal65grendel:
				return "cal65grendel";
			case Diameter.cal68spc:
				return "cal68spc";
			case Diameter.cal9mm:
				return "cal9mm";
			case Diameter.cal308Win:
				return "cal308Win";
			case Diameter.cal65cm:
				return "cal65cm";
			case Diameter.cal308GII:
				return "cal308GII";
			case Diameter.cal545x39:
				return "cal545x39";
			case Diameter.cal762x39:
				return "cal762x39";
			case Diameter.cal300wm:
				return "cal300wm";
			default:
				Debug.LogWarning("Unsupported Diameter: " + _diameter);
                return "cal223rem";
		}
	}

	#endregion
}
