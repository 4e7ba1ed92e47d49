/*
 * Plays the PvP match intro: both players' names and unit icons slide in from opposite edges
 * around a centre league badge, which then zooms out while the node fades and particles play.
 * Activate does all setup at once: it fills the two panels, sets the league icon or text, and
 * pushes every name and icon _moveAmount units to the side. It then starts the coroutine that
 * tweens them back by the same amount. Setup.TeamIdx decides where the local user appears: team 1
 * puts the user in panel 1, any other value in panel 2. The sequence lasts 3.3 s before the node
 * is hidden and onComplete runs.
 */
using System.Collections;
using System;
using UnityEngine;
using TMPro;

public class UIPvpStartTitleAnimation : BaseTitleAnimation
{
    [SerializeField]
    private AudioClip _fanfareSfx;
    [SerializeField]
    private tk2dSprite _fader;

    [SerializeField]
    private Transform _player1RootTransform;
    [SerializeField]
    private TextMeshPro _player1TextMesh;
    [SerializeField]
    private TeamPanelUnitIcon[] _player1UnitIcons;

    [SerializeField]
    private Transform _player2RootTransform;
    [SerializeField]
    private TextMeshPro _player2TextMesh;
    [SerializeField]
    private TeamPanelUnitIcon[] _player2UnitIcons;

    [SerializeField]
    private GameObject _centerImageNodeGO;
    [SerializeField]
    private Transform _centerImageNodeTransform;
    [SerializeField]
    private tk2dSprite _leagueIcon;
    [SerializeField]
    private TextMeshPro _leagueTextmesh;

    [SerializeField]
    private ParticleSystem _particleSystem;

    /// <summary>
    /// The offset is added in Activate and tweened back in the coroutine; both use this field, so
    /// items return exactly to their placed x.
    /// </summary>
    private float _moveAmount = 1400;

    public override Coroutine Activate(Action onComplete = null)
    {
        _activationNodeGO.SetActive(true);

        _fader.color = Color.black;

        if (CoreGameManager.Setup.TeamIdx == 1)
        {
            UpdateDisplay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, CoreGameManager.Setup.Team1StartingUnits, _player1TextMesh, _player1UnitIcons);
            UpdateDisplay(CoreGameManager.Setup.OpponentName, CoreGameManager.Setup.Team2StartingUnits, _player2TextMesh, _player2UnitIcons);
        }
        else
        {
            UpdateDisplay(CoreGameManager.Setup.OpponentName, CoreGameManager.Setup.Team1StartingUnits, _player1TextMesh, _player1UnitIcons);
            UpdateDisplay(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name, CoreGameManager.Setup.Team2StartingUnits, _player2TextMesh, _player2UnitIcons);
        }

        // Duel mode sets both the sprite and the text. Other modes only replace the text with the
        // league name from ArenaService and keep the icon's current sprite.
        if (CoreGameManager.Setup.GameMode == GameModeEnum.Duel)
        {
            _leagueIcon.SetSprite("iconMapLiveDuel");
            _leagueTextmesh.text = "Live Duel";
        }
        else
        {
            _leagueTextmesh.text = SolvaraMonoSingleton<ArenaService>.Instance.LeagueToString(SolvaraMonoSingleton<ArenaService>.Instance.MyLeague);
        }

        // Panel 1 items start 1400 units to the right, and panel 2 items 1400 units to the left;
        // for example, a name at x = -300 moves to x = 1100.
        var pos = _player1TextMesh.transform.localPosition;
        pos.x += _moveAmount;
        _player1TextMesh.transform.localPosition = pos;
        for (int i = 0; i < _player1UnitIcons.Length; i++)
        {
            pos = _player1UnitIcons[i].transform.localPosition;
            pos.x += _moveAmount;
            _player1UnitIcons[i].transform.localPosition = pos;
        }

        pos = _player2TextMesh.transform.localPosition;
        pos.x -= _moveAmount;
        _player2TextMesh.transform.localPosition = pos;
        for (int i = 0; i < _player2UnitIcons.Length; i++)
        {
            pos = _player2UnitIcons[i].transform.localPosition;
            pos.x -= _moveAmount;
            _player2UnitIcons[i].transform.localPosition = pos;
        }

        tk2dUIAudioManager.Instance.Play(_fanfareSfx);
        return StartCoroutine(ActivateCoroutine(onComplete));
    }

    private IEnumerator ActivateCoroutine(Action onComplete)
    {
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_centerImageNodeGO, 2, 0, 1);
        Go.to(_centerImageNodeTransform, 2, new TweenConfig().scale(new Vector3(1.1f, 1.1f, 1)));

        // Root transforms drift the last 50 units into place over 4 s, outlasting the 3.3 s
        // sequence.
        Go.from(_player1RootTransform, 4, new TweenConfig()
           .localPosition(new Vector3(50, 0, 0), true));
        Go.from(_player2RootTransform, 4, new TweenConfig()
           .localPosition(new Vector3(-50, 0, 0), true));

        // The relative move of -_moveAmount undoes the offset added in Activate and brings the
        // name back to its placed x over 1.5 s.
        Go.to(_player1TextMesh.transform, 1.5f, new TweenConfig()
            .localPosition(new Vector3(-_moveAmount, 0, 0), true)
            .setEaseType(EaseType.ExpoOut));
        for (int i = 0; i < _player1UnitIcons.Length; i++)
        {
            // Panel 1 icons stagger in order: icon i waits i * 0.1 + 0.1 s, so the first starts at
            // 0.1 s and the third at 0.3 s.
            Go.to(_player1UnitIcons[i].transform, 1.5f, new TweenConfig()
                .localPosition(new Vector3(-_moveAmount, 0, 0), true)
                .setEaseType(EaseType.ExpoOut)
                .setDelay(i * 0.1f + 0.1f));
        }

        Go.to(_player2TextMesh.transform, 1.5f, new TweenConfig()
            .localPosition(new Vector3(_moveAmount, 0, 0), true)
            .setEaseType(EaseType.ExpoOut));
        for (int i = 0; i < _player2UnitIcons.Length; i++)
        {
            // Panel 2 staggers in reverse: with 3 icons, icon 0 waits 0.4 s and icon 2 waits 0.2
            // s, so the last icon moves first.
            Go.to(_player2UnitIcons[i].transform, 1.5f, new TweenConfig()
                .localPosition(new Vector3(_moveAmount, 0, 0), true)
                .setEaseType(EaseType.ExpoOut)
                .setDelay((_player2UnitIcons.Length - i) * 0.1f + 0.1f));
        }

        yield return new WaitForSeconds(2);

        // Exit: the whole node gets an alpha tween while the centre badge scales to 10x over 1 s
        // and the particles play; the 1.3 s wait covers the zoom.
        SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(_activationNodeGO, 0.7f, 0);
        Go.to(_centerImageNodeTransform, 1, new TweenConfig()
            .scale(new Vector3(10, 10, 1))
            .setEaseType(EaseType.ExpoOut));
        _particleSystem.Play();
        yield return new WaitForSeconds(1.3f);

        _activationNodeGO.SetActive(false);

        if (onComplete != null)
            onComplete();
    }

    /// <summary>
    /// Fills one panel. It sets the name, then for each icon slot shows the matching unit's sprite
    /// and level, or a blank sprite and empty level text. Units beyond the number of icon slots are
    /// ignored.
    /// </summary>
    private void UpdateDisplay(string name, UserUnitData[] unitDatas, TextMeshPro textmesh, TeamPanelUnitIcon[] icons)
    {
        textmesh.text = name;
        for (int i = 0; i < icons.Length; i++)
        {
            // Slots past the end of unitDatas, or holding null, fall to the blank branch.
            if (i < unitDatas.Length && unitDatas[i] != null)
            {
                var unitIconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(unitDatas[i].UnitNum);
                icons[i].IconSprite.SetSprite(unitIconSpriteCollection, unitDatas[i].UnitNum.ToString());

                UnitData unitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData(unitDatas[i].UnitNum);
                // The level comes from the unit's stored data, using the exp curve and max level
                // of the local game unit data; the text then reads, for example, "Lv 12".
                var level = unitDatas[i].CalculateCurLvl(unitData.ExpCurve, unitData.MaxLvl);
                icons[i].LevelTextMesh.text = "Lv " + level;
            }
            else
            {
                // The blank sprite is looked up in unit 1's icon collection.
                var iconSpriteCollection = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetIconSpriteCollectionByUnit(1);
                icons[i].IconSprite.SetSprite(iconSpriteCollection, "blank");
                icons[i].LevelTextMesh.text = string.Empty;
            }
        }
    }
}
