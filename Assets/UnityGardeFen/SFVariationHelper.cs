/*
 * Wraps one variation value and reads it as text, colour, bool or float; SFUtils handles the
 * colour and float conversions.
 */
using UnityEngine;
using System;
using UnityGardeFen;

namespace UnityGardeFen {
	public class SFVariationHelper
	{
		internal string variationData;

		internal SFVariationHelper(string _variationData)
		{
			variationData = _variationData;
		}

		public string DataToString()
		{
			return variationData;
		}

		public Color32 DataToColor32()
		{
			return SFUtils.HexToColor (variationData);
		}

		/// <summary>
		/// Same rule as SFUtils.DataToBool.
		/// </summary>
		public bool DataToBool() {
			string valueLowerCase = (variationData ?? "").Trim().ToLower();
			return (valueLowerCase == "true" || valueLowerCase == "1");
		}

		public float DataToFloat(float defaultValue)
		{
			return SFUtils.DataToFloat(variationData, defaultValue);
		}
	}
}
