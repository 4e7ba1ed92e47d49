/*
 * Abstract skill type that adds an Activate method every subclass must implement.
 */
using System;

[Serializable]
public abstract class ActivatedSkillBase : SkillBase
{
  public abstract void Activate();
}
