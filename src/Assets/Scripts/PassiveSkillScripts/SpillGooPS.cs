/*
 * Lays a level-dependent line of goo puddles around the unit at the start of play. Enemies
 * stepping in take PS damage based on the unit's ATK and get a speed slow that does not stack.
 * Init queues a coroutine on the fixed-update controller, which waits out half the background
 * tween unless a saved game is loading. It then places each puddle from the drop pattern and wires
 * up the puddle's trigger callbacks. _objsInGoo is shared by all puddles, so an enemy is handled
 * once per entry until a puddle reports it leaving.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SpillGooPS : PassiveSkillBase
{
    public float PercentOfAtk;
    public GooEntity GooPrefab;
    public AudioClip GetHitSfx;

    public float PercentOfSlow;

    /// <summary>
    /// Enemies currently standing in any puddle. The list is shared by all puddles, so overlapping
    /// puddles affect a unit only once.
    /// </summary>
    List<UnitEntity> _objsInGoo = new List<UnitEntity>(6);


    /// <summary>
    /// Half the gap between neighbouring puddles. Each pattern step past the first moves a puddle 2
    /// × 50 = 100 farther out.
    /// </summary>
    static float _gooSpacingRadius = 50f;

    /// <summary>
    /// Goo drop directions per skill level, in multiples of the goo spacing,
    /// offset by the unit's radius.
    /// </summary>
    static readonly Vector2[][] _gooDropPattern = new[]
    {
		//size 1
		new [] { new Vector2(0, 1) },
		new [] { new Vector2(1, 0) },
		new [] { new Vector2(0, -1) },
		new [] { new Vector2(-1, 0) },

        //size 2
        new [] { new Vector2(0, 1), new Vector2(0,2) },
		new [] { new Vector2(1, 0), new Vector2(2,0) },
		new [] { new Vector2(0, -1), new Vector2(0,-2) },
		new [] { new Vector2(-1, 0), new Vector2(-2,0) },

        //size 3
        new [] { new Vector2(0, 1), new Vector2(0,2), new Vector2(0, 3) },
		new [] { new Vector2(1, 0), new Vector2(2,0), new Vector2(3, 0) },
		new [] { new Vector2(0, -1), new Vector2(0,-2), new Vector2(0, -3) },
		new [] { new Vector2(-1, 0), new Vector2(-2,0), new Vector2(-3, 0) },
  	};

    public override string GetDescription(int skillLvl, bool creepVersion = false)
    {
        // Percentages are shown multiplied by 100, so a PercentOfSlow of 0.25 appears as "25".
        return "Drops puddle(s) of goo onto the field that slows enemies' speed by " + (PercentOfSlow * 100).ToString("0.##") + "% and deal " + (PercentOfAtk * 100).ToString("0.##") + "% of ATK as damage when tread over. Slow effects by Goo do not stack.";
    }

    public override void Init(UnitEntity unitEntity, int skillLvl) 
    {
        base.Init(unitEntity, skillLvl);

        // The loading flag is read now and passed in, so a restored game places the goo without
        // the entrance delay.
        SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(LayGooEnumerator(CoreGameManager.IsLoadingSavedGame));
    }

    IEnumerator LayGooEnumerator(bool skipDelay)
    {
        if (!skipDelay)
        {
            float t = 0;
            // Counts fixed time steps until half of the background tween has passed.
            while (t <= GameField.BgTweenDuration * 0.5f)
            {
                yield return null;
                t += Time.fixedDeltaTime;
            }
        }

        // Clamping keeps the level a valid pattern index from 1 to 12, and writes the clamped
        // value back into _skillLvl. Level 5, for instance, uses the fifth entry: two puddles
        // upward.
        _skillLvl = Mathf.Clamp(_skillLvl, 1, _gooDropPattern.Length);

        Vector2[] gooPattern = _gooDropPattern[_skillLvl - 1];
        for (int i = 0; i < gooPattern.Length; i++)
        {
            // Each axis places the first step just outside the unit, at Radius plus the spacing
            // radius (15 less on y), and each further step 100 beyond that. A zero component
            // zeroes both terms even though Mathf.Sign(0) is 1. Example with Radius 40: (0,2)
            // gives x = 0 and y = 100 + 75 = 175.
            Vector3 offset = new Vector3(Mathf.Sign(gooPattern[i].x) * Mathf.Max(0, Mathf.Abs(gooPattern[i].x) - 1) * _gooSpacingRadius * 2
                + Mathf.Sign(gooPattern[i].x) * Mathf.Clamp01(Mathf.Abs(gooPattern[i].x)) * (_unitEntity.Radius + _gooSpacingRadius),
                Mathf.Sign(gooPattern[i].y) * Mathf.Max(0, Mathf.Abs(gooPattern[i].y) - 1) * _gooSpacingRadius * 2
                + Mathf.Sign(gooPattern[i].y) * Mathf.Clamp01(Mathf.Abs(gooPattern[i].y)) * (_unitEntity.Radius + _gooSpacingRadius - 15), 0);

            // Sideways puddles are lowered by a quarter of the radius and vertical ones by 10, so
            // the (0,2) example ends at y 165.
            if (offset.x != 0)
            {
                offset.y -= (_unitEntity.Radius / 4);
            }
            else
            {
                offset.y -= 10;
            }
            Vector3 pos = _unitEntity.transform.position;
            GooEntity goo = Object.Instantiate(GooPrefab, pos + offset, Quaternion.identity) as GooEntity;
            // The puddle is parented beside the unit while Init runs, then moved under the unit
            // itself at the end of the loop.
            goo.transform.parent = _unitEntity.transform.parent;
            goo.Init(_unitEntity);
            goo.TriggerEnterAction += col =>
            {
                UnitEntity entityUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(col);
                // Ignores colliders that have no unit, units on the owner's team, and hits after
                // the owning unit is gone.
                if (!_unitEntity || entityUnit == null || entityUnit.TeamIndex == _unitEntity.TeamIndex) { return; }
                if (_objsInGoo.Contains(entityUnit)) { return; }
                _objsInGoo.Add(entityUnit);
                
                // No damage or slow is applied while the active team index is 0 or lower. The unit
                // was already recorded above, so it is not hit until it leaves and enters again.
                if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx <= 0)
                {
                    return;
                }
                // PercentOfAtk is passed as the damage factor with type PS, which ReflectDamagePS
                // never reflects.
                DamageObject dmgObj = _unitEntity.CreateDamageObj(entityUnit, entityUnit.transform.position, PercentOfAtk, DamageType.PS);
                _unitEntity.DealDamageToTargetInDmgObj(dmgObj);
                tk2dUIAudioManager.Instance.Play(GetHitSfx);

                if (PercentOfSlow > 0)
                {

                    // The existing slow is found by this skill's name and reset rather than a new
                    // one added, which keeps goo slows from stacking.
                    SpeedBoostStatus sd = entityUnit.StatusControl.Find<SpeedBoostStatus>(name);

                    if (sd != null)
                    {
                        sd.ResetValue(-PercentOfSlow);
                        // Remaining is set to 5 on both paths, so re-entering restarts the 5-turn
                        // count.
                        sd.Remaining = 5;
                    }
                    else
                    {
                        sd = new SpeedBoostStatus();
                        sd.Name = name;
                        sd.AddedSPDMult = -PercentOfSlow;
                        sd.Duration = 5;

                        sd.Remaining = 5;
                        entityUnit.StatusControl.Add(sd, _unitEntity);
                    }

                    // The moving active unit also has its current velocity scaled at once: a
                    // PercentOfSlow of 0.3 leaves it at 70%.
                    if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == entityUnit)
                    {
                        entityUnit.SetVelocityMultBasedOnCur(1f - PercentOfSlow);
                    }

                    SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(dmgObj.WorldPos, "GOO", SolvaraColor.ElementColor1[(int)_unitEntity.AssignedUnitData.Elem], SolvaraColor.ElementColor2[(int)_unitEntity.AssignedUnitData.Elem], 0.7f);

                }
            };
            goo.TriggerExitAction += col =>
            {
                var entityUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.GetColliderEntityUnit(col);
                // Leaving any puddle removes the unit from the list, so it can be affected again
                // on its next entry.
                _objsInGoo.Remove(entityUnit);
            };

            Vector3 spritePos  = goo.Sprite.transform.localPosition;
            // Sprite depth shifts by 0.1 for each puddle past the first along y, so (0,3) adds 0.2
            // and (0,-3) subtracts 0.2. Horizontal puddles and first puddles stay at the
            // ground-deposit depth.
            spritePos.z = LayerGuide.GROUND_DEPOSITS_Z_POS + Mathf.Sign(gooPattern[i].y) * Mathf.Max(0, Mathf.Abs(gooPattern[i].y) - 1) * 0.1f;

            goo.Sprite.transform.localPosition = spritePos;
            goo.transform.parent = _unitEntity.transform;

            // pos still holds the unit's position. Only its z is matched to the sprite's, so the
            // position tween does not change depth.
            pos.z = goo.Sprite.transform.position.z;
            // Both tweens run from the given values to the current ones, so over 0.3 seconds the
            // puddle grows from half size and slides out from the unit.
            Go.from(goo.Sprite.transform, 0.3f, new TweenConfig().scale(0.5f).setEaseType(EaseType.QuintOut));
            Go.from(goo.Sprite.transform, 0.3f, new TweenConfig().position(pos).setEaseType(EaseType.CubicOut));
        }
    }
}
