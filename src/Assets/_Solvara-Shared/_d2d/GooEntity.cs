/*
 * Element-tinted puddle that lasts as long as its originator. Init colours the sprite and
 * particles and subscribes to the originator's OnRemoveFromGame. HandleOnDeath unsubscribes, fades
 * the sprite out over 0.5 seconds and recycles the object after the same delay. Trigger events are
 * passed on to TriggerEnterAction and TriggerExitAction, which callers assign to decide what the
 * goo does.
 */
using UnityEngine;

public class GooEntity : FriendshipSkillEntity
{
    public System.Action<Collider> TriggerEnterAction;
    public System.Action<Collider> TriggerExitAction;

    public virtual void Init(UnitEntity originator)
    {
        _originator = originator;

        Sprite.color = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(_originator.AssignedUnitData.Elem);
        if (ParticleSys != null)
        {
            ParticleSys.startColor = Sprite.color;
            ParticleSys.Play();
        }

        _originator.OnRemoveFromGame += HandleOnDeath;
    }

    void HandleOnDeath(UnitEntity unit)
    {
        _originator.OnRemoveFromGame -= HandleOnDeath;
        Color nc = Sprite.color;
        nc.a = 0;

        if (ParticleSys != null)
        {
            ParticleSys.Stop();
        }
        Go.to(Sprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(nc)).setEaseType(EaseType.QuadOut));
        ObjectPoolManager.RecycleToPool(gameObject, 0.5f);
    }


    void OnTriggerEnter(Collider other)
    {
        // Enter events are dropped until the physics-ignore frame has passed, and while the
        // originator has no hit points left.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.PhysicsIgnoreFrame >= SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.FrameCount)
        {
            return;
        }

        if (_originator && _originator.CurHp <= 0)
        {
            return;
        }
        if (TriggerEnterAction != null)
        {
            TriggerEnterAction(other);
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Exit events are dropped only on the exact ignore frame, compared against Unity's frame
        // count.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.PhysicsIgnoreFrame == UnityEngine.Time.frameCount)
        {
            return;
        }

        if (TriggerExitAction != null)
        {
            TriggerExitAction(other);
        }
    }
}
