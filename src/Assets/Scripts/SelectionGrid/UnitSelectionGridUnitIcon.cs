/*
 * Makes a grid icon open the unit description panel when pressed and held. Setting
 * AssociatedPlayerUnitData subscribes the two handlers to UIItem. HandleOnDown records when and
 * where the press began. HandleOnDownAndHold, raised while the press continues, cancels the hold
 * if the touch leaves this item or drifts too far, and opens the panel once the hold outlasts
 * GameGlobals.PressAndHoldDuration.
 */
using UnityEngine;

public class UnitSelectionGridUnitIcon : MonoBehaviour
{
    /// <summary>
    /// Static, so every icon shares one pending hold; a new press on any icon overwrites the start
    /// position of the previous one.
    /// </summary>
    private static Vector2 _startHoldPosition;
    
    public tk2dUIItem UIItem;
    public tk2dSprite Icon;
    public tk2dSprite IconOverlay;
    public TMPro.TextMeshPro CenterTextMesh;
    public TMPro.TextMeshPro LowerTextMesh;

    private UserUnitData _associatedData;
    private bool _assignedBefore;
    private bool _disableUnitDescription;
    /// <summary>
    /// PositiveInfinity marks "no hold in progress": the elapsed time is then negative infinity, so
    /// the duration check can never pass.
    /// </summary>
    private static float _startOfHoldTime = float.PositiveInfinity;

    public bool DisableUnitDescription
    {
        get { return _disableUnitDescription; }
        set { _disableUnitDescription = value; }
    }

    public UserUnitData AssociatedPlayerUnitData
    {
        get
        {
            return _associatedData;
        }
        set
        {
            _associatedData = value;
            // Subscribes only on the first assignment, so reassigning data does not attach the
            // handlers again and run them twice per event.
            if (!_assignedBefore)
            {
                _assignedBefore = true;
                UIItem.OnDown += HandleOnDown;
                UIItem.OnDownAndHold += HandleOnDownAndHold;
            }
        }
    }

    private void HandleOnDown()
    {
        if (_associatedData == null || DisableUnitDescription)
            return;

        _startOfHoldTime = Time.realtimeSinceStartup;
        _startHoldPosition = tk2dUIManager.Instance.ResultTouch.position;
    }

    private void HandleOnDownAndHold()
    {
        if (_associatedData == null || DisableUnitDescription)
            return;

        // Cancelling the hold here means that sliding off and back onto the icon does not resume
        // the old timer.
        if (tk2dUIManager.Instance.HitUIItem == null || tk2dUIManager.Instance.HitUIItem != UIItem)
        {
            _startOfHoldTime = float.PositiveInfinity;
            return;
        }

        //  Check if we moved too far from the touch location!
        if ((tk2dUIManager.Instance.ResultTouch.position - _startHoldPosition).sqrMagnitude > 10 * 10)
        {
            _startOfHoldTime = float.PositiveInfinity;
            return;
        }

        if (Time.realtimeSinceStartup - _startOfHoldTime > GameGlobals.PressAndHoldDuration)
        {
            // The back button returns to whichever panel was showing when the hold completed.
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = NonStackablePanelCurrentDisplay.CurrentDisplayedPanel;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = _associatedData;
            SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);

            // Resetting here opens the panel once per hold instead of on every later down-and-hold
            // event.
            _startOfHoldTime = float.PositiveInfinity;
        }
    }
}
