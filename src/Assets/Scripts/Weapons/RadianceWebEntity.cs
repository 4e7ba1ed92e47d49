/*
 * Makes a trigger volume that reports each collider with a UnitEntity on it to OnCollideWithUnit,
 * without team filtering. On disable it destroys one child TrailRenderer and reactivates the
 * particle object.
 */
using System;
using UnityEngine;

public class RadianceWebEntity : FriendshipSkillEntity
{
    public Action<UnitEntity> OnCollideWithUnit;
    public TrailRenderer[] TrailPrefabs; 
    
    private void OnTriggerEnter(Collider other)
    {
        UnitEntity unit = other.GetComponent<UnitEntity>();
        if (unit != null)
        { 
            if (OnCollideWithUnit != null)
                    OnCollideWithUnit( unit );
        }
    }

    private void OnDisable()
    {
        Destroy( GetComponentInChildren<TrailRenderer>() );
        ParticleSys.gameObject.SetActive( true );
    }
}
