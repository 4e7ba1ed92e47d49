/*
 * Shows a tip that features a random unit from the user's active team: its portrait and name, then
 * one of its active, support or passive skills with level and description. A random start offset
 * makes any non-empty slot a possible pick. When the team has no units, the tip hides itself.
 */
using System;
using UnityEngine;

public class SceneTransitionUnitDetails : SceneTransitionTipsBase
{
    public TMPro.TextMeshPro Title;

    public SpriteRenderer MainUnitSprite;

    public TMPro.TextMeshPro SkillTypeTextmesh;
    public TMPro.TextMeshPro SkillLvlTextmesh;
    public TMPro.TextMeshPro SkillTitleTextmesh;
    public TMPro.TextMeshPro SkillDescriptionTextmesh;

    public override void Initialise()
    {
        var team = SolvaraMonoSingleton<PersistentDataController>.Instance.User
            .GetTeam(SolvaraMonoSingleton<PersistentDataController>.Instance.User.ActiveTeamIndex);

        // The search starts at a random slot and wraps around. For example, length 5 with start 3
        // checks slots 3, 4, 0, 1, 2. An empty team gives Range(0, 0) = 0 and the loop does not
        // run, so the tip is hidden.
        var randomStart = UnityEngine.Random.Range(0, team.Length);

        UserUnitData randomSlotUnit = null;

        for (var i = 0; i < team.Length; i++)
        {
            if (team[(i + randomStart) % team.Length] == null)
                continue;
            
            randomSlotUnit = team[(i + randomStart) % team.Length];
            break;
        }

        if (randomSlotUnit == null)
        {
            gameObject.SetActive(false);
            return;
        }

        var randomUnit = randomSlotUnit.UnitNum;

        Sprite characterSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(randomUnit);

        // When no portrait is found, the prefab's own sprite stays.
        if (characterSprite != null)
            MainUnitSprite.sprite = characterSprite;

        UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(randomUnit);
        Title.text = unitData.Name;

        // The integer Range excludes its maximum, so the result is 0, 1 or 2.
        int displayType = UnityEngine.Random.Range(0, 3); // 0 pSS 1 FS 2 PS

        SetDisplay(displayType, randomSlotUnit, unitData);
    }


    /// <summary>
    /// Type 0 shows the SS skill and type 1 the FS skill, each with its level. Any other value
    /// shows a passive.
    /// </summary>
    void SetDisplay(int displayType, UserUnitData unitToDisplay, UnitData unitData)
    {
        if (displayType == 0)
        {
            SkillTypeTextmesh.text = "ACTIVE SKILL";
            SkillLvlTextmesh.text = unitToDisplay.SSLvl.ToString();

            SkillBase newSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill (SkillType.ss, unitData.SS) as SkillBase;

            SkillTitleTextmesh.text = unitData.SS;
            SkillDescriptionTextmesh.text = newSkill.GetDescription(unitToDisplay.SSLvl);
        }
        else if (displayType == 1)
        {
            SkillTypeTextmesh.text = "SUPPORT SKILL";
            SkillLvlTextmesh.text = unitToDisplay.FSLvl.ToString();

            SkillBase newSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill (SkillType.fs, unitData.FS) as SkillBase;

            SkillTitleTextmesh.text = unitData.FS;
            SkillDescriptionTextmesh.text = newSkill.GetDescription(unitToDisplay.FSLvl);
        }
        else
        {
            // A unit with no usable first passive falls back to type 0 or 1. The recursion goes
            // only one level, because those types never reach this branch.
            if (unitData.Passives == null || unitData.Passives.Length <= 0 || string.IsNullOrEmpty(unitData.Passives[0]))
            {
                displayType = UnityEngine.Random.Range(0, 2);
                SetDisplay(displayType, unitToDisplay, unitData);
				return;
            }
            // Random PS skill
            var randomPs = UnityEngine.Random.Range(0, unitData.Passives.Length);

            SkillTypeTextmesh.text = "PASSIVE SKILL";

            // Levels exist only for the first three passives; a passive at index 3 or above is
            // shown as level 1.
            var psLvl = 1;

            if (randomPs == 0)
            {
                psLvl = unitToDisplay.PS1Lvl;
            }

            else if (randomPs == 1)
            {
                psLvl = unitToDisplay.PS2Lvl;
            }

            else if (randomPs == 2)
            {
                psLvl = unitToDisplay.PS3Lvl;
            }
				
			SkillLvlTextmesh.text = psLvl.ToString();

            SkillBase newSkill = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.ps, unitData.Passives[randomPs]) as SkillBase;

                SkillTitleTextmesh.text = unitData.Passives[randomPs];

                SkillDescriptionTextmesh.text = newSkill.GetDescription(psLvl);
        }
    }
}
