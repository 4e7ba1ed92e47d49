/*
 * Sets up one chapter button on the adventure map from its world and chapter data. The button
 * shows only when the chapter's first stage has its requirements met. It then sets the chapter
 * name and mode label, adds a pulsing notice when the next uncleared stage is open, and starts the
 * icon's bounce at a random point. In the editor, selecting the object copies its name into the
 * label and ChapterId.
 */
using UnityEngine;
using System.Collections;
using TMPro;

[SelectionBase]
public class AdventureMapChapterBtn : SolvaraMonoBehaviour 
{
    public int ChapterId;

	public Animation AnimationComp;
	public tk2dUIItem UIItem;
	public tk2dSprite IconSprite;
	public TextMeshPro TextMesh;
	public TextMeshPro ModeTitle;
	public GameObject ModeTitleGO;
    public GameObject OutstandingStageNotificationGO;
    public Transform OutstandingStageNotificationTransform;
    public tk2dSprite OutstandingStageSprite;

	WorldData _world;
	ChapterData _chapter;

	public void Initialise(WorldData associatedWorld, ChapterData associatedChapter)
	{
		_world = associatedWorld;
		_chapter = associatedChapter;

        // The button shows only when the chapter exists, has stages, and its first stage's
        // requirements pass. In every other case the object is deactivated.
        if(_chapter != null &&
            _chapter.Stages.Length > 0 &&
            StageDataUtility.IsRequirementCleared(_chapter.Stages[0].Requirements, 0))
		{
			gameObject.SetActive(true);

            if(SolvaraMonoSingleton<PersistentDataController>.Instance.User.PreferredLanguage == Language.English)
            {
                TextMesh.text = _chapter.Name;
            }
            else
            {
                // For any language other than English, line breaks in the chapter name become
                // spaces.
                TextMesh.text = _chapter.Name.Replace('\n', ' ');
            }
			UIItem.OnClick += HandleOnClick;

			// i stops at the first stage not cleared. For example, with three stages and the first
			// two cleared, i is 2; if all are cleared, i equals the length and no notice is shown.
			int i = 0;
			while(i < _chapter.Stages.Length && StageDataUtility.IsStageCleared(_chapter.Stages[i], _chapter.CreationTimestamp))
			{
				i++;
			}

			if(i < _chapter.Stages.Length && StageDataUtility.IsRequirementCleared(_chapter.Stages[i].Requirements, 0))
			{
				AnimateHasOutstandingStage();
			}

			if(associatedChapter.ModeAllowed == MutiplayerModeType.MultiOnly)
			{
				ModeTitle.text = "CO OP";
			}
			else if(associatedChapter.ModeAllowed == MutiplayerModeType.SingleOnly)
			{
				ModeTitle.text = "SP ONLY";
			}
			else
			{
				ModeTitleGO.SetActive(false);
			}

			if(!string.IsNullOrEmpty(associatedChapter.Icon))
			{
				IconSprite.SetSprite(associatedChapter.Icon);
			}

			AnimationState animClip = AnimationComp["MapIconBounce"];
			// Starting each icon's bounce at a random time keeps the chapter buttons out of step
			// with each other.
			animClip.time = Random.Range(0f, animClip.length);
			AnimationComp.Play();
		}
		else
		{
			gameObject.SetActive(false);
		}
	}

	void HandleOnClick()
	{
	}

	void AnimateHasOutstandingStage()
	{
        OutstandingStageNotificationGO.SetActive(true);
        Go.to(OutstandingStageNotificationTransform, 2f, new TweenConfig().localRotation(new Vector3(0,0,10), false).setEaseType(EaseType.Punch).setIterations(-1));

		// The exclamation sprite is used in world 0 and, in other worlds, only for chapters with
		// Id 1000 or above.
		if(_world.Id == 0 || (_world.Id > 0 && _chapter.Id >= 1000))
        {
			if(_exclaimationIconSpriteId < 0)
			{
				_exclaimationIconSpriteId = OutstandingStageSprite.GetSpriteIdByName("speechBubbleIconExclaimation");
			}
            OutstandingStageSprite.SetSprite(_exclaimationIconSpriteId);
        }
	}
	/// <summary>
	/// The static cache is shared by every chapter button, so the sprite id is looked up by name
	/// only once.
	/// </summary>
	static int _exclaimationIconSpriteId = -1;

	IEnumerator FloatWorldBtnCoroutine()
    {
        Transform t = IconSprite.transform;
        float timeOffset = Random.Range(0f, 100f);
        Vector3 buf = t.localPosition;

        // The loop ends once the component is destroyed. Until then the icon bobs on y with
        // amplitude 7 and a random phase per button.
        while(this)
        {
            buf.y = Mathf.Sin(timeOffset + Time.timeSinceLevelLoad * 2f) * 7f;
            t.localPosition = buf;
            yield return null;
        }
    }

    void OnDrawGizmosSelected()
    {
        if(!Application.isPlaying)
        {
            TextMesh.text = name;
            // A name that is not a number leaves ChapterId at 0.
            int.TryParse(name, out ChapterId);
        }
    }
}
