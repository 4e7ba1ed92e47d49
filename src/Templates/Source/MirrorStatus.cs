/*
 * Reflects negative statuses that land on the affected unit back onto the unit that applied them.
 * Initialise subscribes HandleAfterAddingStatus to the unit's status-added event. That handler
 * rolls a seeded random value against ReflectChance and queues ActivateFixedCoroutine on the
 * fixed-update controller. The coroutine copies the status and skips if the originator already
 * holds one of that name from this unit. Otherwise it sends an aura effect to the originator,
 * waits out the tween in fixed steps, then adds the copy to the originator; _effect is shared
 * between it and IsActive.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class MirrorStatus : StatusData
{
    /// <summary>
    /// Compared against a roll from Range(0, 1). Values of 1 or more show the wording without a
    /// percentage; 0.25 reflects when the roll is below 0.25.
    /// </summary>
    public float ReflectChance = 1.0f;

    [JsonIgnore]
    private UnitEntitySSAuraAnimationEffect _prefab;
    [JsonIgnore]
    private UnitEntitySSAuraAnimationEffect _effect;
    [JsonIgnore]
    private UnityRandom _random;

    public override string Description
    {
        get
        {
            if (ReflectChance >= 1f)
            {
                return "Mirror negative status ailments back at its foes.";
            }
            // The "#0.#%" format keeps one decimal, so 0.255 reads as "25.5% chance".
            return ReflectChance.ToString("#0.#%") + " chance to mirror negative status ailments back at its foes.";
        }
    }
    public override string ShortForm { get { return "MIRR"; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }
    public override bool IsActive
    {
        get
        {
            // True while an effect instance is held. Once its GameObject is found deactivated the
            // reference is dropped, so the next read returns false.
            if (_effect == null)
            {
                return false;
            }
            if (!_effect.gameObject.activeSelf)
            {
                _effect = null;
            }
            return true;
        }
    }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        if (_prefab == null)
        {
            _prefab = Resources.Load<UnitEntitySSAuraAnimationEffect>("statusFx/MirrorEffect");
        }

        // Re-created on every Initialise, seeded from the setup seed plus the unit index plus the
        // current turn number.
        _random = new UnityRandom(CoreGameManager.Setup.RandomSeed + AffectedUnit.UnitIdx + SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber);

        // Removing before adding keeps a single subscription if Initialise runs again, so one
        // added status is not rolled twice.
        AffectedUnit.StatusControl.AfterAddingStatus -= HandleAfterAddingStatus;
        AffectedUnit.StatusControl.AfterAddingStatus += HandleAfterAddingStatus;
    }

    public override void CleanUp()
    {
        // Unsubscribes so no reflections are queued once this status is gone.
        AffectedUnit.StatusControl.AfterAddingStatus -= HandleAfterAddingStatus;

        base.CleanUp();
    }

    private void HandleAfterAddingStatus(StatusData status)
    {
        // Only negative statuses are candidates; positive ones pass through untouched.
        if (status.BuffType != BuffTypeEnum.Negative)
        {
            return;
        }

        if (_random.Range(0f, 1f) < ReflectChance)
        {
            // The reflection runs later as a fixed-update enumerator rather than inside the add
            // event.
            SolvaraMonoSingleton<CoreGameFixedUpdateController>.Instance.AddFixedEnumerator(ActivateFixedCoroutine(status));
        }
    }

    private IEnumerator ActivateFixedCoroutine(StatusData status)
    {
        JsonSerializerSettings settings = new JsonSerializerSettings();
        settings.TypeNameHandling = TypeNameHandling.All;
        // A JSON round-trip with type names gives the originator a separate instance of the
        // concrete subclass, not the object the affected unit holds; JsonIgnore fields are not
        // carried across.
        status = JsonConvert.DeserializeObject<StatusData>(JsonConvert.SerializeObject(status, Formatting.None, settings), settings);

        // Nothing is reflected if the originator already has a status of this name applied by the
        // affected unit, so repeated reflections do not stack.
        var check = status.Originator.StatusControl.Find<StatusData>(status.Name, AffectedUnit);
        if (check != null)
        {
            yield break;
        }

        var go = ObjectPoolManager.InstantiateGO(_prefab.gameObject);
        _effect = go.GetComponent<UnitEntitySSAuraAnimationEffect>();
        _effect.CasterUnit = AffectedUnit;
        _effect.Activate();
        _effect.TransferToUnitTween(status.Originator);

        // Adds one fixed timestep per resume until the transfer tween's duration has passed, so
        // the status lands when the visual reaches the originator.
        float time = 0f;
        while (time < UnitEntitySSAuraAnimationEffect.TransferTweenDuration)
        {
            yield return null;
            time += Time.fixedDeltaTime;
        }
        
        status.Originator.StatusControl.Add(status, AffectedUnit);

        // If the affected unit is gone, the effect is shut off without the toast that needs its
        // position.
        if (AffectedUnit == null)
        {
            _effect.Deactivate();
            yield break;
        }

        SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(
                AffectedUnit.transform.position,
                "MIRROR",
                SolvaraColor.GetElementColor1(AffectedUnit.AssignedUnitData.Elem),
                SolvaraColor.GetElementColor2(AffectedUnit.AssignedUnitData.Elem),
                .75f);

        _effect.Deactivate();
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
