using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

// What the social tests share: the panels' list items from the prefabs their scenes hold, and their texts.
public abstract class SocialTest : GameTest
{
	protected static string RewardText => Child<TMPro.TextMeshPro>(RewardCollectionPanel.Instance, "DialogBoxText").text;

	// The panel's list gets the scroll item prefab its scene holds, before the panel is shown; returns the items.
	protected static T[] Items<T>(Component panel) where T : SolvaraMonoBehaviour
	{
		var quick = panel.GetComponentInChildren<tk2dUIQuickScrollableArea>();
		if (quick.ScrollItemTemplate is not T)
			quick.ScrollItemTemplate = ((GameObject)Object.Instantiate(Resources.Load(typeof(T).Name))).GetComponent<T>();
		return quick.ScrollListItemInstances.Cast<T>().ToArray();
	}

	protected static T Child<T>(Component panel, string name) where T : Component
		=> panel.GetComponentsInChildren<T>(true).First(c => c.name == name);
}
