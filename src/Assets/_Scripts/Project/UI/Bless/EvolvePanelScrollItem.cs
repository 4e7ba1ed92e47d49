/*
 * Holds the stats pane for one evolved-form row and exposes it read-only to EvolvePanel.
 */
using UnityEngine;
public class EvolvePanelScrollItem : SolvaraMonoBehaviour
{
    #region Inspector variables
    
    [SerializeField]
    private UnitStatsPane _evolvedUnitStats;
    
    #endregion

    #region Properties

    public UnitStatsPane EvolvedUnitStats
    {
        get { return _evolvedUnitStats; }
    }

    #endregion
}
