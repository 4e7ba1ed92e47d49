/*
 * Base component for objects spawned by friendship skills, exposing their sprite, an optional
 * particle system and callback hooks that other code can attach to. The damage and unit-finding
 * hooks are only declared here. OnCleanUp is raised when the pooled object is recycled, before the
 * base recycle runs.
 */
using System;
using UnityEngine;

public class FriendshipSkillEntity : GameEntity
{
    public ParticleSystem ParticleSys;

    [SerializeField]
    protected tk2dSprite _sprite;
    protected UnitEntity _originator;

    public Action<FriendshipSkillEntity, UnitEntity> FindUnitsInFS;
    public Action<FriendshipSkillEntity, DamageObject, bool> BeforeFSDamageTarget;
    public Action<FriendshipSkillEntity, DamageObject, bool> AfterFSDamageTarget;
    public Action<FriendshipSkillEntity> OnCleanUp;

    /// Sprite when the friendship skill is activating;
    public tk2dSprite Sprite{ get { return _sprite;}}

     /// Create a hit effect for the given damage.
    protected void CreateHitEffect(DamageObject dmgObj)
    {
        SolvaraMonoSingleton<UIToastController>.Instance.CreateHitEffect(dmgObj, 100f);
    }

    /// <summary>
    /// Raises OnCleanUp before the base recycle, so subscribers still see the entity before the
    /// pool takes it back.
    /// </summary>
    public override void OnObjPoolRecycle()
    {
        if(OnCleanUp != null)
        {
            OnCleanUp(this);
        }
        base.OnObjPoolRecycle();
    }
}
