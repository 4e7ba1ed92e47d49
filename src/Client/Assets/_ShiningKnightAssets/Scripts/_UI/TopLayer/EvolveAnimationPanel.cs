/*
 * Shows a panel that claims a slot in the shared stack of top-layer panels and places itself at a
 * depth set by that slot. When input is enabled, a tap on its background passes the evolved unit
 * to the unit description panel, makes that panel's back button return to the units inventory
 * panel, and closes this one. Closing frees the stack slot, clears the evolved unit, detaches the
 * panel from its anchor, and fades it out before moving it off screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class EvolveAnimationPanel : StackablePanel<EvolveAnimationPanel>
{
    public tk2dUIItem           BackgroundBtn;
    public tk2dSprite           UnitSprite;
    public tk2dSprite           AdditiveFlareSprite;
    public tk2dSprite           AdditiveFlareSprite2;
    public tk2dSprite           DiskSprite;
    public ParticleSystem       EvolvingParticleSystem;
    public ParticleSystem       AuraParticleSystem;
    public TMPro.TextMeshPro    SkillUpTextMesh;
    public TMPro.TextMeshPro    RarityTextMesh;
    public ParticleSystem       RarityParticleSystem;

    [NonSerialized]
    public UserUnitData         BaseFormUnitClone;
    /// <summary>
    /// Read by the background tap to choose which unit the description panel shows. AnimateOut
    /// clears it, so it must be set again before each AnimateIn.
    /// </summary>
    [NonSerialized]
    public UserUnitData         EvolvedUnit;
    [NonSerialized]
    public int[]                EvolveUnitsNum;

    /// <summary>
    /// Gates the background tap handler: taps do nothing while this is false.
    /// </summary>
    private bool                _enableInput;
    /// <summary>
    /// AnimateIn runs every time the panel opens, so this keeps the tap handler from being attached
    /// more than once.
    /// </summary>
    private bool                _isInitialised;

    public override void AnimateIn(float offset = 0)
    {
        // Repeated calls while the panel is showing are ignored, so it never holds two stack
        // slots.
        if (_isShowing)
            return;
        
        _isShowing              = true;
        
        // Scans from the top down for the first empty slot that is slot 0 or sits directly above a
        // filled slot. For example, stacks [A, null, null] give slot 1, and [null, B, null] give
        // slot 2.
        for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--) 
        {
            if (StackablePanelStacks.Stacks[i] == null) 
            {
                if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
                {                
                    _stackId                = i;
                    StackablePanelStacks.Stacks[i] = this;
                    break;
                }
            }
        }
        
        transform.parent                    = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
        // Each slot moves the panel 50 units further along negative z: slot 0 sits at -500 and
        // slot 2 at -600.
        transform.localPosition             = new Vector3(0, 0, -500 - _stackId * 50f);
        
        if (!_isInitialised)
        {
            _isInitialised                  = true;
            BackgroundBtn.OnClick          += delegate
                {
                    if (_enableInput)
                    {
                        // The mode and unit are set before AnimateIn because that call reads them
                        // to fill the description UI.
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = EvolvedUnit;
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
                        SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance;
                        // AnimateOut clears EvolvedUnit, so it has to be handed over above this
                        // line.
                        AnimateOut(true);
                        
                        AuraParticleSystem.Stop();
                        RarityParticleSystem.Stop();
                    }
                };
        }
        
        StartCoroutine(AnimationCoroutine());
    }
    
    public override void AnimateOut(bool setInactive)
    {
        if (!_isShowing)
            return;
        
        _isShowing                          = false;

        EvolvedUnit                         = null;
        // Frees this panel's stack slot before _stackId is reset to -1.
        StackablePanelStacks.Stacks[_stackId]   = null;
        _stackId                            = -1;
        transform.parent                    = null;
        
        var tweenFlow                       = new TweenFlow();
        
        // Both tweens are inserted at time 0, so the background fader and the panel fade to zero
        // alpha together over 0.5 seconds.
        tweenFlow.insert(0,                 _backgroundFader.gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.5f, 0));
        tweenFlow.insert(0,                 gameObject.TweenTk2dTextMeshProInstancesAlphaRecursively(0.5f, 0));
        tweenFlow.play();

        tweenFlow.setOnCompleteHandler(delegate
            {
                // Once the fade finishes, the panel is parked far off view while staying in the
                // scene.
                transform.localPosition     = new Vector3(-2000, -2000);
            }
        );
    }
    
    
    IEnumerator AnimationCoroutine()
    {
        yield return null;
    }
    
    IEnumerator WaitForSecondsCoroutine(float duration)
    {
        // Counts down by Time.deltaTime, which is scaled, so the wait stalls while Time.timeScale
        // is zero.
        var time                            = duration;
        while (time > 0)
        {
            time                            -= Time.deltaTime;
            yield return null;
        }
    }
}
