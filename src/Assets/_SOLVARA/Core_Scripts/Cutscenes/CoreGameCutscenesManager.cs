/*
 * Plays a scripted story sequence for one stage as a single coroutine. It stages portraits in the
 * cutscene panel's three sprite slots, runs dialogue, and waits for the field to be set up and
 * then for victory. It then spawns a scripted boss creep, moves and knocks out party units, and
 * revives the unit at index 4. Control goes back to the player for one special-skill shot, after
 * which the creep is hit and closing dialogue plays. Each dialogue line reuses the
 * _textAppearSlowlyJob field and is polled to completion before the next step, so the steps run
 * strictly in order, while tweens and screen fades run alongside without being awaited.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class CoreGameCutscenesManager : SolvaraMonoSingleton<CoreGameCutscenesManager>
{
    #region Mini Cutscene section (change these functions)

    IEnumerator Cutscene1_16_6Coroutine()
    {
        // Slot 0 starts visible and slots 1 and 2 hidden; throughout the sequence slots are
        // toggled so that, in most steps, only the current speaker's portrait shows.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);

        // fullAlpha is an opaque white tint that leaves sprite colours unchanged; fullBlackAlpha
        // scales colour to 30% brightness at 80% opacity and is used later to dim slot 1 while it
        // stays on screen behind the other speaker.
        Color fullAlpha = new Color(1f,1f,1f,1f);
        Color fullBlackAlpha = new Color(0.3f,0.3f,0.3f,0.8f);

        // Resources.Load returns null when no asset exists at the path under a Resources folder,
        // which would leave the slot without a sprite.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraGood");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-240,500,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(260,440,0.5f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullAlpha;
        
        // yield return StartCoroutine suspends this coroutine until WaitForGameFieldSetCoroutine
        // finishes, so the panel is not shown before the field is set up.
        yield return StartCoroutine(WaitForGameFieldSetCoroutine());     
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);    
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        // Job.Make starts the text coroutine and the field keeps its handle; the loop below polls
        // Completed once per frame so the next speaker only starts after this line finishes. The
        // second argument is true for every line in this sequence except the next one.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("What are the three of you doing here!? This is no place for neophytes like yourselves!",true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // A negative x scale mirrors the bubble; the code sets +1 whenever slot 1 speaks and -1
        // whenever slot 0 or the closing portrait speaks.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Lady Svara</color>!! We were worried!\n\nWait.. where's everyone else??",false));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // The portrait changes only after the line has finished, and the step then waits for a
        // fresh left click. GetMouseButtonDown is true only in the frame the button goes down, so
        // a held button does not skip ahead.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
        while (!Input.GetMouseButtonDown(0))
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Don't worry child, we have this all under control...",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        // Slot 2 takes the boss portrait for the current stage from the stage setup data instead
        // of a fixed resource path.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(true);

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(CoreGameManager.Setup.StageData.BossUnitId);
        // Slot 2 starts far above at y 1800 and is scaled 1.8 times. The tween below is relative,
        // so it ends at 1800 - 1675 = 125. In the same 0.3 seconds slots 0 and 1 slide 1000 units
        // left and right. The tweens are not awaited, so the dialogue starts while they move.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localPosition = new Vector3(0,1800,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform.localScale = new Vector3(1.8f,1.8f,1);

        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].transform, 0.3f, new TweenConfig().localPosition(new Vector3(0,-1675,0),true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform, 0.3f, new TweenConfig().localPosition(new Vector3(-1000,0,0),true));
        Go.to(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform, 0.3f, new TweenConfig().localPosition(new Vector3(1000,0,0),true));

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Dracalea";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("THIS IS THE <#ffff44>DRAGON GATE</color>! WHO GOES THERE?",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel closes and the sequence pauses for the whole battle until
        // WaitForVictoryCoroutine ends.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
		
		//// VICTORY FIELD SWEEP START /////

        yield return StartCoroutine(WaitForVictoryCoroutine());
        // After victory every non-null player unit gets SpecialSkillTurnsBeforeUsable set to 10;
        // only the unit at index 4 is set back to 0 later, just before its skill is activated.
        for (int i = 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; i++)
        {
            if (SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[i] != null)
            {
                SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[i].SpecialSkillTurnsBeforeUsable = 10;
            }
        }

		//// VICTORY FIELD SWEEP END /////

		//Hide Dracalea and bring in remaining Svara
		
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[2].gameObject.SetActive(false);
		
        // Slot 0 is reloaded with a new sprite and position for the second half; slot 1 is
        // prepared but kept hidden until the speaker changes.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraBadAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(-230,500,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325,370,0.5f);
        
		// The background fader stays off through the field sequence and is switched back on for
		// the closing dialogue.
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.BackgroundFader.gameObject.SetActive(false);
        
        // Builds one scripted boss creep with 1 HP at X 550, Y 1150, with no FS and no passives; X
        // 550 matches the x the unit at index 4 is moved to below.
        CreepUnitData[] creepUnits = new CreepUnitData[1];
        creepUnits[0] = new CreepUnitData();
        creepUnits[0].UnitNum = 1;
        creepUnits[0].SpriteRadius = 100;
        creepUnits[0].ColliderType = ColliderTypeEnum.Box;
        creepUnits[0].Radius = 200;
        creepUnits[0].HalfHeight = 400;
        creepUnits[0].Lvl = 100;
        creepUnits[0].Atk = 100;
        creepUnits[0].HP = 1;
        creepUnits[0].Rec = 100;
        creepUnits[0].FS = null;
        creepUnits[0].Passives = null;
        creepUnits[0].IsBoss = true;
        creepUnits[0].X = 550; 
        creepUnits[0].Y = 1150;  
        // The loop treats the first non-null entry of CreepUnits as the creep just spawned. It
        // swaps that creep's sprite, hides its weakness angle and disables its tk2dUIItem, then
        // stops.
        SolvaraMonoSingleton<CoreGameManager>.Instance.InstantiateCreepUnits(creepUnits);
        CreepUnit creep = null;
        for(int i=0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits.Count; i++)
        {
            if(SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i] != null)
            {
                creep = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[i];
                creep.Sprite.sprite = Resources.Load<Sprite>("cutscenes/svaraStageBoss");
                creep.WeaknessAngle.SetActive(false);
                creep.GetComponent<tk2dUIItem>().enabled = false;
                break;
            }
        }
        
        // With the relative flag false these are absolute local targets: units 0 to 3 line up at y
        // 400 with x 180, 350, 750 and 920, and unit 4 goes to (550, 525) under the creep. Indexes
        // 0 to 4 of Team1PlayerUnits must exist.
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].transform, 0.7f, new TweenConfig().localPosition(new Vector3(180,400,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[1].transform, 0.7f, new TweenConfig().localPosition(new Vector3(350,400,0),false));
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.7f, new TweenConfig().localPosition(new Vector3(550,525,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].transform, 0.7f, new TweenConfig().localPosition(new Vector3(750,400,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[3].transform, 0.7f, new TweenConfig().localPosition(new Vector3(920,400,0),false));

		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateIn(0f);
        // The shadowflame effect plays while slot 0 speaks here and is stopped after the shockwave
        // is prepared and again before the revived unit speaks.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Enough! You meddlesome little fiends... There's no stopping what's coming for <#ffff44>Spherea</color>!",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraBadHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        // The text job starts first, so the homing projectile below is spawned and plays while
        // this line is being written out, and is hidden once the line completes.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmmmm.. I guess we'll start with you three! Mwrahaahahaha!",true));
        
        // The skill is looked up by name and cast directly to HomingFS; a direct cast throws
        // InvalidCastException if the loaded skill is of another type. Only its projectile prefab
        // is used.
        GameObject homingParticle = ((HomingFS)SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Homing Shot")).ProjectilePrefab.gameObject;
        HomingProjectileEntity homingEntity = ObjectPoolManager.InstantiateGO(homingParticle, creep.transform.position + new Vector3(-20f,-50f,0), Quaternion.identity).GetComponent<HomingProjectileEntity>();
        // The entity component is disabled and the rigidbody made kinematic so the pooled
        // projectile only plays its particles at the offset (-20, -50) from the creep. It is
        // parented to this manager's transform.
        homingEntity.enabled = false;
        homingEntity.rigidbody.isKinematic = true;
        homingEntity.ParticleSys.startColor = SolvaraMonoSingleton<UIToastController>.Instance.GetElementColor(ElementEnum.Dark);
        homingEntity.ParticleSys.Play();
        homingEntity.transform.parent = transform;
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        homingEntity.gameObject.SetActive(false);
        
        // The shockwave is spawned at the same offset from the creep but is not activated until
        // one second after the next speaker starts.
        GameObject wave = ((ShockwaveFS)SolvaraMonoSingleton<DynamicAssetsManager>.Instance.LoadSkill(SkillType.fs, "Shockwave")).ShockwaveEffect.gameObject;
        ParticleAnimationEffect effect = ObjectPoolManager.InstantiateGO(wave, creep.transform.position + new Vector3(-20f,-50f,0), Quaternion.identity).GetComponent<ParticleAnimationEffect>();
        effect.ParticleSys.startColor = SolvaraColor.GetElementColor1(ElementEnum.Dark);
        effect.transform.parent = transform;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Stop();
        
        // A 4.7 second fade to opaque black runs alongside the following steps and is not awaited.
        StartCoroutine(ScreenFadeToColour(new Color(0f,0f,0f,1f), 4.7f));
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Bob";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("NOO! Ross.. STAND BACK!",true));
		// Units 0 to 3 are pushed down to y -400 while unit 4 moves up to (550, 640) toward the
		// creep, over 0.5 seconds.
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].transform, 0.5f, new TweenConfig().localPosition(new Vector3(180,-400,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[1].transform, 0.5f, new TweenConfig().localPosition(new Vector3(350,-400,0),false));
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.5f, new TweenConfig().localPosition(new Vector3(550,640,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].transform, 0.5f, new TweenConfig().localPosition(new Vector3(750,-400,0),false));
		Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[3].transform, 0.5f, new TweenConfig().localPosition(new Vector3(920,-400,0),false));
        // Timeline from here: first shockwave at 1.0 s, second at 1.0 + 2.3 = 3.3 s, unit 4 plays
        // its death animation at 4.0 s, and the fade back starts at 4.7 s, when the 4.7 second
        // black fade has just reached full.
        yield return new WaitForSeconds(1f);
        
        effect.Activate();
        
        yield return new WaitForSeconds(2.3f);
        
        // The second shockwave is a new pooled instance; the variable now refers to it instead of
        // the first one.
        effect = ObjectPoolManager.InstantiateGO(wave, creep.transform.position + new Vector3(-20f,-50f,0), Quaternion.identity).GetComponent<ParticleAnimationEffect>();
        effect.ParticleSys.startColor = SolvaraColor.GetElementColor1(ElementEnum.Dark);
        effect.transform.parent = transform;
        effect.Activate();
        
        // The foreground is hidden through the shockwaves and unit 4's death, and comes back 2.7
        // seconds after the fade back starts.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        
        yield return new WaitForSeconds(0.7f);        
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].AnimateDead();
        yield return new WaitForSeconds(0.7f);       
        
        // The fade back to transparent takes 2.7 seconds, matching the wait below.
        StartCoroutine(ScreenFadeToColour(new Color(0f,0f,0f,0f), 2.7f));

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        // The text job starts before the portrait swap and keeps running through the 2.7 second
        // wait; the loop after the wait only blocks for whatever part of the line is left.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("BOB!!! Bob.. No Bob... Please wake up!!! Please...",true));
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/rossCrying");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].transform.localPosition = new Vector3(325,440,0.5f);
        
        yield return new WaitForSeconds(2.7f);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Play();
        // Slot 0 is switched on without hiding slot 1, so both portraits stay visible with slot 1
        // dimmed by fullBlackAlpha.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullBlackAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraBadAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Impossible! How are you still alive!",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // SwitchPriority is called with the same pair of slots before and after the single weeping
        // line, and neither slot is deactivated in between.
        SwitchPriority(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0],SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1]);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Ross";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("*Weeping*",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        SwitchPriority(SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0],SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1]);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/ladySvaraBadAngry");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Lady Svara";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHAT?! No... <#ffff44>Tears of the Goddess</color>... This can't be happening!",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        // White flash: 1.7 seconds to full white, then 0.3 seconds back to clear; the 0.4 second
        // wait leaves 0.1 seconds after the fade ends before the revive.
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,1f), 1.7f));
        yield return new WaitForSeconds(1.7f);
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,0f), 0.3f));
        
        yield return new WaitForSeconds(0.4f);
        
        // Unit 4 is revived with a different disc sprite and tweened to (550, 630) over 0.7
        // seconds; the 1.3 second wait lets the move finish before the dialogue.
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].AnimateRevive();
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].Sprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetDiscSpriteByUnit(350);
        
        Go.to(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform, 0.7f, 
            new TweenConfig().localPosition(new Vector3(550,630,0),false)
            );

        yield return new WaitForSeconds(1.3f);
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].sprite = Resources.Load<Sprite>("cutscenes/bobBigHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(true);
        // The colour is reset to fullAlpha, undoing the dimming applied to slot 1 earlier.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(false);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ShadowflameParticle.Stop();
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Rochbert, Guardian of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);

        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(1,1,1);
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("RRrWrrrRRR! I am revived!\n\nYOU WILL PAY FOR WHAT YOU HAVE DONE, <#ffff44>SVARA</color>!",true));
        
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        
        // Control returns to the player with unit 4 as the active unit, its move flag cleared, its
        // highlight shown, and its skill counter zeroed just before the skill is activated.
        SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4];
        SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit.HasMadeMoveYet = false;
        SolvaraMonoSingleton<UIUnitHighlightController>.Instance.HighlightUnit(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit);
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].SpecialSkillTurnsBeforeUsable = 0;
        SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].ActivateSpecialSkill();
        // initPos is captured in world space. The loop waits frame by frame until unit 4's
        // position differs, with no time limit. Unity's Vector3 equality treats positions within
        // about 1e-5 of each other as equal, so only a real move ends the wait.
        Vector3 initPos = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform.position;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(false);
        // The screen fader is disabled while the player aims and enabled again before the next
        // flash.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive(false);
        
        while(initPos == SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[4].transform.position)
            yield return null;
        
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ScreenFader.gameObject.SetActive(true);
        // A 0.4 second fade to white starts with shakes at 0.2 s and 1.1 s; the fade back starts
        // at 0.9 s and the damage lands at 1.1 s.
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,1f), 0.4f));
        
        yield return new WaitForSeconds(0.2f);  
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        yield return new WaitForSeconds(0.7f);
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,0f), 0.4f));
        yield return new WaitForSeconds(0.2f);      
        SolvaraMonoSingleton<GameField>.Instance.ShakeField(25f);
        
        // The hit deals 9999 light damage at 50 units above the creep, far above the 1 HP it was
        // spawned with.
        DamageObject dmgObj = new DamageObject();
        dmgObj.OriginalDmg = 9999;
        dmgObj.Element = ElementEnum.Light;
        dmgObj.WorldPos = (Vector2)creep.transform.position + new Vector2(0f,50f);
        creep.TakeDamage(dmgObj);
        
        yield return new WaitForSeconds(0.2f);
        
        // A 1.7 second fade to white is awaited, then a 3.7 second fade back runs while the final
        // portrait is set up; the 3.7 second wait below matches it.
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,1f), 1.7f));
        
        yield return new WaitForSeconds(1.7f);
    
        StartCoroutine(ScreenFadeToColour(new Color(1f,1f,1f,0f), 3.7f));
		
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ForegroundTransform.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.BackgroundFader.gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].sprite = Resources.Load<Sprite>("cutscenes/rossBigHappy");
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].color = fullAlpha;
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].transform.localPosition = new Vector3(0,500,0.4f);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[0].gameObject.SetActive(true);
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.CutsceneSprites[1].gameObject.SetActive(false);
        
		SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TitleTextMesh.text = "Roslinda, Goddess of Light";
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.TextBubble.scale = new Vector3(-1,1,1);
        // The content text is cleared so the previous line does not show during the 3.7 second
        // wait.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.ContentTextMesh.text = string.Empty;
        
        yield return new WaitForSeconds(3.7f);
        
        // The four closing lines run back to back, each waiting on its own job before the next one
        // starts.
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Thank you, my <#ffff44>Guardian</color>...\n\nMy mind is clear now! I am the <#ffff44>Goddess of Light</color> and with me are the memories of ages past...", true));

        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("My Sisters and I have defended <#ffff44>Spherea</color> countless times before, and our return does not bode well for the land..", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Evil brews in the depths, and the <#ffff44>Council's</color> ploy kept all this hidden!", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        _textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("I must go warn the others.. I already feel their waking presence...", true));
        while (!_textAppearSlowlyJob.Completed)
        {
            yield return null;
        }
        // The panel closes once the last line completes, which ends the sequence.
        SolvaraMonoSingletonPanel<CutscenesPanel>.Instance.AnimateOut();
    }
    #endregion

}
