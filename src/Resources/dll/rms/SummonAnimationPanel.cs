/*
 * Plays the full-screen summon reveal for a batch of summoned units and then hands off to the next
 * screen. AnimateIn claims a free slot in the shared StackablePanelStacks array, fades the
 * background to black and starts AnimationCoroutine. The coroutine picks the highest-rarity unit
 * and scales the effects by its rarity: title, portal colour, particle counts and disc sprite. It
 * then waits for the close button, which sets _skip. It finally opens SummonMultiResultPanel for a
 * batch or UnitDescriptionPanel for a single unit, and calls AnimateOut. RotateTransformJob runs
 * beside it, reading _slowRotations and _isShowing to decide when to slow down and when to stop.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class SummonAnimationPanel : StackablePanel<SummonAnimationPanel>
{
	[SerializeField]
	private tk2dUIItem _closePanelBtn;

	[SerializeField]
	private GameObject _visibleNodeGO;

	[SerializeField]
	private Transform _motifTransform;

	[SerializeField]
	private tk2dSprite _motifGlowSprite;

	[SerializeField]
	private ParticleSystem _motifParticle;

	[SerializeField]
	private Transform _portalTransform;

	[SerializeField]
	private tk2dSprite _portalSprite;

	[SerializeField]
	private ParticleSystem _starParticle;

	[SerializeField]
	private ParticleSystem _multiStarParticle;

	[SerializeField]
	private ParticleSystem _lightningStormParticle;

	[SerializeField]
	private ParticleSystem _portalLightningParticle;

	[SerializeField]
	private tk2dSprite _diskSprite;

	[SerializeField]
	private ParticleSystem _diskSpriteTrailParticle;

	[SerializeField]
	private Transform _diskTravelStartPoint;

	[SerializeField]
	private Transform _diskTravelMidPoint;

	[SerializeField]
	private Transform _diskTravelBouncePoint;

	[SerializeField]
	private Transform _diskTravelEndPoint;

	[SerializeField]
	private GameObject _floorCrackGO;

	[SerializeField]
	private Transform _floorCrackTransform;

	[SerializeField]
	private tk2dSprite _floorCrackRockSprite;

	[SerializeField]
	private tk2dSprite _floorCrackSprite;

	[SerializeField]
	private ParticleSystem _floorSmashParticle;

	[SerializeField]
	private ParticleSystem _diskSpriteReactionParticle;

	[SerializeField]
	private ParticleSystem _diskSpriteExplosionParticle;

	[SerializeField]
	private ParticleSystem _diskSpriteElectricParticle;

	[SerializeField]
	private ParticleSystem _sunraysParticle;

	[SerializeField]
	private ParticleSystem _glowParticle;

	[SerializeField]
	private GameObject _handNode;

	[SerializeField]
	private Transform _handSpriteTransform;

	[SerializeField]
	private GameObject _unitNode;

	[SerializeField]
	private SpriteRenderer _unitSprite;

	[SerializeField]
	private TMPro.TextMeshPro _rarityTextMesh;

	[SerializeField]
	private AudioClip _summonCrashAudioSfx;

	[SerializeField]
	private AudioClip _summonCrashRareAudioSfx;

	[SerializeField]
	private AudioClip _summonAppearAudioSfx;

	/// <summary>
	/// Set by the close button. AnimationCoroutine clears it at its start and again before the unit
	/// reveal, so one tap ends only one waiting stage.
	/// </summary>
	private bool _skip;

	/// <summary>
	/// Guards the close-button subscription so repeated AnimateIn calls do not add duplicate
	/// handlers.
	/// </summary>
	private bool _isInitialised;

	/// <summary>
	/// Raised when the disc lands, moving every RotateTransformJob from its speed-up phase into its
	/// slow-down phase.
	/// </summary>
	private bool _slowRotations;

	private static readonly Color rare3Color1 = new Color(1f, 1f, 0.8f, 1f);

	private static readonly Color rare3Color2 = new Color(0.93f, 0.72f, 0.36f, 1f);

	private static readonly Color rare4Color1 = new Color(1f, 1f, 0.8f, 1f);

	private static readonly Color rare4Color2 = new Color(1f, 0.88f, 0f, 1f);

	private static readonly Color rare5Color1 = SolvaraColor.Critical1;

	private static readonly Color rare5Color2 = SolvaraColor.Critical2;

	public UserUnitData[] SummonedUnits { get; set; }

	public override void AnimateIn(float offset = 0f)
	{
		if (_isShowing)
		{
			return;
		}
		_isShowing = true;
		// Scans from the top slot down and takes the first empty slot that is slot 0 or sits
		// directly above an occupied one. For example, [A, null, null] gives _stackId 1.
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; i--)
		{
			if (StackablePanelStacks.Stacks[i] == null)
			{
				if (i == 0 || StackablePanelStacks.Stacks[i - 1] != null)
				{
					_stackId = i;
					StackablePanelStacks.Stacks[i] = this;
					break;
				}
			}
		}
		transform.parent = SolvaraMonoSingleton<CameraAnchor>.Instance.CenterAnchor.transform;
		// Each stack slot sits 50 units further along negative z, so slot 1 is at -550. This keeps
		// stacked panels at distinct depths.
		transform.localPosition = new Vector3(0f, 0f, -500f - _stackId * 50f);
		_visibleNodeGO.SetActive(false);
		_backgroundFader.gameObject.SetActive(true);
		_backgroundFader.color = Color.clear;
		// The scene setup under the coroutine's first 0.7 s wait happens while this fade to black
		// runs.
		Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));
		if (!_isInitialised)
		{
			_isInitialised = true;
			_closePanelBtn.OnClick += delegate
			{
				_skip = true;
			};
		}
		StartCoroutine(AnimationCoroutine());
	}

	public override void AnimateOut(bool setInactive)
	{
		if (_isShowing)
		{
			_isShowing = false;
			// Frees the stack slot so the next panel's slot search can reuse it.
			StackablePanelStacks.Stacks[_stackId] = null;
			_stackId = -1;
			transform.parent = null;
			// Fades to black, hides the effects, fades back to clear, and finally parks the panel
			// at (-2000, -2000) off screen.
			Tween tween = Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));
			tween.setOnCompleteHandler(delegate
			{
				_visibleNodeGO.SetActive(false);
				Tween tween2 = Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
				tween2.setOnCompleteHandler(delegate
				{
					transform.localPosition = new Vector3(-2000f, -2000f, 0f);
				});
			});
			// Cleared only after AnimationCoroutine has already passed the array to the next
			// panel.
			SummonedUnits = null;
		}
	}

	private IEnumerator AnimationCoroutine()
	{
		_skip = false;
		UserUnitData strongestSummon = null;
		if (SummonedUnits != null)
		{
			int highestRarity = 0;
			// The strict > keeps the first unit on ties. Because highestRarity starts at 0, a unit
			// needs rarity above 0 to be chosen.
			for (int i = 0; i < SummonedUnits.Length; i++)
			{
				UnitData localGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(SummonedUnits[i].UnitNum);
				if (localGameUnitData.Rarity > highestRarity)
				{
					highestRarity = localGameUnitData.Rarity;
					strongestSummon = SummonedUnits[i];
				}
			}
		}
		UnitData unitGameData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(strongestSummon.UnitNum);
		bool showRareTitle = false;
		// The thresholds are checked highest first, so rarity 5 or more gets the mega title, 4 the
		// super title and 3 the rare title. Below 3, showRareTitle stays false and the text is
		// never shown.
		if (unitGameData.Rarity >= 5)
		{
			_rarityTextMesh.text = "MEGA RARE!";
			showRareTitle = true;
			VertexGradient vertexColor = default(VertexGradient);
			vertexColor.topLeft = rare5Color1;
			vertexColor.topRight = rare5Color1;
			vertexColor.bottomLeft = rare5Color2;
			vertexColor.bottomRight = rare5Color2;
			_rarityTextMesh.enableVertexGradient = true;
			_rarityTextMesh.colorGradient = vertexColor;
		}
		else if (unitGameData.Rarity >= 4)
		{
			_rarityTextMesh.text = "SUPER RARE!";
			showRareTitle = true;
			VertexGradient vertexColor = default(VertexGradient);
			vertexColor.topLeft = rare4Color1;
			vertexColor.topRight = rare4Color1;
			vertexColor.bottomLeft = rare4Color2;
			vertexColor.bottomRight = rare4Color2;
			_rarityTextMesh.enableVertexGradient = true;
			_rarityTextMesh.colorGradient = vertexColor;
		}
		else if (unitGameData.Rarity >= 3)
		{
			_rarityTextMesh.text = "RARE!";
			showRareTitle = true;
			VertexGradient vertexColor = default(VertexGradient);
			vertexColor.topLeft = rare3Color1;
			vertexColor.topRight = rare3Color1;
			vertexColor.bottomLeft = rare3Color2;
			vertexColor.bottomRight = rare3Color2;
			_rarityTextMesh.enableVertexGradient = true;
			_rarityTextMesh.colorGradient = vertexColor;
		}
		// The title stays hidden until the disc launches and showRareTitle reveals it.
		_rarityTextMesh.gameObject.SetActive(false);
		Sprite portraitSpriteByUnit = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(strongestSummon.UnitNum);
		if (portraitSpriteByUnit != null)
		{
			_unitSprite.sprite = portraitSpriteByUnit;
			Vector3 localPosition = _unitSprite.transform.localPosition;
			// Resets the drift left by the previous run's relative 200-unit rise tween.
			localPosition.y = 0f;
			_unitSprite.transform.localPosition = localPosition;
		}
		// Puts every animated element back to its start state, because the same panel instance
		// replays for each summon.
		_slowRotations = false;
		_handNode.SetActive(false);
		_motifGlowSprite.color = SolvaraColor.Transparent;
		_portalSprite.scale = Vector3.zero;
		_portalTransform.localRotation = Quaternion.identity;
		_motifTransform.localRotation = Quaternion.identity;
		_unitNode.SetActive(false);
		_floorCrackGO.SetActive(false);
		_diskSprite.gameObject.SetActive(true);
		_diskSprite.transform.localScale = new Vector3(0f, 0f, 1f);
		yield return new WaitForSeconds(0.7f);
		// Lifts the black fade as the effects node appears.
		Go.to(_backgroundFader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
		_visibleNodeGO.SetActive(true);
		// Rarity 4 or more gets the storm and rare crash sound at once. Lower rarities get the
		// plain crash sound 0.7 s later. Both branches fade the BGM the same way.
		if (unitGameData.Rarity >= 4)
		{
			_lightningStormParticle.Play();
			tk2dUIAudioManager.Instance.Play(_summonCrashRareAudioSfx);
			tk2dUIAudioManager.Instance.FadeBgmForSeconds(8f, 0.25f);
		}
		yield return new WaitForSeconds(0.7f);
		if (unitGameData.Rarity < 4)
		{
			tk2dUIAudioManager.Instance.Play(_summonCrashAudioSfx);
			tk2dUIAudioManager.Instance.FadeBgmForSeconds(8f, 0.25f);
		}
		Go.to(_motifGlowSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(new Color(1f, 1f, 0.67f, 0.32f))).setEaseType(EaseType.BackOut));
		if (unitGameData.Rarity >= 3)
		{
			_motifParticle.Emit(150);
		}
		else
		{
			_motifParticle.Emit(50);
		}
		Vector3 localScale = new Vector3(4f, 4f, 1f);
		// A batch of more than one unit doubles the portal target scale from 4 to 8.
		if (SummonedUnits.Length > 1)
		{
			localScale *= 2f;
		}
		Go.to(_portalSprite, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(localScale, false)));
		// The portal spins at -2 and the motif at 0.5 a quarter second later, so they turn
		// opposite ways at different rates.
		StartCoroutine(RotateTransformJob(_portalTransform, -2f));
		yield return new WaitForSeconds(0.25f);
		StartCoroutine(RotateTransformJob(_motifTransform, 0.5f));
		// Rare branches add a 0.25 s wait before swapping the storm for portal lightning. Red is
		// used for rarity 5 or more, cyan lightning for rarity 4.
		if (unitGameData.Rarity >= 5)
		{
			yield return new WaitForSeconds(0.25f);
			_lightningStormParticle.Stop();
			_portalLightningParticle.Play();
			_portalLightningParticle.startColor = new Color(1f, 0f, 0f, 1f);
			_portalSprite.color = new Color(1f, 0f, 0f, 1f);
		}
		else if (unitGameData.Rarity >= 4)
		{
			yield return new WaitForSeconds(0.25f);
			_lightningStormParticle.Stop();
			_portalLightningParticle.Play();
			_portalLightningParticle.startColor = new Color(0f, 1f, 1f, 1f);
			_portalSprite.color = new Color(1f, 1f, 1f, 1f);
		}
		else
		{
			_portalSprite.color = new Color(1f, 1f, 1f, 1f);
		}
		yield return new WaitForSeconds(0.75f);
		if (SummonedUnits.Length > 1)
		{
			_multiStarParticle.Play();
		}
		_starParticle.Play();
		if (showRareTitle)
		{
			_rarityTextMesh.gameObject.SetActive(true);
			_rarityTextMesh.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
			Go.to(_rarityTextMesh.transform, 0.5f, new TweenConfig().scale(Vector3.one, false).setEaseType(EaseType.ElasticOut));
		}
		_diskSpriteTrailParticle.Play();
		// Clamp(rarity - 1, 1, 4) maps rarity 1 or 2 to "disc1", 3 to "disc2", and 6 to "disc4".
		_diskSprite.SetSprite("disc" + Mathf.Clamp(unitGameData.Rarity - 1, 1, 4));
		// The 1.1 s trail growth matches the disc's 1.1 s scale-up from zero.
		StartCoroutine(ScaleParticleSizeCoroutine(_diskSpriteTrailParticle, 0f, 600f, 1.1f));
		_diskSprite.transform.localPosition = _diskTravelStartPoint.localPosition;
		Go.to(_diskSprite.transform, 1.1f, new TweenConfig().scale(Vector3.one, false).setEaseType(EaseType.ExpoIn));
		Vector3[] nodes = new Vector3[3]
		{
			_diskTravelStartPoint.position,
			_diskTravelMidPoint.position,
			_diskTravelBouncePoint.position
		};
		GoSpline path = new GoSpline(nodes, false);
		// The disc follows a spline through start, mid and bounce points over 1 s. The wait below
		// ends it there, and the disc is then snapped to the end point as the impact.
		Go.to(_diskSprite.transform, 1f, new TweenConfig().positionPath(path, false, LookAtType.None, null).setEaseType(EaseType.QuartIn));
		yield return new WaitForSeconds(1f);
		// Starts the landing: the rotations slow, the portal shrinks and fades, and the shake,
		// smash and electric effects start together.
		_slowRotations = true;
		Go.to(_portalSprite, 0.25f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(new Vector3(0f, 0f, 1f), false)));
		Color color = _portalSprite.color;
		color.a = 0f;
		Go.to(_portalSprite, 0.25f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(color)));
		_portalLightningParticle.Stop();
		Go.to(_diskSprite.transform, 0.1f, new TweenConfig().localPosition(_diskTravelEndPoint.localPosition, false));
		Go.to(_visibleNodeGO.transform, 0.2f, new TweenConfig().shake(new Vector3(50f, 50f, 0f), ShakeType.Position, 1, false));
		_floorSmashParticle.Play();
		_diskSpriteElectricParticle.Play();
		yield return new WaitForSeconds(0.05f);
		_floorCrackGO.SetActive(true);
		_floorCrackRockSprite.color = SolvaraColor.GetElementColor1(unitGameData.Elem);
		_floorCrackSprite.color = SolvaraColor.GetElementColor2(unitGameData.Elem);
		Go.from(_floorCrackTransform, 0.15f, new TweenConfig().scale(new Vector3(0f, 0f, 1f), false));
		// This wait has no time limit, so the reveal does not continue until the close button sets
		// _skip.
		while (!_skip)
		{
			yield return null;
		}
		tk2dUIAudioManager.Instance.Play(_summonAppearAudioSfx);
		yield return new WaitForSeconds(0.1f);
		_diskSpriteReactionParticle.Play();
		yield return new WaitForSeconds(0.8f);
		_diskSpriteExplosionParticle.Play();
		_diskSpriteElectricParticle.Stop();
		yield return new WaitForSeconds(0.2f);
		_unitNode.SetActive(true);
		_diskSprite.gameObject.SetActive(false);
		_floorCrackGO.SetActive(false);
		_diskSpriteTrailParticle.Stop();
		Tween unitSpriteTween = Go.to(_unitSprite.transform, 10f, new TweenConfig().localPosition(new Vector3(0f, 200f, 0f), true));
		_sunraysParticle.Play();
		_glowParticle.Play();
		// Clears the tap that ended the previous wait. Without this, the reveal below would end at
		// once.
		_skip = false;
		float realtimeSinceStartup = Time.realtimeSinceStartup;
		// Uses real time, so the timeout is 3 s whatever the time scale. A tap ends it sooner.
		while (!_skip && Time.realtimeSinceStartup - realtimeSinceStartup < 3f)
		{
			yield return null;
		}
		// Stops the 10 s rise tween early so the sprite does not keep drifting after the reveal.
		unitSpriteTween.destroy();
		_sunraysParticle.Stop();
		_glowParticle.Stop();
		if (SummonedUnits.Length > 1)
		{
			yield return new WaitForSeconds(0.5f);
			// The array is handed over before AnimateOut nulls SummonedUnits.
			SolvaraMonoSingletonPanel<SummonMultiResultPanel>.Instance.SummonedUnits = SummonedUnits;
			SolvaraMonoSingletonPanel<SummonMultiResultPanel>.Instance.AnimateIn(0f);
			AnimateOut(true);
		}
		else
		{
			// A back target that is already set is kept. SummonPanel is used only when none is
			// set.
			if (SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall == null)
			{
				SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<SummonPanel>.Instance;
			}
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = strongestSummon;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.ShowShareBtn = true;
			// The single-unit path records the unit here. In the batch path,
			// SummonMultiResultPanel records each unit.
			SolvaraMonoSingleton<PersistentDataController>.Instance.User.Records.ServerUpdated.AddUnitsOwnBeforeIfNotExist(strongestSummon.UnitNum);
			AnimateOut(true);
		}
	}

	/// <summary>
	/// Rotates a transform about z every frame in three phases. Each phase also ends if the panel
	/// stops showing.
	/// </summary>
	private IEnumerator RotateTransformJob(Transform transform, float direction)
	{
		float timeStarted = Time.timeSinceLevelLoad;
		while (!_slowRotations && _isShowing)
		{
			// Speeds up with the square of elapsed time, capped at 3 s, in degrees per frame. The
			// cap is 3² × 10 = 90 per frame for direction 1, or -180 for the portal's -2.
			transform.Rotate(new Vector3(0f, 0f, Mathf.Pow(Mathf.Min(Time.timeSinceLevelLoad - timeStarted, 3f), 2f) * direction * 10f));
			yield return null;
		}
		timeStarted = Time.timeSinceLevelLoad;
		while (Time.timeSinceLevelLoad - timeStarted < 2.1f && _isShowing)
		{
			// For 2.1 s after _slowRotations, the step is (2.5 - elapsed)² × 10 × direction. That
			// is 62.5 at the start and 1.6 at 2.1 s, for direction 1.
			transform.Rotate(new Vector3(0f, 0f, Mathf.Pow(Mathf.Max(Mathf.Min(2.5f - (Time.timeSinceLevelLoad - timeStarted), 10f), 0f), 2f) * direction * 10f));
			yield return null;
		}
		// Keeps turning at the final slow-down speed of 0.4² × 10 = 1.6 degrees per frame times
		// direction until z is within 1 degree of 0, so the transform settles upright.
		while (Mathf.Abs(Mathf.DeltaAngle(transform.localRotation.eulerAngles.z, 0f)) > 1f && _isShowing)
		{
			transform.Rotate(new Vector3(0f, 0f, Mathf.Pow(Mathf.Max(0.4f, 0f), 2f) * direction * 10f));
			yield return null;
		}
	}

	private IEnumerator WaitForSecondsCoroutine(float duration)
	{
		float t = duration;
		while (t > 0f)
		{
			t -= Time.deltaTime;
			yield return null;
		}
	}

	private IEnumerator ScaleParticleSizeCoroutine(ParticleSystem ps, float begin, float end, float duration)
	{
		float t = 0f;
		while (t < duration)
		{
			t += Time.deltaTime;
			// Each frame sets startSize from the Exponential.EaseIn curve between begin and end
			// over duration.
			ps.startSize = Exponential.EaseIn(t, begin, end - begin, duration);
			yield return null;
		}
	}
}
