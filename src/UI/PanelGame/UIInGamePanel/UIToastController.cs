/*
 * Shows floating combat numbers, a per-turn damage counter, heal toasts and hit effects, drawing
 * them from object pools created in Start, and drives slow-motion time scale. CreateDamageToast is
 * the main path: it adds to the per-turn and match totals and updates the user's best-turn records
 * for the local team. It then spawns a pooled number, tinted by element, that drifts outward, runs
 * an alpha tween and returns to the pool. ResetForNewTurn closes out a turn's damage and hides the
 * counter between turns. StrikeSlowMotion and BossDeathSlowMotion only set a deadline and a target
 * scale; Update applies them each frame against real time, so the slow-down does not stretch its
 * own length.
 */
using ExitGames.Client.Photon;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIToastController : SolvaraMonoSingleton<UIToastController> {
    public AudioClip GetHitSfx;

    public GameObject ToastTextMeshPrefab;
    public GameObject HealToastTextPrefab;
    public GameObject HitEffectPrefab;
    
    /// <summary>
    /// Each element has a top (1) and a bottom (2) gradient color, and GetElementColor returns the
    /// bottom one.
    /// </summary>
    public Color FireElementColor1;
    public Color FireElementColor2;
    public Color GrassElementColor1;
    public Color GrassElementColor2;
    public Color WaterElementColor1;
    public Color WaterElementColor2;
    public Color LightElementColor1;
    public Color LightElementColor2;
    public Color DarkElementColor1;
    public Color DarkElementColor2;

    public GameObject HitCountRootNodeGO;
    public TMPro.TextMeshPro HitCountTextMesh;

    /// <summary>
    /// Counts hits landed by the local team since the last ResetForNewTurn, and also offsets the
    /// depth of each new damage number.
    /// </summary>
    private int _hitCount = 0;   
    /// <summary>
    /// Snapshot of the turn's damage, taken at reset only while a player unit is active.
    /// </summary>
    private int _lastTurnPlayerDmg = 0;
    /// <summary>
    /// Damage dealt by the active team this turn; it feeds the counter text and the local best-turn
    /// record.
    /// </summary>
    private int _totalDmgThisTurn = 0;
    private int _totalDmg = 0;
    private int _totalHeal = 0;
    private int _totalDmgTaken = 0;
    /// <summary>
    /// When false, Update leaves Time.timeScale alone, so pending slow motion is not applied.
    /// </summary>
    private bool _enableTimeScale = true;

    /// <summary>
    /// Shared z for toast text. Damage numbers subtract a small step per hit, and text toasts
    /// subtract 1.
    /// </summary>
    private static readonly float _dmgTextZLayer = -111f;

    public int HitCount {
        get {
            return _hitCount;
        }
    }

    public int PlayerLastTurnDmg {
        get {
            return _lastTurnPlayerDmg;
        }
    }

    public int PlayerTotalDmg {
        get {
            return _totalDmg;
        }
    }

    public int PlayerTotalHeal {
        get {
            return _totalHeal;
        }
    }

    public int PlayerTotalDmgTaken {
        get {
            return _totalDmgTaken;
        }
    }

    public bool EnableTimeScale {
        get {
            return _enableTimeScale;
        }
        set {
            _enableTimeScale = value;
        }
    }

    private bool _damageCountVisible = false;
    private TweenFlow _damageCountTweenFlow;
    private TweenFlow _hitCountTween;

	// Use this for initialization
	void Start () {       
        // The counter stays hidden until the active team's first damage of a turn.
        HitCountRootNodeGO.SetActive(false);

        // Pool sizes bound how many of each can be in use. Damage toasts, text toasts and hit
        // effects return early when their pool's count is zero or less.
        ObjectPoolManager.CreatePool(ToastTextMeshPrefab, 100);
        ObjectPoolManager.CreatePool(HitEffectPrefab, 50);
        ObjectPoolManager.CreatePool(HealToastTextPrefab, 10);

        // Punches the font size to base+7 and shakes the position by 10 units, both at time 0.
        // autoRemoveOnComplete is false so the flow survives to be restarted on every hit, which
        // leaves OnDestroy to free it.
        _hitCountTween = new TweenFlow();
        _hitCountTween.insert(0, new Tween(HitCountTextMesh, 0.5f,
            new TweenConfig().addTweenProperty(new SolvaraGoKitTextMeshProScaleTweenProperty(HitCountTextMesh.fontSize + 7)).setEaseType(EaseType.Punch)));

        _hitCountTween.insert(0, new Tween(HitCountTextMesh.transform, 1f,
            new TweenConfig().shake(new Vector3(10, 10, 0), ShakeType.Position, 1).setEaseType(EaseType.QuintOut)));

        _hitCountTween.autoRemoveOnComplete = false;
    }

    protected override void OnDestroy() {
        // The flow is destroyed only while Go.reference is set.
        if (Go.reference) {
            _hitCountTween.destroy();
        }

        base.OnDestroy();
    }

    public void ResetForNewTurn() {

        _hitCount = 0;

        // Turn damage is carried into PlayerLastTurnDmg only when CurActivePlayerUnitIdx is 0 or
        // more; otherwise the previous value stays.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.CurActivePlayerUnitIdx >= 0) {
            _lastTurnPlayerDmg = _totalDmgThisTurn;
        }

        _totalDmgThisTurn = 0;

        // A still-running show or hide tween is destroyed first, so two alpha tweens never drive
        // the counter at once.
        if (_damageCountTweenFlow != null && _damageCountTweenFlow.state == TweenState.Running) {
            _damageCountTweenFlow.destroy();
        }

        _damageCountVisible = false;
        _damageCountTweenFlow = SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HitCountRootNodeGO, 0.3f, 0f);
    }

    public void CreateDamageToast(DamageObject damageObj) {

        // Only damage from the team whose turn it is feeds the counter; that team's first hit in a
        // turn shows the counter almost instantly.
        if (damageObj.Originator != null && damageObj.Originator.TeamIndex == SolvaraMonoSingleton<CoreGameManager>.Instance.CurActiveTeamIdx) {
            if (!_damageCountVisible) {

                _damageCountVisible = true;
                HitCountRootNodeGO.SetActive(true);

                if (_damageCountTweenFlow != null && _damageCountTweenFlow.state == TweenState.Running) {
                    _damageCountTweenFlow.destroy();
                }

                _damageCountTweenFlow = SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(HitCountRootNodeGO, 0.0001f, 1f);
            }

            _totalDmgThisTurn += damageObj.OriginalDmg + damageObj.AdditionalDmg;

            // Above 10000 the counter shows thousands with one decimal; for example, 12345 gives
            // "12.3k", while 10000 itself stays "10000".
            if (_totalDmgThisTurn > 10000) {
                HitCountTextMesh.text = (_totalDmgThisTurn / 1000f).ToString("#.#k");
            } else {
                HitCountTextMesh.text = _totalDmgThisTurn.ToString();
            }

            _hitCountTween.restart();
        }

        // The local team's own hits add to damage dealt and to the best-turn damage and hit
        // records, and any other team's hits add to damage taken. Damage with no originator counts
        // toward neither.
        if (damageObj.Originator != null) {
            if (damageObj.Originator.TeamIndex == CoreGameManager.Setup.TeamIdx) {

                // This compares against _totalDmgThisTurn, which grows only while the local team
                // is the active one.
                if (_totalDmgThisTurn > PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostDamage) {
                    PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostDamage = _totalDmgThisTurn;
                }

                ++_hitCount;
                PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostHits = Mathf.Max(PersistentDataController.Instance.User.Records.ClientUpdated.OneTurnMostHits, _hitCount);

                _totalDmg += (damageObj.OriginalDmg + damageObj.AdditionalDmg);
            } else {
                if (damageObj.Originator.TeamIndex != CoreGameManager.Setup.TeamIdx) {
                    _totalDmgTaken += (damageObj.OriginalDmg + damageObj.AdditionalDmg);
                }
            }
        }
        
        ObjectPool pool = ObjectPoolManager.GetPool(ToastTextMeshPrefab);

        // With nothing left in the pool no number is shown, but the totals above have already been
        // applied.
        if (pool.Count <= 0) {
            return;
        }

        GameObject obj = ObjectPoolManager.InstantiateGO(ToastTextMeshPrefab);
        TMPro.TextMeshPro textMesh = obj.GetComponent<TMPro.TextMeshPro>();

        bool useK = false;

        // The K form uses integer division of the original damage; for example, 25400 gives "25K".
        // The choice rests on the full total, so the count-up coroutine keeps the same format.
        if ((damageObj.OriginalDmg + damageObj.AdditionalDmg) > 10000) {
            useK = true;
        }

        if (!useK) {
            textMesh.text = damageObj.OriginalDmg.ToString();
        } else {
            textMesh.text = (damageObj.OriginalDmg / 1000).ToString() + "K";
        }
        
        // Pooled objects return with the text, size and colors of their last use, so each is set
        // again here. 79 is also the base size that the count-up coroutine scales from.
        textMesh.fontSize = 79;

        // The element comes from the damage itself, then the attacker, then the target; if none of
        // these is set it stays Dark.
        var elem = ElementEnum.Dark;

        if (damageObj.Element != null) {
            elem = damageObj.Element.Value;
        } else if (damageObj.Originator) {
            elem = damageObj.Originator.AssignedUnitData.Elem;
        } else if (damageObj.Target) {
            elem = damageObj.Target.AssignedUnitData.Elem;
        }

        if (elem == ElementEnum.Dark) {
            TMPro.VertexGradient gradiant = textMesh.colorGradient;
            gradiant.topLeft = DarkElementColor1;
            gradiant.topRight = DarkElementColor1;
            gradiant.bottomLeft = DarkElementColor2;
            gradiant.bottomRight = DarkElementColor2;
            textMesh.colorGradient = gradiant;
            textMesh.color = Color.white;
        } else if (elem == ElementEnum.Fire) {
            TMPro.VertexGradient gradiant = textMesh.colorGradient;
            gradiant.topLeft = FireElementColor1;
            gradiant.topRight = FireElementColor1;
            gradiant.bottomLeft = FireElementColor2;
            gradiant.bottomRight = FireElementColor2;
            textMesh.colorGradient = gradiant;
            textMesh.color = Color.white;
        } else if (elem == ElementEnum.Nature) {
            TMPro.VertexGradient gradiant = textMesh.colorGradient;
            gradiant.topLeft = GrassElementColor1;
            gradiant.topRight = GrassElementColor1;
            gradiant.bottomLeft = GrassElementColor2;
            gradiant.bottomRight = GrassElementColor2;
            textMesh.colorGradient = gradiant;
            textMesh.color = Color.white;
        } else if (elem == ElementEnum.Light) {
            TMPro.VertexGradient gradiant = textMesh.colorGradient;
            gradiant.topLeft = LightElementColor1;
            gradiant.topRight = LightElementColor1;
            gradiant.bottomLeft = LightElementColor2;
            gradiant.bottomRight = LightElementColor2;
            textMesh.colorGradient = gradiant;
            textMesh.color = Color.white;
        } else if (elem == ElementEnum.Water) {
            TMPro.VertexGradient gradiant = textMesh.colorGradient;
            gradiant.topLeft = WaterElementColor1;
            gradiant.topRight = WaterElementColor1;
            gradiant.bottomLeft = WaterElementColor2;
            gradiant.bottomRight = WaterElementColor2;
            textMesh.colorGradient = gradiant;
            textMesh.color = Color.white;
        }
       
        // The number starts 10–20 units out along a random direction inside the unit circle, then
        // drifts up to 100 more units along it over 0.9 s.
        Vector2 dir = UnityEngine.Random.insideUnitCircle;
        Vector2 offset = dir * UnityEngine.Random.Range(10f, 20f);
        // Each later hit sits 0.001 lower in z; for example, hit 3 is at -111.003.
        textMesh.transform.position = new Vector3(
            damageObj.WorldPos.x + offset.x, damageObj.WorldPos.y + offset.y, _dmgTextZLayer - (_hitCount * 0.001f));

        Go.to(textMesh.transform, 0.9f, new TweenConfig().localPosition(dir * 100, true).setEaseType(EaseType.QuartOut));
        // The alpha tween starts at 0.7 s and lasts 0.3 s, ending at 1.0 s, just before the object
        // goes back to the pool at 1.01 s.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(obj, 0.3f, 1f, 0, delay: 0.7f);

        // With bonus damage, the number counts up from the original damage to the total; otherwise
        // the original stays.
        if (damageObj.AdditionalDmg != 0) {
            StartCoroutine(TweenDamageNumberCoroutine(textMesh, damageObj.OriginalDmg, damageObj.OriginalDmg + damageObj.AdditionalDmg, 0.4f, 0.1f, useK));
        }

        ObjectPoolManager.RecycleToPool(obj, 1.01f);
    }

    /// <summary>
    /// Waits for delay, then over duration eases the shown value from "from" to "to", while the
    /// font scales from 1 toward 1.25 of 79 (0.75 if the value falls). With the 0.1 s delay and 0.4
    /// s duration passed in, 1000 to 1500 finishes 0.5 s after spawn, before the fade. The last
    /// frame can overshoot, so the exact final text is written after the loop; the font keeps its
    /// last scaled size.
    /// </summary>
    private IEnumerator TweenDamageNumberCoroutine(TMPro.TextMeshPro textMesh, int from, int to, float duration, float delay, bool useK) {
        yield return new WaitForSeconds(delay);

        float t = 0;
        float valD = to - from;
        float scaleD = to > from ? 0.25f : -0.25f;

        while (t < duration) {
            t += Time.deltaTime;
            int val = (int)Quadratic.EaseOut(t, from, valD, duration);

            string str = string.Empty;

            if (!useK) {
                str = val.ToString();
            } else {
                str = (val / 1000).ToString() + "K";
            }

            // Text is reassigned only when the digits change, sparing TextMeshPro a rebuild on
            // unchanged frames.
            if (!str.Equals(textMesh.text)) {
                textMesh.text = str;
            }

            float scale = Exponential.EaseOut(t, 1, scaleD, duration);
            textMesh.fontSize = 79 * scale;

            yield return null;
        }

        textMesh.text = useK ? (to / 1000).ToString() + "K" : to.ToString();
    }

    /// <summary>
    /// Uses the damage-number pool with caller colors and a font of 79 × scale; for example, the
    /// default 0.8 gives 63.2. The toast sits 1 unit below the damage layer in z, drifts up to 50
    /// units over 1.5 s, runs its alpha tween from 1.2 s to 1.5 s, and returns to the pool at 1.6
    /// s.
    /// </summary>
    public void CreateTextToast(Vector2 position, string text, Color color1, Color color2, float scale = 0.8f) {

        ObjectPool pool = ObjectPoolManager.GetPool(ToastTextMeshPrefab);
        if (pool.Count <= 0) {
            return;
        }

        GameObject obj = ObjectPoolManager.InstantiateGO(ToastTextMeshPrefab);
        TMPro.TextMeshPro textMesh = obj.GetComponent<TMPro.TextMeshPro>();

        textMesh.text = text;
        
        textMesh.fontSize = 79 * scale;

        TMPro.VertexGradient gradiant = textMesh.colorGradient;
        gradiant.topLeft = color1;
        gradiant.topRight = color1;
        gradiant.bottomLeft = color2;
        gradiant.bottomRight = color2;
        textMesh.colorGradient = gradiant;
        textMesh.color = Color.white;
        
        Vector2 dir = UnityEngine.Random.insideUnitCircle;
        Vector2 offset = dir * UnityEngine.Random.Range(0f, 20f);
        textMesh.transform.position = new Vector3(
            position.x + offset.x, position.y + offset.y, _dmgTextZLayer - 1f);

        Go.to(textMesh.transform, 1.5f, new TweenConfig().localPosition(dir * 50, true).setEaseType(EaseType.QuadOut));
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(obj, 0.3f, 1f, 0, delay: 1.2f);

        ObjectPoolManager.RecycleToPool(obj, 1.6f);
    }

    /// <summary>
    /// Heal toasts skip the pool-count check, and the toast's PlayCoroutine runs on this
    /// controller. Only heals for the local team add to PlayerTotalHeal.
    /// </summary>
    public void CreateHealTextToast(Vector2 position, int amt, int teamIdx) {
        GameObject obj = ObjectPoolManager.InstantiateGO(HealToastTextPrefab, position, Quaternion.identity);
        HealToastText healToast = obj.GetComponent<HealToastText>();
        healToast.HealAmtText.text = amt.ToString();
        StartCoroutine(healToast.PlayCoroutine());

        if (teamIdx == CoreGameManager.Setup.TeamIdx) {
            _totalHeal += amt;
        }
    }

    /// <summary>
    /// Same as the overload above, but reparents the toast under parent when one is given.
    /// </summary>
    public void CreateHealTextToast(Transform parent, Vector2 position, int amt, int teamIdx) {
        GameObject obj = ObjectPoolManager.InstantiateGO(HealToastTextPrefab, position, Quaternion.identity);

        if (parent != null) {
            obj.transform.parent = parent;
        }

        HealToastText healToast = obj.GetComponent<HealToastText>();
        healToast.HealAmtText.text = amt.ToString();
        StartCoroutine(healToast.PlayCoroutine());

        if (teamIdx == CoreGameManager.Setup.TeamIdx) {
            _totalHeal += amt;
        }
    }

    /// <summary>
    /// Any element outside the five listed returns white.
    /// </summary>
    public Color GetElementColor(ElementEnum element) {
        if (element == ElementEnum.Dark) {
            return DarkElementColor2;
        } else if (element == ElementEnum.Fire) {
            return FireElementColor2;
        } else if (element == ElementEnum.Nature) {
            return GrassElementColor2;
        } else if (element == ElementEnum.Light) {
            return LightElementColor2;
        } else if (element == ElementEnum.Water) {
            return WaterElementColor2;
        }

        return Color.white;
    }

    /// <summary>
    /// Uses the attacker's element, so dmgObj.Originator must be set.
    /// </summary>
    public void CreateHitEffect(DamageObject dmgObj, float maxRadius = 100f) {

        ObjectPool pool = ObjectPoolManager.GetPool(HitEffectPrefab.gameObject);

        if (pool.Count <= 0) {
            return;
        }

        GameObject obj = ObjectPoolManager.InstantiateGO(HitEffectPrefab.gameObject);
        AbilityHitEffect hitEffect = obj.GetComponent<AbilityHitEffect>();
        hitEffect.Activate(dmgObj.WorldPos, dmgObj.Originator.AssignedUnitData.Elem, maxRadius);
    }

    /// <summary>
    /// Deadline in realtimeSinceStartup; -1 means no slow motion has been requested yet.
    /// </summary>
    float _slowMotionTillTime = -1;
    float _slowTargetTimescale = 0.1f;
    bool _lerpSlowMotionRecovery = false;

    public void StrikeSlowMotion() {
        // A strike never extends or overrides a window still running, including a boss-death one;
        // otherwise it gives 0.5 s at half speed.
        if (Time.realtimeSinceStartup > _slowMotionTillTime) {
            _slowMotionTillTime = Time.realtimeSinceStartup + 0.5f;
            _slowTargetTimescale = 0.5f;
            _lerpSlowMotionRecovery = false;
        }
    }

    /// <summary>
    /// Overrides any current window with 2 s at 0.2 speed, followed by a gradual return instead of
    /// a snap back.
    /// </summary>
    public void BossDeathSlowMotion() {
        _slowMotionTillTime = Time.realtimeSinceStartup + 2.0f;
        _slowTargetTimescale = 0.2f;
        _lerpSlowMotionRecovery = true;
    }

	// Update is called once per frame
	void Update () {

        // While either end panel is showing, time scale is left as it is.
        if ((SolvaraMonoSingletonPanel<PvpEndPanel>.Reference != null && SolvaraMonoSingletonPanel<PvpEndPanel>.Instance.IsShowing) ||
            (SolvaraMonoSingletonPanel<StageEndPanel>.Reference != null && SolvaraMonoSingletonPanel<StageEndPanel>.Instance.IsShowing)) {
            return;
        }

        if (!_enableTimeScale) {
            return;
        }

        // After a boss-death window, each frame closes unscaledDeltaTime × 2 of the gap to 1,
        // about 3% per frame at 60 fps, until a later strike clears the flag.
        if (Time.realtimeSinceStartup < _slowMotionTillTime) {
            Time.timeScale = _slowTargetTimescale;
        } else if (_lerpSlowMotionRecovery) {
            Time.timeScale = UnityEngine.Mathf.Lerp(Time.timeScale, 1f, Time.unscaledDeltaTime * 2f);
        } else {
            Time.timeScale = 1;
        }
    }
}
