/*
 * Runs a scripted tutorial on top of a live battle. AnimateIn starts MainCoroutine, which waits on
 * CoreGameManager state (turn number, wave number, active unit, captured units, stage clear) and
 * launches one dialogue coroutine per stage: drag demo, support skill, boss, deposit, active
 * skills, capture and victory. Each scene shows _activationNode, pops the foreground in, types
 * lines through TextAppearSlowlyCoroutine wrapped in a Job, and waits for a tap on _fullscreenBtn,
 * which sets the shared _continueBtn flag. Player input is off while a scene is open and back on
 * when it closes. Some scenes freeze Time.timeScale and switch GoKit to unscaled updates, and side
 * coroutines keep creep HP above set floors by adding damage-immunity stacks.
 */
using UnityEngine;
using System.Collections;

public class CoreGameTutorialPanel2 : StackablePanel<CoreGameTutorialPanel2>
{
	/// <summary>
	/// Root of the dialogue overlay; scenes activate it on entry and deactivate it once their
	/// closing tween has finished.
	/// </summary>
	[SerializeField] private GameObject 		_activationNode;
	[SerializeField] private tk2dSprite 		_fader;
	[SerializeField] private Transform 			_customForegroundTransform;
	[SerializeField] private TMPro.TextMeshPro 	_nameTextMesh;
	[SerializeField] private TMPro.TextMeshPro 	_contentTextMesh;
	[SerializeField] private SpriteRenderer 	_characterSprite;
	[SerializeField] private Transform 			_discSpriteTransform;
	[SerializeField] private Transform			_handTransform;
	[SerializeField] private Transform			_handInnerTransform;
	[SerializeField] private tk2dSprite			_handSprite;
	[SerializeField] private GameObject			_handGO;
	[SerializeField] private tk2dUIItem			_fullscreenBtn;
	[SerializeField] private AudioClip 			_strikeInitSfx;
	[SerializeField] private Transform 			_comboSkillInfoBoardTransform;
	[SerializeField] private GameObject 		_boostersRootGO;
	[SerializeField] private Transform[] 		_boostersTransform;

	/// <summary>
	/// Typing job for the current line. Each new line replaces it, and scenes poll Completed before
	/// they wait for a tap.
	/// </summary>
	private Job 	_textAppearSlowlyJob;
	/// <summary>
	/// Set to true by the fullscreen button handler. Every wait clears it first, so a tap made
	/// earlier, or a tap that skipped the typing, does not also skip the next line.
	/// </summary>
	private bool 	_continueBtn = false;
	/// <summary>
	/// Extra foreground offset for tall screens; it is added wherever the dialogue box is placed at
	/// its default position.
	/// </summary>
	private Vector3 _offset = Vector3.zero;
	/// <summary>
	/// Guards the Arabic layout tweaks so that calling AnimateIn again does not raise the name
	/// label by another 30 units.
	/// </summary>
	private bool	_isInitalised = false;
	/// <summary>
	/// Hand path for the drag demo. Index 0 is the press point and index 1 the pulled-back point; 2
	/// and 3 are the sideways aim points, and the path returns to 1 before release. Arrow vectors
	/// are taken relative to index 0.
	/// </summary>
	private Vector3[] _handPos = new Vector3[] { new Vector3(-111, 218,1), new Vector3(-203, -209,1), new Vector3(-267, -187,1), new Vector3(-92, -187,1)};
	/// <summary>
	/// Keeps DragCoroutine looping. Each wait inside it checks this flag so the demo can stop
	/// part-way through.
	/// </summary>
	private bool 	_playDragJob = true;
	/// <summary>
	/// HoldSlimeHPCoroutine loops while this is true. MainCoroutine clears it once the turn after
	/// the boss appears has begun.
	/// </summary>
	private bool 	_holdSlimeHp = true;
	private bool 	_holdBossHp = true;
	/// <summary>
	/// Seconds CaptureCoroutine waits before it pauses the game. KillSlimeIfBossDiesCoroutine
	/// lowers it to 2.
	/// </summary>
	private float 	_captureWaitDuration = 2.5f;
	/// <summary>
	/// Typing speed for TextAppearSlowlyCoroutine, measured against unscaled time.
	/// </summary>
	private float 	_charPerSec = 40f;

	/// <summary>
	/// Entry point. It ignores the offset argument and always animates in with 0, then sets up
	/// layout and the deposit chances, disables input and starts the main sequence.
	/// </summary>
	public override void AnimateIn(float offset = 0f)
	{
		base.AnimateIn(0f);

		// Any tap anywhere on the overlay counts as "continue".
		_fullscreenBtn.OnDown += () => { _continueBtn = true; };

		// touchpad avoidance
		if ((tk2dCamera.Instance.ScreenExtents.height / tk2dCamera.Instance.ScreenExtents.width) > 1.75f)
		{
			// For example, a 1080×2340 screen gives a ratio of about 2.17, which is above 1.75, so
			// the dialogue box moves down 155 units.
			_offset = new Vector3(0f, -155f, 0f);
		}

		// Sets the first deposit of every creep wave to a 0 percent chance, so no booster spawns
		// by chance before the deposit tutorial. DepositTutorialCoroutine sets these back to 100.
		for(int i= 0; i < CoreGameManager.Setup.StageData.CreepWaves.Length; i++)
		{
			CoreGameManager.Setup.StageData.CreepWaves[i].Deposits[0].PercentChance = 0;
		}

		if(_isInitalised == false)
		{
			_isInitalised = true;
			// Arabic only: raises the name label 30 units and darkens the body text. This runs
			// once per panel instance because of _isInitalised.
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
				_nameTextMesh.transform.localPosition += new Vector3(0, 30);
			if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
				_contentTextMesh.color = new Color(0.05f, 0.05f, 0.05f);
		}

		// Default dialogue position, shifted by the tall-screen offset. CaptureCoroutine restores
		// the same value because SkillCoroutine moves the box.
		_customForegroundTransform.localPosition = new Vector3(0f, -565, -1) + _offset;

		// Input stays off until DragTutorialCoroutine turns it back on at its end.
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		StartCoroutine(MainCoroutine());
	}

	/// <summary>
	/// Drives the whole tutorial by polling CoreGameManager every frame. Scenes that must finish
	/// before the next check are awaited, while the others are only started and run alongside later
	/// waits.
	/// </summary>
	private IEnumerator MainCoroutine()
	{



		// A negative turn number means the battle has not started yet.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber < 0)
			yield return null;



		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Wave 1");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		yield return new WaitForSeconds(0.5f);

		// Blocks until the drag demo has closed and input is enabled again.
		yield return StartCoroutine(DragTutorialCoroutine());

		_handInnerTransform.localRotation = Quaternion.identity;

		// Hooks every team-1 unit so that the first support skill, by any unit, opens the
		// support-skill scene. HandleActivateFS removes all of these hooks again.
		for(int i= 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; i++)
		{
			SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[i].AfterFSActivate += HandleActivateFS;
		}

		// Until turn 1, creep 1 cannot fall much below 200 HP. Each frame in which its HP is under
		// 200 and it has no immunity stacks, it gains one stack. Because the check needs zero
		// stacks, it never gains more than one this way.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber < 1)
		{
			if(SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].CurHp < 200 && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack <= 0)
			{
				SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack++;
			}
			yield return null;
		}

		// Removes the immunity outright once turn 1 is reached. This also clears any stacks from
		// other sources.
		SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].StatusControl.Parameters.DmgImmuneStack = 0;

		// Waits for the second wave and for a unit to become active before the boss scene starts.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber <= 0)
			yield return null;

		while(SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnit == null)
			yield return null;

		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Wave 2");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		yield return new WaitForSeconds(1f);

		// Not awaited: the boss dialogue runs while the two HP holds below start in the same
		// frame.
		StartCoroutine(BossAppearCoroutine());

		// The current turn is recorded so that the HP floors last for exactly this turn.
		int turnCount = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;

		StartCoroutine(HoldSlimeHPCoroutine());

		StartCoroutine(HoldBossHPCoroutine());

		// When the turn number rises above the recorded value, both floors are released. The hold
		// coroutines notice the change on their next frame and clear the immunity stacks.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber <= turnCount)
			yield return null;

		_holdSlimeHp = false;
		_holdBossHp = false;

		// The skill tutorial and the boss-death watcher run at the same time, and neither is
		// awaited.
		StartCoroutine(SkillCoroutine());

		StartCoroutine(KillSlimeIfBossDiesCoroutine());
		
		// Waits for the first captured unit. This can follow from the slime being killed in
		// KillSlimeIfBossDiesCoroutine.
		while(CoreGameManager.Earnings.CapturedUnits.Count <= 0)
			yield return null;

		StartCoroutine(CaptureCoroutine());

		bool _stageClear = false;
		// HoldStageEndPanel stays true until CongratsCoroutine sets it back to false, so the
		// stage-end panel waits for the victory dialogue. The local flag is captured by the lambda
		// and polled below.
		SolvaraMonoSingleton<CoreGameManager>.Instance.OnStageClear += () => { _stageClear = true; SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = true; };
	
		while(!_stageClear)
			yield return null;

		StartCoroutine(CongratsCoroutine());
		
		yield break;
	}

	/// <summary>
	/// Runs the support-skill scene once. It unsubscribes from every team-1 unit before starting
	/// the scene, so later skills do not start it again.
	/// </summary>
	private void HandleActivateFS(UnitEntity unit)
	{
		for(int i= 0; i < SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits.Count; i++)
		{
			SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[i].AfterFSActivate -= HandleActivateFS;
		}

		StartCoroutine(FSTutorialCoroutine());
	}

	/// <summary>
	/// First scene: four tap-through lines, then a looping demo of the drag gesture. The demo plays
	/// for at least 4.3 s before a tap can end it, and then the overlay closes and input is
	/// enabled.
	/// </summary>
	private IEnumerator DragTutorialCoroutine()
	{
		_activationNode.gameObject.SetActive(true);

		// The foreground starts at zero scale and grows to full size over 0.5 s, which pops the
		// dialogue box in.
		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		_nameTextMesh.text = "Ross";
		// The typing runs as a Job so this coroutine can poll Completed while the text appears.
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("OOH! Look Bob, a new Battler is here!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		// Bounces the character up 50 units and back again: a relative move with 2 ping-pong
		// iterations takes 0.3 s in total.
		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hi, my name's <#ffff44>Ross</color>; and this is <#ffff44>Bob</color>, my <#ffff44>Battle Sphere</color>."));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("We're the representatives of the <#ffff44>Council of Spherea</color> for the 496th annual tournament..."));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("That's why you're here right? ... Good, let's get started!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Battle Spheres</color> are hurled at your opponents by <#ffff44>dragging anywhere</color> on your screen!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;


		// Fades the alpha of the tk2d and TextMeshPro objects under the fader to 0 over 0.5 s, so
		// the battlefield can be seen during the demo.
		SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_fader.gameObject, 0.5f, 0f);
		yield return new WaitForSeconds(0.3f);

		// The demo loop runs on its own until _playDragJob is cleared below.
		StartCoroutine(DragCoroutine());



		// A tap made during these 4.3 s is ignored, because the flag is cleared after the wait.
		yield return new WaitForSeconds(4.3f);

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		_playDragJob = false;

		// One frame lets the running demo coroutines see the cleared flag and exit before the hand
		// and arrow are reset.
		yield return null;

		_handGO.SetActive(false);
		_discSpriteTransform.gameObject.SetActive(false);

		// Removes the demo arrow and any drag in progress, so the player's first drag starts
		// clean.
		SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();
		SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(Vector2.zero);

		_handInnerTransform.localRotation = Quaternion.identity;
		_handSprite.scale = Vector3.one;


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));


		yield return new WaitForSeconds(0.5f);
		
		// From here the player makes the real shot. MainCoroutine takes over once this coroutine
		// ends.
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);


		yield break;
	}

	/// <summary>
	/// Loops a fake drag until _playDragJob is false. Each pass presses at point 0 (the hand tilts
	/// to 25° and squashes to 0.9 height), pulls back to 1 over 1.3 s, sweeps to 2, then 3, then
	/// back to 1, and then releases. A full pass takes about 0.5+1.3+0.5+1+0.5+0.7 = 4.5 s of game
	/// time.
	/// </summary>
	private IEnumerator DragCoroutine()
	{
		_playDragJob = true;
		_handGO.gameObject.SetActive(true);
		while(_playDragJob)
		{
			// Resets the aim arrow at the start of every pass.
			SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(Vector3.zero);
			_handTransform.localPosition = _handPos[0];
			Go.to(_handInnerTransform, 0.5f, new TweenConfig().localRotation(new Vector3(0f, 0f, 25f)).setEaseType(EaseType.SineInOut));
			Go.to(_handSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1f, 0.9f, 1f))).setEaseType(EaseType.SineInOut));

			float t = 0f;
			// Time.deltaTime is scaled, so this demo only advances while the game is not paused.
			while(t < 0.5f && _playDragJob)
			{
				t += Time.deltaTime;
				yield return null;				
			}

			if(!_playDragJob)
				yield break;

			Go.to(_handTransform, 1.3f, new TweenConfig().localPosition(_handPos[1]));


			SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits[0].transform.position);
			// Awaited, so the hand tween and the arrow growth run in step over the same 1.3 s.
			yield return StartCoroutine(DragCoroutine(1.3f, _handPos[1]));

			if(!_playDragJob)
				yield break;

			Go.to(_handTransform, 0.5f, new TweenConfig().localPosition(_handPos[2]));

			yield return StartCoroutine(DragCoroutine2(0.5f, _handPos[1], _handPos[2]));

			if(!_playDragJob)
				yield break;


			Go.to(_handTransform, 1f, new TweenConfig().localPosition(_handPos[3]));

			yield return StartCoroutine(DragCoroutine2(1f, _handPos[2], _handPos[3]));

			if(!_playDragJob)
				yield break;

			Go.to(_handTransform, 0.5f, new TweenConfig().localPosition(_handPos[1]));

			yield return StartCoroutine(DragCoroutine2(0.5f, _handPos[3], _handPos[1]));

			if(!_playDragJob)
				yield break;

			// Ends the fake aim before the release effects play.
			SolvaraMonoSingleton<CoreGameInputController>.Instance.CancelDrag();


			tk2dUIAudioManager.Instance.Play(_strikeInitSfx);

			// Gives the unit a velocity along the pull direction (92, 427), scaled by 1e-6, only
			// for the Activate call. The velocity is set back to zero straight afterwards.
			SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits[0].MovementControl.velocity = (_handPos[0] - _handPos[1]) * 0.000001f;
			SolvaraMonoSingleton<CoreGameInputController>.Instance.ReleaseShotEffect.Activate(SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits[0]);
			SolvaraMonoSingleton<CoreGameManager>.Instance.ActiveTeamPlayerUnits[0].MovementControl.velocity = Vector3.zero;


			Go.to(_handInnerTransform, 0.1f, new TweenConfig().localRotation(new Vector3(0f, 0f, 0f)));
			Go.to(_handSprite, 0.1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(1f, 1f, 1f))).setEaseType(EaseType.SineInOut));

			_discSpriteTransform.gameObject.SetActive(true);
			// The disc sprite starts at the first team unit and 100 units nearer the camera, so it
			// draws above the field.
			_discSpriteTransform.transform.position = SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].transform.position + new Vector3(0f, 0f, -100f);
			// Moves the disc by 1.5 times the pull vector, (138, 640.5), relative to its start,
			// over 0.3 s, while it fades from 0.8 to 0 alpha.
			Go.to(_discSpriteTransform, 0.3f, new TweenConfig().localPosition((_handPos[0] - _handPos[1]) * 1.5f, true));

			SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_discSpriteTransform.gameObject, 0.3f, 0.8f, 0f);
			t = 0f;
			while(t < 0.7f && _playDragJob)
			{
				t += Time.deltaTime;
				yield return null;				
			}
		}
	}

	/// <summary>
	/// Grows the arrow linearly from zero to _handPos[0] - end. With end = _handPos[1] it reaches
	/// (92, 427) at t = duration. On the last frame t can pass duration, and Vector3.Lerp clamps
	/// the ratio to 1. It stops early if the demo is cancelled.
	/// </summary>
	private IEnumerator DragCoroutine(float duration, Vector3 end)
	{
		float t = 0f;
		while(t < duration && _playDragJob)
		{
			t += Time.deltaTime;
			SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(Vector3.Lerp(Vector3.zero, _handPos[0] - end, t / duration));
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Moves the arrow between two hand points, with each point taken relative to _handPos[0]. For
	/// example, from 1 to 2 it goes from (92, 427) to (156, 405), and from 2 to 3 it goes on to
	/// (-19, 405).
	/// </summary>
	private IEnumerator DragCoroutine2(float duration, Vector3 start, Vector3 end)
	{
		float t = 0f;
		while(t < duration && _playDragJob)
		{
			t += Time.deltaTime;
			SolvaraMonoSingleton<CoreGameInputController>.Instance.AIDragArrow(Vector3.Lerp(_handPos[0] - start, _handPos[0] - end, t / duration));
			yield return null;
		}
		yield break;
	}

	/// <summary>
	/// Support-skill scene. It waits 0.35 s of game time, freezes the game with timeScale 0, shows
	/// two lines and an info board, then unfreezes, closes and chains into the deposit tutorial.
	/// </summary>
	private IEnumerator FSTutorialCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game FS Tutorial");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		yield return new WaitForSeconds(0.35f);

		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = false;
		// While timeScale is 0, WaitForSeconds would never finish. Waits from here until the
		// unfreeze therefore count Time.unscaledDeltaTime, and tweens are switched to unscaled
		// updates just below.
		Time.timeScale = 0;
		_activationNode.SetActive(true);

		Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;

		// One frame passes with the overlay active before CancelShake is called.
		yield return null;

		SolvaraMonoSingleton<GameField>.Instance.CancelShake();

		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));


		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0.67f))));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		_nameTextMesh.text = "Ross";

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("WHOA! You activated a <#ffff44>Support Skill</color>!"));

		// Waits 0.4 s of real time, then bounces the character while the typing runs. The typing
		// coroutine also uses unscaled time, so it still moves on while the game is paused.
		float t = 0f;
		while(t <= 0.4f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

		_comboSkillInfoBoardTransform.gameObject.SetActive(true);

		// Grows the board from zero to its current scale. The tween is kept so that it can be
		// completed below.
		Tween tween = Go.from(_comboSkillInfoBoardTransform, 0.5f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.BackOut));

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("<#ffff44>Support Skills</color> activate when <#ffff44>Battle Spheres</color> bump into each other!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;


		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		// Snaps the pop-in to its end, in case it is still running, before the board scales away.
		tween.complete();
		Go.to(_comboSkillInfoBoardTransform, 0.5f, new TweenConfig().scale(Vector3.zero).setEaseType(EaseType.QuintIn));
		// Restores scaled updates and normal time, so the WaitForSeconds below finishes normally.
		Go.defaultUpdateType = UpdateType.Update;
		Time.timeScale = 1;
		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = true;

		
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0f))));

		yield return new WaitForSeconds(0.5f);
		
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);

		StartCoroutine(DepositTutorialCoroutine());

		yield break;
	}

	/// <summary>
	/// Deposit tutorial. It waits for the turn to change and only goes on if the game is still in
	/// wave 0. It then spawns a heal booster, points the hand at it, shows the booster gallery, and
	/// finally turns random deposits back on.
	/// </summary>
	private IEnumerator DepositTutorialCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Deposit Tutorial");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
	
		// Polls until the turn number moves off the value it had on entry.
		int curTurnNumber = SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber;
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.TurnNumber == curTurnNumber)
		{
			yield return null;				
		}

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

		// If the wave has already advanced, the scene is skipped. In that case the deposit chances
		// stay at 0 and input stays off.
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.WaveNumber != 0)
		{
			yield break;
		}

		// Places the "heal" deposit at the fixed point (50, 675).
		SolvaraMonoSingleton<CoreGameManager>.Instance.CreateDeposit("heal", new Vector3(50f, 675f));
		

		yield return new WaitForSeconds(1.0f);

		_activationNode.SetActive(true);

		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);

		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("YEAH! A <#ffff44>Health Booster</color>!"));

		_handTransform.localPosition = new Vector3(-458, 77, 1);
		_handTransform.localRotation = Quaternion.identity;
		// The hand bobs by (25, -25) relative to its start and back, endlessly (-1 iterations).
		// The tween is destroyed when the scene closes.
		Tween handTween = Go.to(_handInnerTransform, 0.7f, new TweenConfig().localPosition(new Vector3(25f,-25f), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));
		_handGO.SetActive(true);

		float t = 0f;
		while(t <= 0.5f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0.67f))));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("There are a whole bunch of different <#ffff44>Boosters</color>! - Hit them with your <#ffff44>Battle Spheres</color> and find out each one does!"));

		_boostersRootGO.SetActive(true);
		for(int i = 0; i < _boostersTransform.Length; i++)
		{
			_boostersTransform[i].localScale = Vector3.zero;
			// Staggered pop-in: booster i starts i × 0.05 s after the first, so the fifth starts
			// 0.2 s late, and each takes 0.7 s with an elastic ease.
			Go.to(_boostersTransform[i], 0.7f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.ElasticOut).setDelay(i * 0.05f));
		}

		t = 0f;
		// Waits 1.05 s of real time, then also waits for the typing to finish, whichever comes
		// later.
		while(t <= 1.05f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		for(int i = 0; i < _boostersTransform.Length; i++)
		{
			Go.to(_boostersTransform[i], 0.7f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintIn));
		}
		_boostersRootGO.SetActive(false);

		// The endless hand tween is completed and destroyed so it stops driving the inner
		// transform once the hand is hidden.
		handTween.complete();
		handTween.destroy();
		_handGO.SetActive(false);


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0f))));

		yield return new WaitForSeconds(0.5f);
		
		for(int i= 0; i < CoreGameManager.Setup.StageData.CreepWaves.Length; i++)
		{
			// Sets the first deposit of every wave back to a 100 percent chance. This undoes the
			// zeroing done in AnimateIn.
			CoreGameManager.Setup.StageData.CreepWaves[i].Deposits[0].PercentChance = 100;
		}

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);


		yield break;
	}

	/// <summary>
	/// Boss scene. It is started without waiting while HP floors keep the boss and the slime alive.
	/// It shows four lines with the hand first sliding and then bobbing, and then it gives control
	/// back.
	/// </summary>
	private IEnumerator BossAppearCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Boss Appear");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;

	
		_activationNode.SetActive(true);

		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

		_nameTextMesh.text = "Ross";
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Wh..What in the world of Spherea!?\n\nI don't remember this <#ffff44>Boss</color> being put in the Battle Test..."));

		yield return new WaitForSeconds(0.5f);

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));


		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Take cover! <#ffff44>Avoid her attacks</color> at all costs!! - <#ffff44>Positioning and strategy</color> are key in winning battles!"));
	
		_handGO.SetActive(true);
		_handTransform.localPosition = new Vector3(-151f, 14f, 1);

		// Slides the hand 400 units down and back, endlessly, for the line about dodging attacks.
		Tween handTween = Go.to(_handTransform, 1f, new TweenConfig().localPosition(new Vector3(0f, -400f), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Try to aim at bosses' <#ffff44>Weak Spots</color> ... If you can!"));

		_handGO.SetActive(true);
		_handTransform.localPosition = new Vector3(-378f, 185f, 1);
		// The sliding tween is destroyed before the bobbing tween replaces it in the same
		// variable. Without this, the first tween would keep moving the hand.
		handTween.destroy();

		handTween = Go.to(_handInnerTransform, 0.7f, new TweenConfig().localPosition(new Vector3(25f, -25f), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));


		while(!_textAppearSlowlyJob.Completed)
			yield return null;
	
		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		handTween.destroy();
		_handGO.SetActive(false);

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You can do this!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;
		
		
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		yield return new WaitForSeconds(0.5f);
		
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);

		yield break;
	}



	/// <summary>
	/// Active-skill scene. It makes unit 0's skill usable, lifts that unit's icon above the dim
	/// layer and points the hand at it until the skill is used. The same is then done for unit 2,
	/// and a closing line follows.
	/// </summary>
	private IEnumerator SkillCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Skill Tutorial");

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		
		_activationNode.SetActive(true);
		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0f, 0, 0, 0.67f))));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("She's too strong! Use your <#ffff44>Active Skills</color> to defeat her!"));

		yield return new WaitForSeconds(0.5f);

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		// Moves the dialogue box to an absolute position without the tall-screen offset, clearing
		// space for the bottom panel. CaptureCoroutine puts the box back.
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().localPosition(new Vector3(0, -150, -1), false).setEaseType(EaseType.QuintInOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0f, 0, 0, 0.67f))));
		
		yield return new WaitForSeconds(0.5f);

		// Zero turns left makes the skill usable right away. UpdateSkillTurns refreshes the bottom
		// panel to match.
		SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].SpecialSkillTurnsBeforeUsable = 0;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateSkillTurns();

		_handGO.SetActive(true);
		Vector3 pos = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[0].transform.position, initPos = pos;
		// The icon is moved one unit nearer than the fader, so it is drawn above the dimming.
		// initPos keeps the original position so it can be restored.
		pos.z = _fader.transform.position.z - 1f;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[0].transform.position = pos;
		_handTransform.position = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[0].transform.position + new Vector3(0f, 0f, -15f);

		Tween handTween = Go.to(_handInnerTransform, 0.7f, new TweenConfig().localPosition(new Vector3(25f, -25f), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

		// Turns the hand 90°. The rotation is reset once both skills have been used.
		_handTransform.localRotation = Quaternion.Euler(0f, 0f, 90f);


		// The value leaves 0 once the skill has been used, which is taken as the signal to move
		// on.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[0].SpecialSkillTurnsBeforeUsable == 0)
			yield return null;
	
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[0].transform.position = initPos;
		_handGO.SetActive(false);

		
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0f))));

		// A 2.2 s game-time pause while the overlay is hidden.
		yield return new WaitForSeconds(2.2f);
		
		
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0f, 0f, 0.67f))));


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("You can use as many <#ffff44>Active Skills</color> as you want during the same turn!"));

		SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].SpecialSkillTurnsBeforeUsable = 0;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UpdateSkillTurns();
		
		_handGO.SetActive(true);
		pos = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[2].transform.position;
		initPos = pos;
		pos.z = _fader.transform.position.z - 1f;
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[2].transform.position = pos;
		_handTransform.position = SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[2].transform.position + new Vector3(0f, 0f, -15f);
	
		
		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		// Unlike the first skill, this one needs no tap: the scene moves on as soon as the text
		// has finished and the skill has been used.
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.Team1PlayerUnits[2].SpecialSkillTurnsBeforeUsable == 0)
			yield return null;
	
		SolvaraMonoSingleton<CoreGameBtmPanel>.Instance.UnitIcons[2].transform.position = initPos;
		_handGO.SetActive(false);

		handTween.complete();
		handTween.destroy();
		_handTransform.localRotation = Quaternion.identity;
		
		
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0, 0, 0f))));

		// A 3.3 s game-time pause before the closing line.
		yield return new WaitForSeconds(3.3f);


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Alright! Let's bring her down!"));

		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(1f, 1f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0, 0, 0.67f))));


		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0, 0, 0, 0f))));

		yield return new WaitForSeconds(0.5f);
		
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);


		yield break;
	}

	/// <summary>
	/// Keeps creep 1 at about 1200 HP or more while the flag holds. It adds one immunity stack
	/// whenever HP is under 1200 and no stack is active. On exit it sets the stack count to 0
	/// outright.
	/// </summary>
	private IEnumerator HoldSlimeHPCoroutine()
	{
		_holdSlimeHp = true;
		CreepUnit slime = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1];
		while(_holdSlimeHp)
		{
			if(slime.CurHp < 1200 && slime.StatusControl.Parameters.DmgImmuneStack <= 0)
			{
				slime.StatusControl.Parameters.DmgImmuneStack++;
			}
			yield return null;
		}
		slime.StatusControl.Parameters.DmgImmuneStack = 0;

		yield break;

	}
	/// <summary>
	/// Keeps creep 0 at about 2500 HP or more, with the same stack logic as the slime hold. This
	/// lasts until MainCoroutine clears _holdBossHp.
	/// </summary>
	private IEnumerator HoldBossHPCoroutine()
	{
		_holdBossHp = true;
		CreepUnit boss = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[0];
		while(_holdBossHp)
		{
			if(boss.CurHp < 2500 && boss.StatusControl.Parameters.DmgImmuneStack <= 0)
			{
				boss.StatusControl.Parameters.DmgImmuneStack++;
			}
			yield return null;
		}
		boss.StatusControl.Parameters.DmgImmuneStack = 0;
		
		yield break;
	}

	/// <summary>
	/// Waits until creep 0 is gone or its HP is 0 or less. It then kills creep 1 with damage equal
	/// to its current HP and shortens the capture wait to 2 s. The Unity object check skips a slime
	/// that has been destroyed.
	/// </summary>
	private IEnumerator KillSlimeIfBossDiesCoroutine()
	{
		while(SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[0] != null && SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[0].CurHp > 0)
			yield return null;

		CreepUnit slime = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1];
		if(slime && slime.CurHp > 0)
		{
			SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].TakeDamage(new DamageObject() { OriginalDmg = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].CurHp });
			_captureWaitDuration = 2;
		}
	}

	private IEnumerator CaptureCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Capture Tutorial");

		// Fixed fallback position for the pointer, used when creep 1 no longer exists.
		Vector3 creepPos = new Vector3(756f, 134f, -12f);
		if(SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1]) creepPos = SolvaraMonoSingleton<CoreGameManager>.Instance.CreepUnits[1].transform.position;

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		

		// Game time, so the capture animation can play before the freeze.
		yield return new WaitForSeconds(_captureWaitDuration);

		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = false;
		Time.timeScale = 0;
		_activationNode.SetActive(true);

		Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;

		yield return null;

		SolvaraMonoSingleton<GameField>.Instance.CancelShake();

		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);
		_customForegroundTransform.localPosition = new Vector3(0f, -565, -1) + _offset;
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");

		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("NICE! You <#ffff44>captured</color> an enemy sphere!"));


		_handGO.SetActive(true);
		// Points the hand just below the captured creep and 15 units nearer the camera.
		_handTransform.position = creepPos + new Vector3(0f, -4f, -15f);

		Tween handTween = Go.to(_handInnerTransform, 0.7f, new TweenConfig().localPosition(new Vector3(25f, -25f), true).setEaseType(EaseType.SineInOut).setIterations(-1, LoopType.PingPong));

		Go.to(_characterSprite.transform, 0.15f, new TweenConfig().localPosition(new Vector3(0, 50, 0),true).setEaseType(EaseType.SineInOut).setIterations(2, LoopType.PingPong));

		while(!_textAppearSlowlyJob.Completed)
		{
			// Sets timeScale to 0 again on every waiting frame, so the game stays frozen even if
			// other code changes the time scale in between.
			Time.timeScale = 0;
			yield return null;
		}

		_continueBtn = false;

		while(!_continueBtn)
		{
			Time.timeScale = 0;
			yield return null;
		}

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossAngry");
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Some enemies can be <#ffff44>captured</color> after you defeat them!"));

		while(!_textAppearSlowlyJob.Completed)
		{
			Time.timeScale = 0;
			yield return null;
		}

		_continueBtn = false;

		while(!_continueBtn)
		{
			Time.timeScale = 0;
			yield return null;
		}

		handTween.complete();
		handTween.destroy();

		_handGO.SetActive(false);

		Go.defaultUpdateType = UpdateType.Update;
		Time.timeScale = 1;
		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = true;

		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));

		yield return new WaitForSeconds(0.5f);
		
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);

		yield break;


	}

	/// <summary>
	/// Victory scene. It runs after the stage-clear event, freezes the game, shows two lines, then
	/// records that the demo was completed and releases the held stage-end panel.
	/// </summary>
	private IEnumerator CongratsCoroutine()
	{
		if(GameGlobals.ActivateAnalytics) GA.API.Design.NewEvent("UA: Demo Game Victory");

		// Moves the panel 100 units along its local negative z.
		transform.Translate(0, 0, -100);
		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = false;
		

		yield return new WaitForSeconds(0.5f);
		
		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = false;
		Time.timeScale = 0;
		_activationNode.SetActive(true);
		
		Go.defaultUpdateType = UpdateType.TimeScaleIndependentUpdate;
		yield return null;

		SolvaraMonoSingleton<GameField>.Instance.CancelShake();

		_customForegroundTransform.localScale = new Vector3(0f, 0f, 1f);
		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(Vector3.one).setEaseType(EaseType.QuintOut));


		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0f, 0, 0, 0.67f))));

		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");		
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Hmm...\nYou're really good at this! Are you sure it's your first time?"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		_characterSprite.sprite = Resources.Load<Sprite>("cutscenes/bobRossHappy");
		_textAppearSlowlyJob = Job.Make(TextAppearSlowlyCoroutine("Pick up <#ffff44>your own Battle Sphere</color>, and I'll see you in town!\n\nByeeee!"));

		while(!_textAppearSlowlyJob.Completed)
			yield return null;

		_continueBtn = false;

		while(!_continueBtn)
			yield return null;


		Go.defaultUpdateType = UpdateType.Update;
		Time.timeScale = 1;
		SolvaraMonoSingleton<UIToastController>.Instance.EnableTimeScale = true;

		Go.to(_customForegroundTransform, 0.5f, new TweenConfig().scale(new Vector3(0f, 0f, 1f)).setEaseType(EaseType.QuintOut));
		Go.to(_fader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color (0f, 0, 0, 0f))));


		yield return new WaitForSeconds(0.5f);
		
		// Marks the demo as done and saves the user's local data before giving control back.
		SolvaraMonoSingleton<PersistentDataController>.Reference.UserPref.WentThroughDemoGame = true;
		SolvaraMonoSingleton<PersistentDataController>.Instance.SaveLocalData();

		SolvaraMonoSingleton<CoreGameInputController>.Instance.EnableUserInput = true;
		_activationNode.SetActive(false);
		// Lets the stage-end panel held since the OnStageClear handler in MainCoroutine go ahead.
		SolvaraMonoSingleton<CoreGameManager>.Instance.HoldStageEndPanel = false;


		yield break;
	}


	/// <summary>
	/// Types contentText into the body mesh. It waits 0.3 s, translates the text unless the
	/// language is English, then reveals characters at _charPerSec using unscaled time. Holding the
	/// mouse or touch shows the whole line at once. Colour tags are written out in one step so that
	/// half a tag is never shown.
	/// </summary>
	private IEnumerator TextAppearSlowlyCoroutine(string contentText)
	{
		_contentTextMesh.text = string.Empty;
		System.Text.StringBuilder sb = new System.Text.StringBuilder();

		float t = 0f;
		// A real-time 0.3 s pause before typing starts. Unscaled time keeps this working while the
		// game is frozen.
		while(t <= 0.3f)
		{
			yield return null;
			t += Time.unscaledDeltaTime;
		}

		if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage != Language.English)
		{
			bool fullyTranslated = true;
			string translatedContentText = string.Empty;

			// If the user has a name, "playername" in the translation is replaced regardless of
			// case. Chinese-region builds use a fixed string instead of the name.
			if(string.IsNullOrEmpty(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name))
			{
				translatedContentText = SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated);
			}
			else
			{
				if(GameGlobals.Region == ReleaseRegion.China)
				{
                    translatedContentText = (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated)).ReplaceInsensitive("playername", "格斗者");
				}
				else
				{
					translatedContentText = (SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(contentText, ref fullyTranslated)).ReplaceInsensitive("playername", SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name);
				}
			}

			// Only a full translation replaces the text. Otherwise the English line is typed and a
			// warning is logged.
			if(fullyTranslated)
			{
				if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.Arabic)
				{
					// Arabic lines are reversed and set right to left, aligned top right and
					// coloured from the gradient's bottom-left colour. Spacing is nudged with
					// caps: a character spacing of -8 becomes -3 and one of 2 becomes 0, while a
					// line spacing of -30 becomes -20 and one of 0 becomes -10.
					contentText = translatedContentText.Reverse();
					_contentTextMesh.isRightToLeft = true;
					_contentTextMesh.alignment = TMPro.TextAlignmentOptions.TopRight;
					_contentTextMesh.color = _contentTextMesh.colorGradient.bottomLeft;
					_contentTextMesh.characterSpacing = Mathf.Min(_contentTextMesh.characterSpacing + 5, 0);
					_contentTextMesh.lineSpacing = Mathf.Min(_contentTextMesh.lineSpacing + 10, -10);
				}
				else
				{
					contentText = translatedContentText;
				}
				// Takes the body font from DynamicAssetsManager whenever a full translation is
				// used.
				_contentTextMesh.font = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetFontData(false, _contentTextMesh.font);
			}
			else
			{
				Debug.LogWarning("Missing translation: " + contentText);
			}
		}

		int i = 0;

		float printTimePassed = 0f;
		int charsToPrint = 0;

		while(i < contentText.Length)
		{
			// GetMouseButton reports a held button. While it is held, the full line is shown, a
			// 0.3 s real-time wait follows, and the job ends.
			if(Input.GetMouseButton(0))
			{
				_contentTextMesh.text = contentText;
				t = 0f;
				while(t <= 0.3f)
				{
					yield return null;
					t += Time.unscaledDeltaTime;
				}
				
				yield break;
			}

			printTimePassed = 0f;
			charsToPrint = 0;
			// Counts real time until at least one character is due. At 40 chars/s, a 1/60 s frame
			// rounds 0.67 up to 1 character, and a 0.05 s frame gives 2.
			while(charsToPrint < 1)
			{
				yield return null;
				printTimePassed += Time.unscaledDeltaTime;
				charsToPrint = Mathf.RoundToInt(printTimePassed * _charPerSec);
			}
			
			// The reveal target, capped at the text length.
			int k = Mathf.Clamp(i + charsToPrint, 0, contentText.Length);
			while(i < k)
			{
				if(contentText[i] == '<')
				{
					// A "<#" opens a 9-character colour tag such as "<#ffff44>", so k grows by 8
					// to print its other 8 characters in the same step. A "</c" starts "</color>",
					// which is 8 characters, so k grows by 7.
					if(contentText[i+1] == '#')
					{
						k += 8;
					}
					else if(contentText[i+2] == 'c')
					{
						k += 7;
					}
				}
				// Caps the target again after a tag has extended it.
				k = Mathf.Clamp(k, 0, contentText.Length);
				sb.Append(contentText[i]);
				i++;
			}


			_contentTextMesh.text = sb.ToString();
		}
		yield break;
	}
}
