/*
 * Shows a tutorial popup with a title, instruction text and an OK button, and turns off game input
 * from opening until closing. ShowNode activates the one illustration whose array index matches
 * the chosen NodesEnum value.
 */
using TMPro;
using UnityEngine;

public class CoreGameTutorialPanel : StackablePanel<CoreGameTutorialPanel>
{
    #region Serialized Properties (private)
    [SerializeField]
    private TextMeshPro _titleTextMesh;

    [SerializeField]
    private TextMeshPro _instructionTextMesh;

    [SerializeField]
    private tk2dUIItem _okBtn;

    [SerializeField]
    private GameObject[] _nodes;
    #endregion

    #region Private Variables (Internal)
    private bool _isInitialised;
    #endregion

    #region Public Variables
    [System.NonSerialized]
    public bool AnimateOutOnOkPressed = true;
    #endregion

    #region Properties (Public, NotSerialized)
    public TextMeshPro TitleTextMesh { get { return _titleTextMesh; } }
    public TextMeshPro InstructionTextMesh { get { return _instructionTextMesh; } }
    public tk2dUIItem OkBtn { get { return _okBtn; } }
    #endregion

    #region Public Methods
    public override void AnimateIn(float offset = 0.0f)
    {
        base.AnimateIn(offset);

        if (!_isInitialised)
        {
            _isInitialised = true;
            _okBtn.OnClick += () => { if (AnimateOutOnOkPressed) { AnimateOut(true); } };
        }

        // Input stays disabled until AnimateOut turns it back on.
        CoreGameInputController.Instance.EnableUserInput = false;
    }

    public override void AnimateOut(bool setInactive)
    {
        base.AnimateOut(setInactive);
        CoreGameInputController.Instance.EnableUserInput = true;
    }

    /// <summary>
    /// Activates _nodes[(int)node] and deactivates the rest, skipping nulls; PierceShot (3) shows
    /// only _nodes[3].
    /// </summary>
    public void ShowNode(NodesEnum node)
    {
        for (int i = 0; i < _nodes.Length; i++)
        {
            if (_nodes[i] != null)
            {
                _nodes[i].gameObject.SetActive((int)node == i);
            }
        }
    }
    #endregion

    #region Types
    /// <summary>
    /// The declaration order of these values must match the order of _nodes.
    /// </summary>
    public enum NodesEnum
    {
        HowToShoot,
        BonusOnWalls,
        FriendSkill,
        PierceShot,
        Weakness,
        ActiveSkill,
        Capture
    }
    #endregion
}
