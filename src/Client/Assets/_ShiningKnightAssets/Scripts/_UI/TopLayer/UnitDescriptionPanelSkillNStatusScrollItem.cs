/*
 * Fills one row of the unit description list. The typed UpdateUI overloads turn a skill name, a
 * skill object or a status into five strings. They all pass these to the five-string overload,
 * which sets the texts and sizes the background to fit the description. Only the skill-name
 * overload can return false, when the skill does not load, which lets callers hide the row and
 * reuse it.
 */
using System;
using UnityEngine;

public class UnitDescriptionPanelSkillNStatusScrollItem : SolvaraMonoBehaviour
{
    [SerializeField]
    private tk2dSlicedSprite    _background;
    [SerializeField]
    private TMPro.TextMeshPro   _skillTypeTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _skillNameTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _durationOrSkillLevelTitleTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _durationOrSkillLevelTextMesh;
    [SerializeField]
    private TMPro.TextMeshPro   _descriptionTextMesh;

    public tk2dSlicedSprite     Background { get { return _background; } }
    
    public bool UpdateUI(SkillType skillType, string skillName, int lvl, bool isCreep = false)
    {
        var skill               = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(skillType, skillName) as SkillBase;
        // The Unity object bool check treats both a null result and a failed SkillBase cast as a
        // failed load.
        if (!skill)
        {
            return false;
        }

        // A skill type other than the three listed leaves the label empty.
        var skillTypeString     = string.Empty;
        if (skillType == SkillType.ss)
        {
            skillTypeString     = "ACTIVE SKILL";
        }
        else if (skillType == SkillType.fs)
        {
            skillTypeString     = "SUPPORT SKILL";
        }
        else if (skillType == SkillType.ps)
        {
            skillTypeString     = "PASSIVE SKILL";
        }
        
        return UpdateUI(skillTypeString, skill, lvl, isCreep);
    }
    
    public bool UpdateUI(string skillType, SkillBase skill, int lvl, bool isCreep = false)
    {
        if (skill)
        {
            var specialSkill        = skill as SpecialSkillBase;
            String fullDescription;
            // For non-creep special skills the cooldown is appended, as in "... (CD: 4)". A null
            // skill falls through with empty texts and the title "LV" instead of "Lv".
            if (specialSkill && isCreep == false)
            {
                fullDescription     = skill.GetDescription(lvl, isCreep) + " (CD: " + specialSkill.Cooldown + ")";
            }
            else
            {
                fullDescription     = skill.GetDescription(lvl, isCreep);
            }
            return UpdateUI(skillType, skill.name, fullDescription, "Lv", lvl.ToString());
        }

        return UpdateUI(skillType, string.Empty, string.Empty, "LV", lvl.ToString());
    }
    
    public bool UpdateUI(string skillType, SkillBase skill, int lvl, int cooldown, bool isCreep = false)
    {
        if (skill)
        {
            // This overload shows the cooldown under "TURN" instead of the skill level.
            return UpdateUI(skillType, skill.name, skill.GetDescription(lvl, isCreep), "TURN", cooldown.ToString());
        }

        return UpdateUI(skillType, string.Empty, string.Empty, "TURN", cooldown.ToString());
    }
    
    public bool UpdateUI(StatusData status)
    {
        var remainingLabel      = string.Empty;
        // A negative Remaining is shown as "INF", while 0 is shown as "0".
        if (status.Remaining >= 0)
        {
            remainingLabel      = status.Remaining.ToString();
        }
        else
        {
            remainingLabel      = "INF";
        }
        // The label is the buff type in upper case, with "STATUS" on a second line.
        return UpdateUI(status.BuffType.ToString().ToUpper() + "\nSTATUS", status.Name, status.Description, "TURN", remainingLabel);
    }

    public bool UpdateUI(string skillTypeName, string skillName, string description, string levelTitle, string levelValue)
    {
        _skillTypeTextMesh.text         = skillTypeName;
        _skillNameTextMesh.text         = skillName;
        _durationOrSkillLevelTitleTextMesh.text    = levelTitle;
        _durationOrSkillLevelTextMesh.text          = levelValue;
        _descriptionTextMesh.text       = description;
        // Forces a mesh rebuild so the description's bounds reflect the new text before it is
        // measured.
        _descriptionTextMesh.ForceMeshUpdate();
        
        var dimen                       = _background.dimensions;
        // The row height is 85 plus the description height; for example, text 120 high gives 205.
        // Callers stack rows using Background.dimensions.y.
        dimen.y                         = (85f + _descriptionTextMesh.bounds.size.y);
        _background.dimensions          = dimen;

        return true;
    }
}
