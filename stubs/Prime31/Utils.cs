// Stand-in for Prime31's Utils (P31RestKit; plug-in not rebuilt): logObject writes a decoded JSON object to the log.
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace Prime31
{
	public static class Utils
	{
		public static void logObject(Dictionary<string, object> obj)
		{
			Debug.Log(JsonSerializer.Serialize(obj));
		}
	}
}
