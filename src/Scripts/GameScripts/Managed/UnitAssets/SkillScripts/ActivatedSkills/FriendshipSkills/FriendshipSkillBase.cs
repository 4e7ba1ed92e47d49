/*
 * Friendship-skill base holding a projectile-init callback and an activation sound. Activate is
 * empty, and the creep delay defaults to 0.67 unless overridden.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class FriendshipSkillBase : ActivatedSkillBase
{
  public Action<FriendshipSkillEntity> OnInitialiseFSProjectile;
  public AudioClip ActivateSkillSfx;

  public virtual float CreepNextAttackInSameTurnTimeDelay
  {
    get
    {
      return 0.67f;
    }
  }

  public override void Activate()
  {
  }
}
