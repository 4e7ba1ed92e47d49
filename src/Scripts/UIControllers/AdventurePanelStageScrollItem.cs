/*
 * Fills one stage row of the adventure panel from a StageData and its ChapterData, and keeps the
 * selected world, chapter and stage on the item so other code can read them through the public
 * properties. SetUI sets every text in one pass: a level label, the title, a boss portrait scaled
 * into a fixed box, the discounted stamina cost, the wave count, a reward line for uncleared
 * stages, a chapter bonus line, and the brightness of the single-player and co-op buttons based on
 * the chapter's allowed mode.
 */
using System;
using UnityEngine;

public class AdventurePanelStageScrollItem : SolvaraMonoBehaviour
{
    [SerializeField] private GameObject _stageClearedGO;
    [SerializeField] private SpriteRenderer _iconUnitySprite;
    [SerializeField] private TMPro.TextMeshPro _levelText;
    [SerializeField] private TMPro.TextMeshPro _title;
    [SerializeField] private TMPro.TextMeshPro _bonusTestMesh;
    [SerializeField] private TMPro.TextMeshPro _rewardTestMesh;
    [SerializeField] private TMPro.TextMeshPro _staminaTextMesh;
    [SerializeField] private TMPro.TextMeshPro _wavesTextMesh;
    [SerializeField] private TMPro.TextMeshPro _descriptionTextMesh;
    [SerializeField] private tk2dUIItem _startSPBtn;
    [SerializeField] private tk2dUIItem _startCoOpBtn;
    
    public SpriteRenderer Icon { get { return this._iconUnitySprite; } }
    public tk2dUIItem StartSPBtn { get { return this._startSPBtn; } }
    public tk2dUIItem StartCoOpBtn { get { return this._startCoOpBtn; } }
    public WorldData AssociatedWorldData { get; set; }
    public ChapterData AssociatedChapterData { get; set; }
    public StageData AssociatedStageData { get; set; }
    
    public void SetUI(StageData stageData, ChapterData chapterData, int difficulty)
    {
        // The world comes from the AdventurePanel singleton's current selection, not from a
        // parameter, so that panel must have a world selected before rows are filled.
        this.AssociatedWorldData = SolvaraMonoSingletonPanel<AdventurePanel>.Instance.SelectedWorld;
        this.AssociatedChapterData = chapterData;
        this.AssociatedStageData = stageData;
        
        // The number is whatever follows the last '-' in the stage id, so "3-7" gives "7"; an id
        // with no '-' gives LastIndexOf -1 and the whole id is used. Only worlds with Id 1 or more
        // and chapters below 1000 get the "Stage <chapter>-<n>" form, such as "Stage 3-7". Every
        // other case shows "Level 7".
        if (this.AssociatedWorldData != null && this.AssociatedWorldData.Id >= 1)
        {
            if (this.AssociatedChapterData.Id < 1000)
            {
                this._levelText.text = "Stage " + chapterData.Id + "-" + stageData.Id.Substring(stageData.Id.LastIndexOf("-") + 1);
            }
            else
            {
                this._levelText.text = "Level " + stageData.Id.Substring(stageData.Id.LastIndexOf("-") + 1);
            }
        }
        else
        {
            this._levelText.text = "Level " + stageData.Id.Substring(stageData.Id.LastIndexOf("-") + 1);
        }
        
        this._title.text = stageData.Name == null ? "???" : stageData.Name;
        
        int stageBossUnitId = 0;
        if (stageData.BossUnitId > 0)
        {
            stageBossUnitId = stageData.BossUnitId;
        }
        
        this._iconUnitySprite.sprite = SolvaraMonoSingleton<DynamicAssetsManager>.Instance.GetPortraitSpriteByUnit(stageBossUnitId);
        // Scales uniformly so the portrait fits a 140 by 145 box: a 280 by 290 sprite gives
        // min(0.5, 0.5) = 0.5, and a 140 by 200 sprite gives min(1, 0.725) = 0.725.
        float iconScale = Mathf.Min( (140f / this._iconUnitySprite.sprite.rect.width ), (145f / this._iconUnitySprite.sprite.rect.height));
        this._iconUnitySprite.transform.localScale = new Vector3(iconScale, iconScale, 1f);
        int staminaCost = stageData.StaminaReq;
        
        if (chapterData.StaminaDiscount > 0f)
        {
            // The discount is the fraction taken off, and the result is floored: 10 stamina with a
            // 0.25 discount gives floor(7.5) = 7.
            staminaCost = Mathf.FloorToInt( ( (float)staminaCost * ( 1f - chapterData.StaminaDiscount ) ) );
        }
        
        this._staminaTextMesh.text = staminaCost.ToString();
        this._wavesTextMesh.text = stageData.NumWaves.ToString();
        
        // A cleared stage shows the cleared marker and no reward. Otherwise gems take priority
        // over orbs, and the unit name is plural only above one.
        if (StageDataUtility.IsStageCleared(stageData, chapterData.CreationTimestamp, difficulty))
        {
            this._stageClearedGO.SetActive(true);
            this._rewardTestMesh.text = string.Empty;
        }
        else
        {
            this._stageClearedGO.SetActive(false);
            if (stageData.GemReward > 0)
            {
                this._rewardTestMesh.text = "Reward: " + stageData.GemReward.ToString() + ( ( stageData.GemReward > 1 ) ? " Gems" : " Gem" );
            }
            else if (stageData.OrbReward > 0)
            {
                this._rewardTestMesh.text = "Reward: " + stageData.OrbReward.ToString() + ((stageData.OrbReward > 1) ? " Orbs" : " Orb");
            }
            else
            {
                this._rewardTestMesh.text = string.Empty;
            }
        }
        
        // A bonus line is built only while PromotionEndTime is earlier than the server timestamp.
        // Only the first positive bonus is shown, checked in the order coins, XP, stamina.
        if (chapterData.PromotionEndTime < SolvaraMonoSingleton<GeneralService>.Instance.ServerTimestamp)
        {
            if (chapterData.CoinBonus > 0f)
            {
                // Coin and XP bonuses show the total multiplier, so CoinBonus 0.5 gives "150%
                // COINS". The stamina case shows what is left to pay, so a 0.25 discount gives
                // "75% STAMINA".
                this._bonusTestMesh.text = ((1f + chapterData.CoinBonus) * 100f).ToString("###") + "% COINS";
            }
            else if (chapterData.XPBonus > 0f)
            {
                this._bonusTestMesh.text = ((1f + chapterData.XPBonus) * 100f).ToString("###") + "% EXP";
            }
            else if (chapterData.StaminaDiscount > 0f)
            {
                this._bonusTestMesh.text = ((1f - chapterData.StaminaDiscount) * 100f).ToString("###") + "% STAMINA";
            }
            else
            {
                this._bonusTestMesh.text = string.Empty;
            }
        }
        else
        {
            this._bonusTestMesh.text = string.Empty;
        }
        
        this._descriptionTextMesh.text = stageData.Description;
		
        // The button for the mode the chapter does not allow is passed 0.6 instead of 1, which
        // dims its text. Chapters with any other mode value get 1 for both buttons.
        if (chapterData.ModeAllowed == MutiplayerModeType.MultiOnly)
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startCoOpBtn.gameObject, 0f, 1f, null, 0f, true, EaseType.Linear);
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startSPBtn.gameObject, 0f, 0.6f, null, 0f, true, EaseType.Linear);
        }
        else if (chapterData.ModeAllowed == MutiplayerModeType.SingleOnly)
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startCoOpBtn.gameObject, 0f, 0.6f, null, 0f, true, EaseType.Linear);
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startSPBtn.gameObject, 0f, 1f, null, 0f, true, EaseType.Linear);
        }
        else
        {
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startCoOpBtn.gameObject, 0f, 1f, null, 0f, true, EaseType.Linear);
            SolvaraGoKit.TweenTk2dTextMeshProInstancesAlphaRecursively(this._startSPBtn.gameObject, 0f, 1f, null, 0f, true, EaseType.Linear);
        }
    }
}
