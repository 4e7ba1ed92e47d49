// Stand-in for Photon's ExitGames.Client.Photon.Hashtable (Photon client library not rebuilt): a Dictionary whose
// indexer answers null for a missing key, as Photon's does.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public class Hashtable : Dictionary<object, object>
	{
		public new object this[object key]
		{
			get { object value; TryGetValue(key, out value); return value; }
			set { base[key] = value; }
		}
	}
}
