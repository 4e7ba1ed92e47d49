/*
 * Row view for an arena opponent. Besides the references the battlers list fills, it runs a Job
 * that keeps swapping the valor and stamina earning displays by fading one in and the other out.
 */
using System.Collections.Generic;
using System.Collections;
using TMPro;
using UnityEngine;

public class ArenaPanelBattlerScrollItem : SolvaraMonoBehaviour
{
    public ArenaOpponentData AttachedOpponent { get; set; }
    public TextMeshPro NameTextMesh;
    public TextMeshPro LvlNWinsTextMesh;
    public tk2dSprite LeagueIcon;
    public TextMeshPro RatingTextMesh;
    public TextMeshPro CoinEarnTextMesh;
    public TextMeshPro ValorEarnTextMesh;
    public TextMeshPro StaminaEarnTextMesh;
    public tk2dSprite CoinEarnSprite;
    public tk2dSprite ValorEarnSprite;
    public tk2dSprite StaminaEarnSprite;
    public tk2dUIItem BattleBtn;
    public tk2dBaseSprite BattleBtnSlicedSprite;
    public TextMeshPro BattleBtnTextmesh;
    public TeamPanelUnitIcon[] UnitIcons;

    /// <summary>
    /// Holds the running flash loop so FlashEarnings can kill it first, leaving at most one loop
    /// per row.
    /// </summary>
    private Job _job;


    // For the earnings vs. Going back and forth
    public void FlashEarnings()
    {
        if (_job != null && _job.Running) {
            _job.Kill();
        }
        _job = Job.Make(FlashEarningsCoroutine());
    }

    /// <summary>
    /// Begins by killing any tweens on the four targets and snapping to stamina visible and valor
    /// hidden, then waits a frame. Each cycle fades over 0.5 seconds and holds for 1.5 seconds
    /// before swapping back, so a full cycle takes 3 seconds. The loop ends when AttachedOpponent
    /// is null or the battlers tab is inactive.
    /// </summary>
    IEnumerator FlashEarningsCoroutine()
    {
        //  ValorEarn: transparent, stamina: white
        Go.killAllTweensWithTarget(ValorEarnSprite);
        Go.killAllTweensWithTarget(StaminaEarnSprite);
        Go.killAllTweensWithTarget(ValorEarnTextMesh);
        Go.killAllTweensWithTarget(StaminaEarnTextMesh);
        ValorEarnSprite.color = SolvaraColor.Transparent;
        StaminaEarnSprite.color = Color.white;
        ValorEarnTextMesh.color = SolvaraColor.Transparent;
        StaminaEarnTextMesh.color = Color.white;
        yield return null;

        while (AttachedOpponent != null && SolvaraMonoSingletonPanel<ArenaPanel>.Instance.BattlersTab.gameObject.activeSelf) {
            //  ValorEarn: white, stamina transparent
            Go.to(StaminaEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
            Go.to(ValorEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
            Go.to(StaminaEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(SolvaraColor.Transparent)));
            Go.to(ValorEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(Color.white)));

            yield return new WaitForSeconds(1.5f);

            // Checked again mid-cycle so a hidden tab stops the loop after half a cycle instead of
            // a full one.
            if (!SolvaraMonoSingletonPanel<ArenaPanel>.Instance.BattlersTab.gameObject.activeSelf) {
                yield break;
            }

            //  ValorEarn: transparent, stamina white
            Go.to(ValorEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
            Go.to(StaminaEarnSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.white)));
            Go.to(StaminaEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(Color.white)));
            Go.to(ValorEarnTextMesh, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProColorTweenProperty(SolvaraColor.Transparent)));

            yield return new WaitForSeconds(1.5f);
        }
    }
}
