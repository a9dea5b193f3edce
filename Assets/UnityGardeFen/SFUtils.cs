/*
 * Converts variation text into typed values: #RRGGBB colours, floats with a fallback, and
 * booleans.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace UnityGardeFen
{
	internal class SFUtils
	{
		public static Color32 HexToColor(string hexColor)
		{
			List<byte> values = StringToBytes (hexColor);
			// Alpha is always 255. Malformed input gives opaque black, because StringToBytes then
			// returns three zeros.
			return new Color32 (values[0], values[1], values[2], 255);
		}

		public static float DataToFloat(string possibleFloat, float defaultValue)
		{
			float result = 0f;
			// Parsing uses the invariant culture, so "0.5" gives 0.5 on any device. Text such as
			// "abc" logs a warning and returns defaultValue.
			if (!float.TryParse (possibleFloat, NumberStyles.Any, CultureInfo.InvariantCulture, out result)) {
				SFDebug.LogWarning("[SFUtil] Unable to convert to float:"+possibleFloat);
				return defaultValue;
			}
			
			return result;
		}

		public static bool DataToBool(string possibleBool) {
			string valueLowerCase = (possibleBool ?? "").Trim().ToLower();
			// Only "true" in any case, or "1", counts as true once spaces are trimmed; null and
			// anything else give false.
			return (valueLowerCase == "true" || valueLowerCase == "1");
		}

		public static List<byte> StringToBytes(string possibleHexColor) 
		{
			// Only # followed by six hex digits is accepted; #FFF, 00FF00 or null give 0,0,0.
			// Example: #FF8000 gives 255, 128, 0.
			if(string.IsNullOrEmpty(possibleHexColor) || possibleHexColor.Length != 7 || possibleHexColor[0] != '#')
			{
				return new List<byte> {0,0,0};
			}
			
			string strippedHexColor = possibleHexColor.Substring (1);
			
			if(!IsHex(strippedHexColor))
			{
				return new List<byte> {0,0,0};
			}
			
			byte r = byte.Parse (strippedHexColor.Substring(0,2), NumberStyles.AllowHexSpecifier);
			byte g = byte.Parse (strippedHexColor.Substring(2,2), NumberStyles.AllowHexSpecifier);
			byte b = byte.Parse (strippedHexColor.Substring(4,2), NumberStyles.AllowHexSpecifier);
			
			return new List<byte>{r, g, b};
		}
		
		static bool IsHex(IEnumerable<char> chars)
		{
			foreach (char c in chars)
			{
		        bool isHex = ((c >= '0' && c <= '9') ||
		                       (c >= 'a' && c <= 'f') ||
		                       (c >= 'A' && c <= 'F'));
		
		        if (!isHex)
		        {
		            return false;
		        }
			}
			
			return true;
		}

	}
}
