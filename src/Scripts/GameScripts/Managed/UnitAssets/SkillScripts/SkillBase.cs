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
    this._skillLvl = skillLvl;
    this._unitEntity = unitEntity;
  }

  public abstract string GetDescription(int skillLvl, bool creepVersion = false);
}
