/*
 * Builds a list of map datasets reported by TelbelorLib_Dll_API and resolves a map key to a .map
 * file path. LoadMaps keeps maps that have a DbSetFileName or, when proxies are requested, a
 * ProxyUrlTemplate. GetPathToMap combines the map's DataPath with its DbSetFileName plus ".map".
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TaldaRio
{
	public class ReferenceBaseMaps
	{
		public List<TNameValuePair<string>> baseMapConversionList = null;

		public ReferenceBaseMaps()
		{
			baseMapConversionList = null;
		}

		public void LoadMaps(bool bIncludeProxies = false)
		{
			// Each call replaces the list; before the first call it is null.
			baseMapConversionList = new List<TNameValuePair<string>>();

			Dictionary<string, string> Maps = TelbelorLib_Dll_API.getDatasetsKeyDescriptions("Maps");
			foreach (KeyValuePair<string, string> pair in Maps)
			{
				// A failed lookup drops only that map, and the loop continues with the next one.
				try
				{
					string MapKey = pair.Key;
					string MapValue = pair.Value;
					string DbSetFileName = TelbelorLib_Dll_API.getDatasetSetting("Maps", MapKey, "DbSetFileName", false);
					if ((DbSetFileName != "") || (bIncludeProxies && TelbelorLib_Dll_API.getDatasetSetting("Maps",MapKey, "ProxyUrlTemplate", false) != ""))
					{
						// The description is passed first and the key second.
						baseMapConversionList.Add(new TNameValuePair<string>(MapValue, MapKey));
					}
				}
				catch (Exception)
				{
				}
			}
		}

		public string GetPathToMap(string /*in*/ strName)
		{
			// A null or empty name returns "".
			string result = "";
			try
			{
				if (!string.IsNullOrEmpty(strName))
				{
					result = Path.Combine(TelbelorLib_Dll_API.getDatasetSetting("Maps",strName, "DataPath", false), TelbelorLib_Dll_API.getDatasetSetting("Maps",strName, "DbSetFileName", false) +  ".map");
				}
			}
			catch (Exception)
			{
				// If the lookup throws, a name already ending in ".map" is returned unchanged as
				// the path.
				if (!string.IsNullOrEmpty(strName) && strName.EndsWith(".map"))
                {
					result = strName;
				}
			}
			return result;
		}
	}
}
