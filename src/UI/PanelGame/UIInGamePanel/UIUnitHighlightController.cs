/*
 * Marks the active unit with two expanding rings. Two highlight sprites are cloned lazily from a
 * template, parented to the unit and animated by looping coroutines run as Jobs, with the second
 * running 0.15 s behind the first. HighlightUnit restarts both animations and picks owner or
 * remote art from CoreGameManager; OffHighlight stops them, then unparents and hides the sprites.
 * The two sprite ids are looked up once into static fields, so later instances reuse them.
 */
using ExitGames.Client.Photon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIUnitHighlightController : SolvaraMonoSingleton<UIUnitHighlightController> {

    public tk2dSprite ActiveUnitHighlightSpriteTemplate;

    /// <summary>
    /// Slot 0 leads and slot 1 trails; slots are filled only through GetHighlightSprite.
    /// </summary>
    private tk2dSprite[] _activeUnitHighlightSprite = new tk2dSprite[2];
    
    private Job _highlightUnitJob;
    private Job _highlightUnitJob2;
    private static int _ownerUnitHighlightSpriteId = -1;
    private static int _remoteUnitHighlightSpriteId = -1;

    // Use this for initialization
    void Start() {
        if (_ownerUnitHighlightSpriteId < 0) {
            _ownerUnitHighlightSpriteId = GetHighlightSprite(0).GetSpriteIdByName("unitHighlight");
            _remoteUnitHighlightSpriteId = GetHighlightSprite(0).GetSpriteIdByName("unitHighlightRemote");
        }

        GetHighlightSprite(0).gameObject.SetActive(false);
        GetHighlightSprite(1).gameObject.SetActive(false);
    }

    private tk2dSprite GetHighlightSprite(int i) {
        if (_activeUnitHighlightSprite[i] == null) {
            _activeUnitHighlightSprite[i] = Instantiate(ActiveUnitHighlightSpriteTemplate) as tk2dSprite;
        }

        return _activeUnitHighlightSprite[i];
    }

    public void HighlightUnit(UnitEntity unit) {

        // Both jobs are created and cleared together, so checking the first covers the second.
        if (_highlightUnitJob != null) {
            _highlightUnitJob.Kill();
            _highlightUnitJob2.Kill();
        }

        // A null unit only stops the animations; the sprites stay in place until OffHighlight.
        if (unit == null) {
            return;
        }

        _highlightUnitJob = Job.Make(HighlightUnitCoroutine(GetHighlightSprite(0), unit));
        _highlightUnitJob2 = Job.Make(HighlightUnitCoroutine(GetHighlightSprite(1), unit, 0.15f));

        // The art follows ownership of the manager's current active player unit, not of the unit
        // passed in.
        if (SolvaraMonoSingleton<CoreGameManager>.Instance.IsOwnerOfCurActivePlayerUnit) {
            GetHighlightSprite(0).SetSprite(_ownerUnitHighlightSpriteId);
            GetHighlightSprite(1).SetSprite(_ownerUnitHighlightSpriteId);
        } else {
            GetHighlightSprite(0).SetSprite(_remoteUnitHighlightSpriteId);
            GetHighlightSprite(1).SetSprite(_remoteUnitHighlightSpriteId);
        }
    }    

    public void OffHighlight() {
        if (_highlightUnitJob != null) {
            _highlightUnitJob.Kill();
            _highlightUnitJob2.Kill();
            _highlightUnitJob = null;
            _highlightUnitJob2 = null;
        }

        // Unparenting first means the sprites are not destroyed along with a unit that is later
        // removed.
        GetHighlightSprite(0).transform.parent = null;
        GetHighlightSprite(1).transform.parent = null;
        GetHighlightSprite(0).gameObject.SetActive(false);
        GetHighlightSprite(1).gameObject.SetActive(false);
    }

    private IEnumerator HighlightUnitCoroutine(tk2dSprite sprite, UnitEntity unit, float delay = 0) {

        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }

        if (!sprite.gameObject.activeSelf) {
            sprite.gameObject.SetActive(true);
        }

        sprite.transform.parent = unit.transform;
        sprite.transform.localPosition = new Vector3(0, 0, 0.1f);

        // Scales the sprite so that its boundsData[1].x spans 2.2 radii; for example, radius 40
        // with 100 gives 0.88.
        float highlightSpriteNormScale = unit.Radius * 2.2f / sprite.CurrentSprite.boundsData[1].x;

        float scaleDownTime = 1.5f;
        // The first pass shrinks from 8.5× the normal scale and later passes from 1.9×. Each pass
        // takes 1.5 s while alpha falls from 1 to 0, and the loop runs until its job is killed.
        float fromScale = highlightSpriteNormScale * 8.5f;
        float toScale = highlightSpriteNormScale;        

        while (true) {

            float whileLoopStartTime = Time.time;

            while (Time.time - whileLoopStartTime < scaleDownTime) {
                var scaleVal = Exponential.EaseOut(Time.time - whileLoopStartTime, fromScale, toScale - fromScale, scaleDownTime);
                sprite.scale = new Vector3(scaleVal, scaleVal, 1);
                
                var color = sprite.color;
                color.a = Mathf.Lerp(1, 0, (Time.time - whileLoopStartTime) / scaleDownTime);
                sprite.color = color;
                yield return null;
            }                                    

            fromScale = highlightSpriteNormScale * 1.9f;
        }
    }
}
