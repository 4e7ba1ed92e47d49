/*
 * Serializable snapshots of a creep, a user unit and a deposit: positions, hit points, attack and
 * skill cooldowns, status controllers and remaining deposit duration. A synced game state carries
 * deposit snapshots that are passed to LoadDeposits.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

#region Save Game States

[Serializable]
public class CreepUnitSaveState
{
    public CreepUnitData CreepData;
    public int PosX;
    public int PosY;
    public Vector3 Position;
    public int CurHp;
    public int[] AttackCds;
    public StatusController StatusControl;
}

[Serializable]
public class UserUnitSaveState
{
    public Vector3 Position;
    public StatusController StatusControl;
    public int SSCd;
}

[Serializable]
public class DepositsSaveState
{
    public Vector3 Position;
    public int RemainingDuration;
    public string DepositName;
}

#endregion
