using UnityEngine;

/// <summary>
/// The hint shown while a unit is pressed: it fades in as the press nears the hold that opens the unit's details.
/// </summary>
public class UIInfoHintTextController : SolvaraMonoSingleton<UIInfoHintTextController> {

    public TMPro.TextMeshPro HintTextMesh;

    private float _revealPercent;

    /// <summary>
    /// 0 hidden .. 1 fully shown
    /// </summary>
    public float RevealPercent {
        get { return _revealPercent; }
        set {
            _revealPercent = Mathf.Clamp01(value);
            Color c = HintTextMesh.color;
            c.a = _revealPercent;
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
