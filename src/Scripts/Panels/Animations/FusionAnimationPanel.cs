/*
 * Plays the result sequence for a unit fusion inside a stacked panel. The caller fills
 * MainUnitInitialClone, MainUnitFused, MaterialUnitsNum and Multiplier, then calls AnimateIn,
 * which claims a stack slot, fades the background to black and starts FusionAnimationCoroutine.
 * The coroutine picks a title, flies material portraits into the main portrait, then either swaps
 * the portrait on evolution or counts up experience, and finally floats the skill lines built by
 * ConstructSkillStringsThatLeveled. The skip button sets _skip, which WaitForSecondsCoroutine and
 * each stage check to cut delays short. The background button closes the panel through AnimateOut,
 * but only after the coroutine has set _enableInput at its end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class FusionAnimationPanel : StackablePanel<FusionAnimationPanel>
{
	public GameObject VisibleNodeGO;

	public tk2dUIItem BackgroundBtn;
	public tk2dUIItem SkipBtn;

	public FusionAnimationMaterialUnitItem MaterialUnitItemTemplate;

	public TMPro.TextMeshPro TitleTextMesh;
	public TMPro.TextMeshPro MultiplierTextMesh;

	public SpriteRenderer UnitSprite;
	public tk2dSprite UnitSpriteShadow;

	public ParticleSystem FusionParticleSystem;
	public ParticleSystem FlareParticleSystem;
	public ParticleSystem BackgroundParticleSystem;

	public UnitStatsPane StatsPane;
	
	public TMPro.TextMeshPro SkillUpTextMesh;
	public ParticleSystem SkillUpTextEffectParticleSystem;

	[SerializeField]
	private AudioClip _animationSfx;
	
	/// <summary>
	/// Read without null checks by the coroutine and AnimateOut, so it must be set together with
	/// MainUnitFused before AnimateIn. The exp count-up writes into its Exp field, and AnimateOut
	/// clears the reference.
	/// </summary>
	[System.NonSerialized]
	public UserUnitData MainUnitInitialClone;
	[System.NonSerialized]
	public UserUnitData MainUnitFused;
	[System.NonSerialized]
	public int[] MaterialUnitsNum;
	/// <summary>
	/// Consulted only when the unit number stays the same, to choose the EXP title.
	/// </summary>
	[System.NonSerialized]
	public float Multiplier = 1f;
	
	private bool _skip;
	private bool _enableInput;
	private bool _isInitialised;
	/// <summary>
	/// Holds the spawned skill-up texts, which outlive the coroutine and are destroyed by
	/// AnimateOut once the screen is black.
	/// </summary>
	private List<GameObject> _objectsToCleanUp = new List<GameObject>(10);
	
	public override void AnimateIn(float offset = 0f)
	{
		// A second call while showing would start another coroutine and claim a second stack slot.
		if (_isShowing)
		{
			return;
		}
		_isShowing = true;
		
		//Take Stack
		for (int i = StackablePanelStacks.Stacks.Length - 1; i >= 0; --i)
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
		// Each stack level sits 50 units nearer the camera, so stack 2 lands at z = -600 and draws
		// over lower panels.
		transform.localPosition = new Vector3(0f, 0f, -500f - (_stackId * 50f));
		
		VisibleNodeGO.SetActive(false);
		
		_backgroundFader.gameObject.SetActive(true);
		_backgroundFader.color = Color.clear;
		Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));
		
		// The click handlers are attached once, so repeated showings don't stack duplicate
		// handlers.
		if (!_isInitialised)
		{
			_isInitialised = true;
			
			BackgroundBtn.OnClick += () =>
			{
				if (_enableInput)
				{
					AnimateOut(true);
				}
			};
			SkipBtn.OnClick += () =>
			{
				_skip = true;
			};
		}
		
		StartCoroutine(FusionAnimationCoroutine());
	}

	public override void AnimateOut(bool setInactive)
	{
		if (!_isShowing)
		{
			return;
		}
		_isShowing = false;

		// Frees the slot at once, even though the fade-out tweens are still running.
		StackablePanelStacks.Stacks[_stackId] = null;
		_stackId = -1;
		transform.parent = null;
		
		// Fades to black first, so hiding the node and destroying the texts happen unseen before
		// the fade back to clear.
		var normalReturnTween = Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.black)));
		normalReturnTween.setOnCompleteHandler((fadeToBlackTween) =>
		{
			BackgroundParticleSystem.Stop();
			VisibleNodeGO.SetActive(false);
			for (int i = 0; i < _objectsToCleanUp.Count; ++i)
			{
				Destroy(_objectsToCleanUp[i]);
			}
			_objectsToCleanUp.Clear();
			var tween = Go.to(_backgroundFader, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
			tween.setOnCompleteHandler((fadeToClearTween) =>
			{
				// Parks the panel off-screen instead of deactivating it.
				transform.localPosition = new Vector3(-2000f, -2000f, 0f);
			});
		});

		// When the unit evolved, the unit description panel is opened for the fused unit, and its
		// back button leads to the inventory panel.
		if (MainUnitFused.UnitNum != MainUnitInitialClone.UnitNum)
		{
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowUserUnit;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = MainUnitFused;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn();
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = SolvaraMonoSingletonPanel<UnitsInventoryPanel>.Instance;
		}
		MainUnitInitialClone = null;
		MainUnitFused = null;
	}

	private IEnumerator FusionAnimationCoroutine()
	{
		_enableInput = false;
		_skip = false;
	
		// Holds the pre-fusion unit's data for the title and the first stats display. It is
		// replaced with the fused unit's data only on the evolution path.
		UnitData fusedGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnitInitialClone.UnitNum);
		bool isEvolving = MainUnitInitialClone.UnitNum != MainUnitFused.UnitNum;
		if (isEvolving)
		{
			// Rarity 4 or more gives ULTRA RARE, 3 gives MEGA RARE, 2 gives RARE, and anything
			// lower gives SUCCESS!.
			if (fusedGameUnitData.Rarity >= 4)
			{
				TitleTextMesh.text = "ULTRA RARE";
				MultiplierTextMesh.text = string.Empty;
			}
			else if (fusedGameUnitData.Rarity >= 3)
			{
				TitleTextMesh.text = "MEGA RARE";
				MultiplierTextMesh.text = string.Empty;
			}
			else if (fusedGameUnitData.Rarity >= 2)
			{
				TitleTextMesh.text = "RARE";
				MultiplierTextMesh.text = string.Empty;
			}
			else
			{
				TitleTextMesh.text = "SUCCESS!";
				MultiplierTextMesh.text = string.Empty;
			}
		}
		else
		{
			// The thresholds sit just under 3, 2 and 1.5, so a multiplier of 2.0 shows EXCELLENT!
			// with EXP 2X, and 1.0 shows SUCCESS! with no multiplier.
			if (Multiplier > 2.9f)
			{
				TitleTextMesh.text = "FANTASTIC!";
				MultiplierTextMesh.text = "EXP 3X";
			}
			else if (Multiplier > 1.9f)
			{
				TitleTextMesh.text = "EXCELLENT!";
				MultiplierTextMesh.text = "EXP 2X";
			}
			else if (Multiplier > 1.4f)
			{
				TitleTextMesh.text = "GREAT!";
				MultiplierTextMesh.text = "EXP 1.5X";
			}
			else
			{
				TitleTextMesh.text = "SUCCESS!";
				MultiplierTextMesh.text = string.Empty;
			}
		}

		var buf = Vector3.zero;

		Sprite sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnitInitialClone.UnitNum);
		if (sprite != null)
		{
			UnitSprite.sprite = sprite;
			var portraitWidth = UnitSprite.sprite.bounds.size.x;
			buf = UnitSpriteShadow.scale;
			// The shadow is stretched to 1.2 times the portrait's width. A 4-wide portrait over a
			// shadow whose boundsData[1].x is 2 gives scale x = 2.4.
			buf.x = portraitWidth / UnitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
			UnitSpriteShadow.scale = buf;
		}

		StatsPane.UpdateUIWithAddition(fusedGameUnitData, MainUnitInitialClone);

		//Intially hide all animation UI elements
		TitleTextMesh.gameObject.SetActive(false);
		MultiplierTextMesh.gameObject.SetActive(false);
		MaterialUnitItemTemplate.gameObject.SetActive(false);
		SkillUpTextMesh.text = string.Empty;
		SkipBtn.gameObject.SetActive(true);
		// This wait matches the 0.7 s fade to black started in AnimateIn, so the node appears on a
		// black screen.
		yield return new WaitForSeconds(0.7f);

		//Animate the animation parent in
		VisibleNodeGO.gameObject.SetActive(true);
		BackgroundParticleSystem.Play();
		Go.to(_backgroundFader, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(Color.clear)));
		yield return new WaitForSeconds(0.5f);

		//Sfx and muting
		tk2dUIAudioManager.Instance.FadeBgmForSeconds(7f, 0.25f);
		tk2dUIAudioManager.Instance.Play(_animationSfx);
		
		//Start sly materials in
		float depth = -5f;
		var evolveMats = new List<FusionAnimationMaterialUnitItem>(MaterialUnitsNum.Length);
		for (int i = 0; i < MaterialUnitsNum.Length; ++i)
		{
			if (_skip) break;

			sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MaterialUnitsNum[i]);
			// A unit with no portrait gets no item, but its index still reserves a horizontal
			// slot.
			if (sprite != null)
			{
				var newMat = Instantiate(MaterialUnitItemTemplate) as FusionAnimationMaterialUnitItem;
				newMat.gameObject.SetActive(true);
				newMat.transform.parent = MaterialUnitItemTemplate.transform.parent;
				newMat.UnitSprite.sprite = sprite;
				evolveMats.Add(newMat);
				buf = newMat.transform.localPosition;
				// Spreads items evenly across -400..400 using integer division. With 3 materials
				// the step is 800/4 = 200, giving x = -200, 0 and 200. With 2 materials the step
				// is 266, giving -134 and 132.
				buf.x = ((i + 1) * (800 / (MaterialUnitsNum.Length + 1))) - 400f;
				buf.y = Random.Range(40f, 680f);
				buf.z = depth;
				depth -= 0.1f;
				newMat.transform.localPosition = buf;
				buf.x = 0.66f;
				buf.y = 0.66f;
				buf.z = 0.66f;
				newMat.UnitSprite.transform.localScale = buf;
				Go.to(newMat.UnitSprite.transform, 1f, new TweenConfig().scale(buf, false).setEaseType(EaseType.ElasticOut));

				buf = newMat.Flare.transform.localPosition;
				// Lifts the flare to the top edge of the portrait, which is scaled to 0.66.
				buf.y = (newMat.UnitSprite.sprite.bounds.size.y/2f)*0.66f;
				newMat.Flare.transform.localPosition = buf;

				var size = Mathf.Max(newMat.UnitSprite.sprite.bounds.size.x, newMat.UnitSprite.sprite.bounds.size.y);
				// Sizes the flare to the portrait's larger side. It starts at half that scale and
				// springs out to full size.
				buf.y = buf.x = size / newMat.Flare.CurrentSprite.boundsData[1].x;
				buf.z = 1f;
				newMat.Flare.scale = buf*0.5f;
				Go.to(newMat.Flare, 1f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteScaleTweenProperty(buf, false)).setEaseType(EaseType.ElasticOut));

				// The from-tweens fade the portrait and the flare in from transparent.
				Go.from(newMat.UnitSprite, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(SolvaraColor.Transparent)));
				Go.from(newMat.Flare, 0.5f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)));
				
				// The stagger delay applies only when there is more than one material.
				if (MaterialUnitsNum.Length > 1)
				{
					yield return StartCoroutine(WaitForSecondsCoroutine(0.3f));
				}
			}
		}
		yield return StartCoroutine(WaitForSecondsCoroutine(0.7f));

		//Start slys in
		buf = UnitSprite.transform.position;
		for (int i = 0; i < evolveMats.Count; ++i)
		{
			if (_skip) break;
			buf.z = evolveMats[i].transform.position.z;
			Go.to(evolveMats[i].transform, 0.7f, new TweenConfig().position(buf, false).scale(Vector3.one * 0.5f, false).setEaseType(EaseType.QuartIn));
			Go.to(evolveMats[i].UnitSprite, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitUnitySpriteColorTweenProperty(SolvaraColor.Transparent)).setEaseType(EaseType.ExpoIn));
			Go.to(evolveMats[i].Flare, 0.7f, new TweenConfig().addTweenProperty(new SolvaraGoKitTk2dBaseSpriteColorTweenProperty(SolvaraColor.Transparent)).setEaseType(EaseType.ExpoIn));
			
			// No delay is added after the last item, since the 0.5 s wait below follows it.
			if (evolveMats.Count > 1 && i != evolveMats.Count - 1)
			{
				yield return StartCoroutine(WaitForSecondsCoroutine(0.15f));
			}
		}
		yield return StartCoroutine(WaitForSecondsCoroutine(0.5f));
		
		//Fusion happens
		if (!_skip)
		{
			FusionParticleSystem.Play();
		}
		if (isEvolving)
		{
			//Do unit switch
			fusedGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(MainUnitFused.UnitNum);
			yield return StartCoroutine(WaitForSecondsCoroutine(0.5f));
			FlareParticleSystem.Play();
			yield return StartCoroutine(WaitForSecondsCoroutine(1f));

			StatsPane.UpdateUIWithAddition(fusedGameUnitData, MainUnitFused);
			sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(MainUnitFused.UnitNum);
			if (sprite != null)
			{
				UnitSprite.sprite = sprite;
				var portraitWidth = UnitSprite.sprite.bounds.size.x;
				buf = UnitSpriteShadow.scale;
				buf.x = portraitWidth / UnitSpriteShadow.CurrentSprite.boundsData[1].x * 1.2f;
				UnitSpriteShadow.scale = buf;
			}
			BackgroundParticleSystem.Emit(200);
			BackgroundParticleSystem.Play();
			yield return StartCoroutine(WaitForSecondsCoroutine(1f));
		}

		//Show unit and multiplier
		var duration = 1f;
		var titleTweenFlow = new TweenFlow();

		// The font sizes are reset before the elastic scale tweens to 170 and 79, so each showing
		// starts from the same size.
		TitleTextMesh.fontSize = 106;
		MultiplierTextMesh.fontSize = 24;
		TitleTextMesh.gameObject.SetActive(true);
		MultiplierTextMesh.gameObject.SetActive(true);
		titleTweenFlow.insert(0f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(TitleTextMesh.gameObject, duration, 0f, 1f, null, 0f, true, EaseType.Linear));
		titleTweenFlow.insert(0f, Go.to(TitleTextMesh, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(170f, false)).setEaseType(EaseType.ElasticOut)));
		titleTweenFlow.insert(0.5f, SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(MultiplierTextMesh.gameObject, duration, 0f, 1f, null, 0f, true, EaseType.Linear));
		titleTweenFlow.insert(0.5f, Go.to(MultiplierTextMesh, duration, new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(79f, false)).setEaseType(EaseType.ElasticOut)));
		titleTweenFlow.play();
		yield return StartCoroutine(WaitForSecondsCoroutine(0.7f));

		//Do exp gain animation
		if (!isEvolving)
		{
			var initialExp = MainUnitInitialClone.Exp;
			var expGained = MainUnitFused.Exp - initialExp;
			var initialLvl = MainUnitInitialClone.CalculateCurLvl(fusedGameUnitData.ExpCurve, fusedGameUnitData.MaxLvl);
			var fusedLvl = MainUnitFused.CalculateCurLvl(fusedGameUnitData.ExpCurve, fusedGameUnitData.MaxLvl);
			// Completing the flow snaps the title texts to their final alpha and scale before the
			// count-up.
			titleTweenFlow.complete(); //completes the units alpha tweens for eg
			
			// The duration grows with levels gained, clamped to 1..6 s. A gain of 2 levels gives
			// 0.8 × 3 = 2.4 s, no level gives 0.8 raised to 1, and 10 levels gives 8.8 capped at
			// 6.
			var tweenDuration = Mathf.Clamp(0.8f * (fusedLvl - initialLvl + 1), 1f, 6f);
			var timePassed = 0f;
			while (timePassed < tweenDuration)
			{
				if (_skip)
				{
					// Skipping jumps straight to the final exp, and the last UI update in this
					// pass still shows it.
					timePassed = tweenDuration;
				}
				else
				{
					timePassed += Time.deltaTime;
				}
				// For example, starting at 100 exp with 50 gained, halfway through shows 125.
				MainUnitInitialClone.Exp = initialExp + Mathf.RoundToInt(Mathf.Lerp(0f, expGained, timePassed / tweenDuration));
				StatsPane.UpdateUIWithAddition(fusedGameUnitData, MainUnitInitialClone);
				yield return null;
			}
		}
		// Passing false makes the lines show the fused unit's levels.
		string[] skillsThatLeveled = ConstructSkillStringsThatLeveled(false, fusedGameUnitData, MainUnitInitialClone, MainUnitFused);
		if (skillsThatLeveled.Length > 0)
		{
			var textMeshTweens = new List<AbstractTween>(5);
			buf = Vector3.zero;
			buf.z = -0.1f;
			for (int i = 0; i < skillsThatLeveled.Length; ++i)
			{
				if (i > 0)
				{
					// A 0.5 s stagger separates texts, except before the first.
					yield return StartCoroutine(WaitForSecondsCoroutine(0.5f));
				}
				var newTextMesh = Instantiate(SkillUpTextMesh) as TMPro.TextMeshPro;
				newTextMesh.text = skillsThatLeveled[i];
				newTextMesh.transform.parent = UnitSprite.transform;
				newTextMesh.transform.localPosition = buf;
				buf.z -= 0.1f;
				if (!_skip)
					textMeshTweens.Add(SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(newTextMesh.gameObject, 0.4f, 0f, 1f, null, 0f, true, EaseType.Linear));
				// This is a relative move, so text i rises 600 - 50i above its start: the first by
				// 600, the second by 550.
				textMeshTweens.Add(Go.to(newTextMesh.transform, 1.2f, new TweenConfig().localPosition(new Vector3(0f, 600f - (i * 50f), 0f), true).setEaseType(EaseType.QuintOut)));
				_objectsToCleanUp.Add(newTextMesh.gameObject);
			}
			yield return StartCoroutine(WaitForSecondsCoroutine(1.2f));
			for (int i = 0; i < textMeshTweens.Count; ++i)
			{
				// The tweens are forced to their ends so every text rests in its final place
				// before input is enabled.
				textMeshTweens[i].complete();
			}
		}

		//Stop particle systems
		FlareParticleSystem.Stop();
		FusionParticleSystem.Stop();
		// Material items are destroyed here, but the skill texts stay until AnimateOut.
		for (int i = 0; i < evolveMats.Count; ++i)
		{
			Destroy(evolveMats[i].gameObject);
		}
		SkipBtn.gameObject.SetActive(false);
		// From this point, the background button can close the panel.
		_enableInput = true;
	}

	private string[] ConstructSkillStringsThatLeveled(bool displayInitial, UnitData gameUnitData, UserUnitData initialUnit, UserUnitData finalUnit)
	{
		var skillStrings = new List<string>(5);

		UserUnitData displayUnit;
		if (displayInitial)
		{
			displayUnit = initialUnit;
		}
		else
		{
			displayUnit = finalUnit;
		}
		// Comparing the unit data before and after catches skills that changed on evolution even
		// when their level did not rise.
		var initialGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(initialUnit.UnitNum);
		var finalGameUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(finalUnit.UnitNum);

		//SS
		if (finalUnit.SSLvl > initialUnit.SSLvl
			|| initialGameUnitData.SS.Equals(finalGameUnitData.SS) == false)
		{
			// A line is added when the level rose or the skill itself differs between the two
			// units. Labels come from gameUnitData, and levels come from displayUnit.
			skillStrings.Add(gameUnitData.SS + " Lv " + displayUnit.SSLvl);
		}

		//FS
		if ((finalUnit.FSLvl > initialUnit.FSLvl)
			|| (initialGameUnitData.FS.Equals(finalGameUnitData.FS) == false))
		{
			skillStrings.Add(gameUnitData.FS + " Lv " + displayUnit.FSLvl);
		}
		
		//PS
		if (gameUnitData.Passives != null)
		{
			// A passive is listed when its level rose, or when its index lies past the pre-fusion
			// passives, meaning it is new to the evolved unit.
			for (int i = 0; i < finalGameUnitData.Passives.Length; ++i)
			{
				if (finalUnit.GetPSLvl(i) > initialUnit.GetPSLvl(i))
				{
					skillStrings.Add(gameUnitData.Passives[i] + " Lv " + displayUnit.GetPSLvl(i));
				}
				else if (i >= initialGameUnitData.Passives.Length)
				{
					skillStrings.Add(gameUnitData.Passives[i] + " Lv " + displayUnit.GetPSLvl(i));
				}
			}
		}

		// The four blessing stats are summed. Going from 3 to 5 adds "Spark's Blessing Lv 5", or
		// "Lv 3" when displayInitial is set. A first blessing always shows the final total.
		var initialBlessing = initialUnit.HpBless+initialUnit.AtkBless+initialUnit.SpdBless+initialUnit.RecBless;
		var finalBlessing = finalUnit.HpBless+finalUnit.AtkBless+finalUnit.SpdBless+finalUnit.RecBless;
		if (finalBlessing > initialBlessing)
		{
			if (initialBlessing > 0)
			{
				if (displayInitial)
				{
					skillStrings.Add("Spark's Blessing Lv " + initialBlessing);
				}
				else
				{
					skillStrings.Add("Spark's Blessing Lv " + finalBlessing);
				}
			}
			else
			{
				skillStrings.Add("Spark's Blessing Lv " + finalBlessing);
			}
		}

		return skillStrings.ToArray();
	}
	
	private IEnumerator WaitForSecondsCoroutine(float duration)
	{
		var t = duration;
		// Stops early as soon as _skip is set, which makes every wait in the sequence collapse to
		// at most one frame.
		while (t > 0f && !_skip)
		{
			t -= Time.deltaTime;
			yield return null;
		}
	}
}
