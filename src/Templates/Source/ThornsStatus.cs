/*
 * Sends a share of the damage the affected unit takes back to the attacker. Initialise loads the
 * homing-projectile prefab once into a static field and subscribes HandleAfterTakingDamage. The
 * handler works out the reflected amount and fires a homing projectile at a distant attacker, or
 * deals the damage directly to one in contact. It also shows a THORNS toast at most once per turn.
 * Fired projectiles are kept in _activeProjectiles so IsActive can report whether any are still in
 * flight, and CleanUp unsubscribes.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

public class ThornsStatus : StatusData
{
	/// <summary>
	/// Fraction of incoming damage; 0.3 against 45 reflects 13.
	/// </summary>
	public float ReflectPercent;
    [JsonIgnore]
    private static HomingProjectileEntity _homingProjectilePrefab;
    [JsonIgnore]
    private List<HomingProjectileEntity> _activeProjectiles = new List<HomingProjectileEntity>(8);
    /// <summary>
    /// Starts at -1, which differs from any nonnegative turn number, so the first reflection shows
    /// a toast.
    /// </summary>
    private int _turnToastLastCreated = -1;

    public override string Description { get { return "Reflect " + ReflectPercent.ToString("#0.#%") + " damage taken back."; } }
    public override string ShortForm { get { return "THORN"; } }
    public override BuffTypeEnum BuffType { get { return BuffTypeEnum.Positive; } }

    public override bool IsActive
    {
        get
        {
            // True while any fired projectile is still enabled; once none is, the list is emptied
            // so those objects are not checked again.
            for (int i = 0; i < _activeProjectiles.Count; i++)
            {
                if (_activeProjectiles[i].gameObject.activeSelf)
                {
                    return true;
                }
            }

            _activeProjectiles.Clear();
            return false;
        }
    }

    public override void Initialise(UnitEntity affectedUnit, UnitEntity originator, bool reinitFromSave = false)
    {
        base.Initialise(affectedUnit, originator, reinitFromSave);

        if (_homingProjectilePrefab == null)
        {
            _homingProjectilePrefab = Resources.Load<HomingProjectileEntity>("statusFx/ThornsHomingProjectile");
        }

        // Remove-then-add keeps one subscription if Initialise runs again.
        AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;
        AffectedUnit.AfterTakingDamage += HandleAfterTakingDamage;
    }

    public override void CleanUp()
    {
        AffectedUnit.AfterTakingDamage -= HandleAfterTakingDamage;

        base.CleanUp();
    }

    private void HandleAfterTakingDamage(DamageObject dmgObj)
    {
        // Damage with no attacker and PS damage are ignored. Both reflection paths below deal PS,
        // so two thorns units cannot bounce damage back and forth.
        if (dmgObj.Originator == null || dmgObj.DamageType == DamageType.PS)
        {            
            return;
        }

        // Floor of total damage times ReflectPercent, at least 1: (40+5)*0.3 = 13.5 gives 13, and
        // 2*0.3 gives 1.
        int reflectDamage = Mathf.Max(1, Mathf.FloorToInt((dmgObj.OriginalDmg + dmgObj.AdditionalDmg) * ReflectPercent));

        if (dmgObj.Originator == null)
        {
            return;
        }

        // Squared distance is compared with the squared sum of radii times 1.1, avoiding a square
        // root. The cut-off is about 1.049 times the summed radii; beyond it a projectile is
        // fired, within it the hit is direct.
        if ((dmgObj.Originator.transform.position - AffectedUnit.transform.position).sqrMagnitude
            > (dmgObj.Originator.Radius + AffectedUnit.Radius) * (dmgObj.Originator.Radius + AffectedUnit.Radius) * 1.1f)
        {
            // A zero-degree rotation leaves the normalised direction unchanged.
            Vector2 dir = Quaternion.AngleAxis(0, Vector3.forward) * (dmgObj.Originator.transform.position - AffectedUnit.transform.position).normalized;

            var go = ObjectPoolManager.InstantiateGO(_homingProjectilePrefab.gameObject, AffectedUnit.transform.position, Quaternion.identity);
            var homingProjectile = go.GetComponent<HomingProjectileEntity>();

            homingProjectile.Init(
                AffectedUnit, 
                dmgObj.Originator, 
                dir, 
                650.0f, 
                reflectDamage, 
                30.0f, 
                60.0f, 
                true,
                0f,
                false,
                DamageType.PS);

            homingProjectile.ActivateOthersFS = false;

            _activeProjectiles.Add(homingProjectile);
        }
        else
        {
            // The hit point is the spot on the attacker's collider bounds nearest the affected
            // unit.
            Vector2 endPoint = dmgObj.Originator.collider.ClosestPointOnBounds(AffectedUnit.transform.position);
            DamageObject damageObject = AffectedUnit.CreateDamageObj(dmgObj.Originator, endPoint, 0, DamageType.PS);
            damageObject.OriginalDmg = reflectDamage;
            AffectedUnit.DealDamageToTargetInDmgObj(damageObject);
        }

        // Limits the toast to one per turn however many hits are reflected.
        if (_turnToastLastCreated != CoreGameManager.Instance.TurnNumber)
        {
            _turnToastLastCreated = CoreGameManager.Instance.TurnNumber;

            SolvaraMonoSingleton<UIToastController>.Instance.CreateTextToast(
                dmgObj.WorldPos,
                "THORNS",
                SolvaraColor.GetElementColor1(AffectedUnit.AssignedUnitData.Elem),
                SolvaraColor.GetElementColor2(AffectedUnit.AssignedUnitData.Elem),
                .75f);
        }
    }

    public override void UpdateTurnEnd()
    {
        base.UpdateDuration();
    }
}
