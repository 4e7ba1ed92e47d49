/*
 * Fills a unit stats pane's icon and text fields. There are three sources: static unit data with a
 * level, a live UnitEntity, or an unknown placeholder. UpdateUIWithAddition converts the user's
 * total exp into a level and in-level exp, optionally previewing extra exp. It folds bless bonuses
 * and the extra stat deltas into flat additions, hands them to UpdateUI, and tints each stat by
 * the sign of its delta. UpdateUI computes each stat from base plus per-level gain, scales it by
 * an attribute-type multiplier, and shows progress toward the next level. The UnitEntity overload
 * shows the entity's totals, coloured against its base values.
 */
using TMPro;
using UnityEngine;

public class UnitStatsPane : SolvaraMonoBehaviour
{
    [SerializeField] tk2dSprite IconSprite;

    public TextMeshPro LevelTextMesh;

    public TextMeshPro LoreTextMesh;

    [SerializeField] TextMeshPro CostTextMesh;
    [SerializeField] TextMeshPro HpTextMesh;
    [SerializeField] TextMeshPro AtkTextMesh;
    [SerializeField] TextMeshPro RecTextMesh;
    [SerializeField] TextMeshPro SpdTextMesh;

    [SerializeField] GameObject _expRootNode;
    [SerializeField] tk2dUIProgressBar ExpProgressBar;
    [SerializeField] TextMeshPro ExpToLvlTextMesh;

    [SerializeField] tk2dSlicedSprite _backgroundSlicedSprite;

    public tk2dSlicedSprite BackgroundSlicedSprite { get { return _backgroundSlicedSprite; } }

    public GameObject ExpRootNode { get { return _expRootNode; } }

    public void UpdateUIWithAddition(UnitData unitGameData, UserUnitData userUnitData, int additionalExp = 0, float addHp = 0, float addAtk = 0, float addSpd = 0, float addRec = 0)
    {
        //  Calculate level and exp
        int level = 0, curExp = 0;
        // Level and in-level exp come back through the ref arguments, derived from total exp via
        // ExpCurve and capped at MaxLvl.
        UserUnitData.CalculateCurLvlAndExp(userUnitData.Exp, unitGameData.ExpCurve, unitGameData.MaxLvl, ref level, ref curExp);

        // Preview path: stats are shown at the level reached after adding additionalExp. The level
        // text turns green only when that crosses a level boundary.
        if (additionalExp > 0)
        {
            int levelWithAddition = 0, curExpWithAddition = 0;
            UserUnitData.CalculateCurLvlAndExp(userUnitData.Exp + additionalExp, unitGameData.ExpCurve, unitGameData.MaxLvl, ref levelWithAddition, ref curExpWithAddition);

            // Each flat addition is the bless count times its multiplier plus the caller's delta,
            // floored. For example, HpBless 3 with HPBlessMult 2.5 and addHp 0 gives floor(7.5) =
            // 7.
            UpdateUI(unitGameData,
                userUnitData.AttrType, levelWithAddition, curExpWithAddition, 
                Mathf.FloorToInt(userUnitData.HpBless * unitGameData.HPBlessMult + addHp), 
                Mathf.FloorToInt(userUnitData.AtkBless * unitGameData.AtkBlessMult + addAtk), 
                Mathf.FloorToInt(userUnitData.SpdBless * unitGameData.SpdBlessMult + addSpd), 
                Mathf.FloorToInt(userUnitData.RecBless * unitGameData.RecBlessMult + addRec));

            LevelTextMesh.color = levelWithAddition > level ? SolvaraColor.Green : Color.white;
        }
        else
        {
            UpdateUI(unitGameData, userUnitData.AttrType, level, curExp,
                Mathf.FloorToInt(userUnitData.HpBless * unitGameData.HPBlessMult + addHp),
                Mathf.FloorToInt(userUnitData.AtkBless * unitGameData.AtkBlessMult + addAtk),
                Mathf.FloorToInt(userUnitData.SpdBless * unitGameData.SpdBlessMult + addSpd),
                Mathf.FloorToInt(userUnitData.RecBless * unitGameData.RecBlessMult + addRec));

            LevelTextMesh.color = Color.white;
        }

        // Colour depends only on the caller's delta, not the bless part, so a bless bonus alone
        // leaves the value white.
        HpTextMesh.color = addHp == 0f ? Color.white : (addHp > 0f ? SolvaraColor.Green : SolvaraColor.Red);
        AtkTextMesh.color = addAtk == 0f ? Color.white : (addAtk > 0f ? SolvaraColor.Green : SolvaraColor.Red);
        SpdTextMesh.color = addSpd == 0f ? Color.white : (addSpd > 0f ? SolvaraColor.Green : SolvaraColor.Red);
        RecTextMesh.color = addRec == 0f ? Color.white : (addRec > 0f ? SolvaraColor.Green : SolvaraColor.Red);
    }

    public void UpdateUI(UnitData unitGameData, AttributeTypeEnum attrType, int curLevel, int curLvlExp, int addHp = 0, int addAtk = 0, int addSpd = 0, int addRec = 0)
    {
        //  The unit icon asset name should matches its game id so we can just construct the name by ourselves.
        tk2dSpriteCollectionData iconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitGameData.Id);
        if (IconSprite != null)
        {
            IconSprite.SetSprite(iconSprite, unitGameData.Id.ToString());
        }

        if (LoreTextMesh != null)
        {
            LoreTextMesh.text = LoreTextMesh != null ? unitGameData.Lore : string.Empty;
        }

        //  Data 
        if (LevelTextMesh != null)
        {
            LevelTextMesh.text = curLevel + "/" + unitGameData.MaxLvl;
        }

        if (CostTextMesh != null)
        {
            CostTextMesh.text = unitGameData.Cost.ToString();
        }

        // Level 1 gives the base value alone. For example, HPBase 100, HPGain 10, level 5,
        // multiplier 1.1 and addHp 7 give (100 + 40) * 1.1 + 7 = 161.
        int hp = Mathf.FloorToInt((unitGameData.HPBase + unitGameData.HPGain * (curLevel - 1)) * 
            UserUnitData.GetAttrTypeMultiplier(AttributeEnum.HP, attrType) + addHp);
        HpTextMesh.text = hp.ToString();
        
        int atk = Mathf.FloorToInt((unitGameData.AtkBase + unitGameData.AtkGain * (curLevel - 1)) * 
            UserUnitData.GetAttrTypeMultiplier(AttributeEnum.ATK, attrType) + addAtk);
        AtkTextMesh.text = atk.ToString();

        int spd = Mathf.FloorToInt((unitGameData.SpdBase + unitGameData.SpdGain * (curLevel - 1)) * 
            UserUnitData.GetAttrTypeMultiplier(AttributeEnum.SPD, attrType) + addSpd);
        SpdTextMesh.text = spd.ToString();

        int rec = Mathf.FloorToInt((unitGameData.RecBase + unitGameData.RecGain * (curLevel - 1)) * 
            UserUnitData.GetAttrTypeMultiplier(AttributeEnum.REC, attrType) + addRec);
        RecTextMesh.text = rec.ToString();

        if (ExpProgressBar != null || ExpToLvlTextMesh != null)
        {   
            // Below max level the bar shows the fraction of the requirement, e.g. 30 of 120 gives
            // 0.25. At max level it is drawn full and the text shows the requirement over itself.
            if (curLevel < unitGameData.MaxLvl)
            {
                //  Now show exp to next level
                int toNextLvl = UserUnitData.ExpRequiredToReachNextLevel(curLevel, unitGameData.ExpCurve);
                ExpToLvlTextMesh.text = curLvlExp + "/" + toNextLvl;
                ExpProgressBar.Value = (float)curLvlExp / toNextLvl;
            } else {
            
                int toNextLvl = UserUnitData.ExpRequiredToReachNextLevel(curLevel, unitGameData.ExpCurve);
                ExpToLvlTextMesh.text = toNextLvl + "/" + toNextLvl;
                ExpProgressBar.Value = 1f;
            }
        }
    }

    public void UpdateUIUnknown(UnitData unitGameData)
    {
        // The placeholder takes its sprite from unit 1's collection, using the sprite named
        // "unknown". Every stat shows "???".
        tk2dSpriteCollectionData iconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
        IconSprite.SetSprite(iconSprite, "unknown");
        CostTextMesh.text = HpTextMesh.text = RecTextMesh.text = SpdTextMesh.text = AtkTextMesh.text = "???";

        //  For now we only have and show the max level.
        LevelTextMesh.text = "1/" + unitGameData.MaxLvl;
    }

    public void UpdateUI(UnitEntity unitEntity)
    {
        tk2dSpriteCollectionData iconSprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitEntity.AssignedUnitData.Id);
        IconSprite.SetSprite(iconSprite, unitEntity.AssignedUnitData.Id.ToString());

        // Mathf.Max keeps the denominator from falling below the current level: level 12 with
        // MaxLvl 10 shows "12/12".
        LevelTextMesh.text = unitEntity.Level.ToString() + "/" + Mathf.Max(unitEntity.Level, unitEntity.AssignedUnitData.MaxLvl);
        CostTextMesh.text = unitEntity.AssignedUnitData.Cost.ToString();

        // Each stat shows the entity's total. It is white when the total equals the matching
        // U-prefixed value, green when above it, and red when below.
        HpTextMesh.text = unitEntity.TotMing.ToString();
        if (unitEntity.TotMing == unitEntity.UMing) HpTextMesh.color = Color.white;
        else if (unitEntity.TotMing > unitEntity.UMing) HpTextMesh.color = SolvaraColor.Green;
        else HpTextMesh.color = SolvaraColor.Red;

        AtkTextMesh.text = unitEntity.TotGongJi.ToString();
        if (unitEntity.TotGongJi == unitEntity.UGongJi) AtkTextMesh.color = Color.white;
        else if (unitEntity.TotGongJi > unitEntity.UGongJi) AtkTextMesh.color = SolvaraColor.Green;
        else AtkTextMesh.color = SolvaraColor.Red;

        RecTextMesh.text = unitEntity.TotHuiFu.ToString();
        if (unitEntity.TotHuiFu == unitEntity.UHuiFu) RecTextMesh.color = Color.white;
        else if (unitEntity.TotHuiFu > unitEntity.UHuiFu) RecTextMesh.color = SolvaraColor.Green;
        else RecTextMesh.color = SolvaraColor.Red;

        SpdTextMesh.text = unitEntity.TotSuDu.ToString();
        if (unitEntity.TotSuDu == unitEntity.USuDu) SpdTextMesh.color = Color.white;
        else if (unitEntity.TotSuDu > unitEntity.USuDu) SpdTextMesh.color = SolvaraColor.Green;
        else SpdTextMesh.color = SolvaraColor.Red;
    }
}
