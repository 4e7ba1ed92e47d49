using UnityEngine;

/// <summary>
/// The hint shown while a unit is pressed: it fades in as the press nears the hold that opens the unit's details.
/// </summary>
public class UIInfoHintTextController : SolvaraMonoSingleton<UIInfoHintTextController> {

    public TMPro.TextMeshPro HintTextMesh;

    /// <summary>
    /// 0 hidden .. 1 fully shown
    /// </summary>
    public float RevealPercent {
        set {
            Color c = HintTextMesh.color;
            c.a = Mathf.Clamp01(value);
            HintTextMesh.color = c;
        }
    }

    public void ShowHintText() {
        RevealPercent = 0f;
        HintTextMesh.gameObject.SetActive(true);
    }

    public void HideHintText() {
        HintTextMesh.gameObject.SetActive(false);
    }
}
