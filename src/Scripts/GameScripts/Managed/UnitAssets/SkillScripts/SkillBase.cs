/*
 * ScriptableObject skill base. Init stores the owning unit and level for subclasses, IsActive
 * defaults to false, and each subclass supplies a description per level.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class SkillBase : ScriptableObject
{
  protected int _skillLvl;
  protected UnitEntity _unitEntity;

  public virtual bool IsActive
  {
    get
    {
      return false;
    }
  }

  public virtual void Init(UnitEntity unitEntity, int skillLvl)
  {
    _skillLvl = skillLvl;
    _unitEntity = unitEntity;
  }

  public abstract string GetDescription(int skillLvl, bool creepVersion = false);
}
