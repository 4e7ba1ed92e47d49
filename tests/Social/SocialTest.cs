using System.Linq;
using UnityEngine;

// What the social tests share: the rows a panel's list shows, and their texts.
public abstract class SocialTest : GameTest
{
	protected static string RewardText => Child<TMPro.TextMeshPro>(RewardCollectionPanel.Instance, "DialogBoxText").text;

	protected static T[] Rows<T>(Component panel) where T : SolvaraMonoBehaviour
		=> panel.GetComponentInChildren<tk2dUIQuickScrollableArea>().ScrollListItemInstances.Cast<T>().ToArray();

	protected static T Child<T>(Component panel, string name) where T : Component
		=> panel.GetComponentsInChildren<T>(true).First(c => c.name == name);
}
