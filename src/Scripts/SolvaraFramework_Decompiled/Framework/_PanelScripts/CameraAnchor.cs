using UnityEngine;

/// <summary>
/// Anchors of the UI camera that panels are parented to: stackable panels to the center, non-stackable panels to their own anchor
/// </summary>
public class CameraAnchor : SolvaraMonoSingleton<CameraAnchor> {
	public Transform						CenterAnchor;
	public Transform						UnstackablePanelAnchor;
}
