/*
 * Sets up the button that leads to another world. It is hidden when its stage clear criterion is
 * set but not yet cleared, or when no loaded world has NextWorldId. Otherwise it runs the base
 * setup, shows the outstanding notice, plays its animation if one is present, and hooks the click.
 */
using UnityEngine;

[SelectionBase]
public class AdventureMapNextWorldSpecialNodeBtn : AdventureMapSpecialNodeBtn
{
    public string StageClearCriteria;
    public int NextWorldId;
    public override void Initialise()
    {
        // An empty criterion skips the stage check, so only the world check below applies.
        if(!string.IsNullOrEmpty(StageClearCriteria) && !SolvaraMonoSingleton<PersistentDataController>.Instance.User.Progression.StagesCleared.ContainsKey(StageClearCriteria))
        {
            gameObject.SetActive(false);
        }
        else
        {
            bool hasNextWorld = false;
            for(int i = 0; i < SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds.Length; i++)
            {
                if(SolvaraMonoSingleton<PersistentDataController>.Instance.Worlds[i].Id == NextWorldId)
                {
                    hasNextWorld = true;
                    break;
                }
            }

            if(!hasNextWorld)
            {
                gameObject.SetActive(false);
            }
            else
            {
                base.Initialise();

                AnimateHasOutstandingStage();

                if(AnimationComp)
                {
                    AnimationComp.Play();
                }

                UIItem.OnClick += HandleOnClick;
            }
        }
    }
    void HandleOnClick()
    {
    }
}
