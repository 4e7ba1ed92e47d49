/*
 * Makes the unit hop, then stuns every opposing unit. The queued enumerator plays a 0.3 s tween
 * flow: the sprite goes up 120 and back while the shadow shrinks to 0.8 and back. It then waits
 * out the hop, shakes the field and plays a pooled shockwave tinted with the unit's element
 * colour. Last, it adds or refreshes a StunStatus on each enemy. IsActive follows _isActive, which
 * the enumerator sets at its start and clears at its end.
 */
using UnityEngine;
using System.Collections;

public class ShockwaveFS : FriendshipSkillBase
{
    bool _isActive;

    public int TurnDuration;

    public ParticleAnimationEffect ShockwaveEffect;
        
    public override string GetDescription (int skillLvl, bool creepVersion = false)
    {
        return "Stuns all enemies for " + TurnDuration + (TurnDuration > 1 ? " turns." : " turn.");
    }

    public override bool IsActive
    {
        get { return _isActive; }
    }

    public override void Init (UnitEntity unitEntity, int skillLvl)
    {
        base.Init (unitEntity, skillLvl);
        // Warms a pool of one shockwave effect.
        ObjectPoolManager.CreatePool (ShockwaveEffect.gameObject, 1);
    }

    public override void Activate ()
    {
        CoreGameFixedUpdateController.Instance.AddFixedEnumerator(ActivateEnumerator());
    }

    IEnumerator ActivateEnumerator()
    {
        // Set inside the enumerator, so IsActive reads false between Activate and the first step
        // of the enumerator.
        _isActive = true;

        Transform unitSprite = _unitEntity.SpriteParentTransform;
        Transform unitShadow = _unitEntity.ShadowTransform;

        // Both pairs run back to back: up or shrink from 0 s to 0.15 s, then down or restore from
        // 0.15 s to 0.3 s.
        TweenFlow flow = new TweenFlow();
        flow.insert(0, Go.to(unitSprite, 0.15f, new TweenConfig().position(new Vector3(0, 120, 0), true).setEaseType(EaseType.QuadIn)));
        flow.insert(0.15f, Go.to(unitSprite, 0.15f, new TweenConfig().position(new Vector3(0, -120, 0), true).setEaseType(EaseType.QuadIn)));
        flow.insert(0, Go.to(unitShadow, 0.15f, new TweenConfig().scale(new Vector3(0.8f, 0.8f, 1f), false).setEaseType(EaseType.QuadIn)));
        flow.insert(0.15f, Go.to(unitShadow, 0.15f, new TweenConfig().scale(Vector3.one, false).setEaseType(EaseType.QuadIn)));
        flow.play();

        // Waits out the 0.3 s hop, one fixed step per yield, before the impact.
        for (float t = 0; t <= 0.3f; t += Time.fixedDeltaTime)
        {
            yield return null;
        }
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25);

        ParticleAnimationEffect psEffect = (ObjectPoolManager.InstantiateGO(ShockwaveEffect.gameObject)).GetComponent<ParticleAnimationEffect>();    
        psEffect.transform.parent = _unitEntity.transform;

        Color c = SolvaraColor.GetElementColor1(_unitEntity.AssignedUnitData.Elem);
        // The element colour is drawn at 40% opacity.
        c.a = 0.4f;
        psEffect.ParticleSys.startColor = c;

        psEffect.transform.localPosition = new Vector3(0, 0, -1f);
        psEffect.Activate();

        UnitEntity[] enemyUnits = CoreGameManager.Instance.GetUnitsFromTeam(CoreGameManager.Instance.GetOpposingTeamIdx (_unitEntity.TeamIndex));
        for (int i = 0; i < enemyUnits.Length; i++)
        {
            if (enemyUnits [i] == null)
            {
                continue;
            }
            // The lookup is filtered by this skill's name and this unit. A match gets its duration
            // and remaining turns reset; otherwise a new stun is added.
            StunStatus status = enemyUnits [i].StatusControl.Find <StunStatus> (name, _unitEntity);
            if (status == null)
            {
                status = new StunStatus ();
                status.Name = name;
                status.Duration = TurnDuration;
                enemyUnits [i].StatusControl.Add (status, _unitEntity);
            }
            else
            {
                status.Duration = TurnDuration;
                status.Remaining = TurnDuration;
            }
        }

        _isActive = false;
    }
}
