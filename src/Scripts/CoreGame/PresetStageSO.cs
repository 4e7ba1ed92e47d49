using UnityEngine;

/// <summary>
/// A stage and team set up in the editor (the demo game: "tutorial/demoStageSetup").
/// </summary>
public class PresetStageSO : ScriptableObject {
    public StageData StageData;
    public UserUnitData[] UserUnits;
}
