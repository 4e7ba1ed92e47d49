/*
 * Renders one chat message into a scroll-list row and handles clicks on that row. UpdateUI picks a
 * layout by message type. For a unit broadcast it parses JSON from the message text, builds a
 * sentence, and lays out a clickable unit badge beside that sentence using measured text widths.
 * Other message types get a single coloured text line with the badge hidden. The two click
 * handlers read the message last stored by UpdateUI, so they do nothing until UpdateUI has been
 * called.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatPanelScrollItem : SolvaraMonoBehaviour
{
	public Text BodyText;
	public tk2dUIItem LeftBtn;

	public tk2dUIItem UnitUIItem;
	public BoxCollider UnityUIItemCollider;
	public tk2dSlicedSprite UnitFrame;
	public TMPro.TextMeshPro UnitNameText;
	public TMPro.TextMeshPro UnitRarityText;
	public Transform UnitStarSpriteTransform;
	public Text AfterText;
	public Transform AfterTextTransform;

	public ChatService.ChatMessage AssociatedMsg
	{
		get;
		set;
	}

	
	/// <summary>
	/// Makes sure the click handlers are subscribed only once, however many times the row is
	/// reused.
	/// </summary>
	private bool _isInitialised;
	/// <summary>
	/// Indexed by the message type enum cast to int, so every enum value used must be lower than
	/// the length of this array.
	/// </summary>
	public static string[] ColorMarkups = { "<color=#eeeeeeff>",
													"<color=#eeeeeeff>",
									                "<color=#00ffffff>",
									                "<color=#ff00ffff>",
									                "<color=#ff3333ff>",
									                "<color=#00ffffff>",
									                "<color=#ffff00ff>",
                                                    "<color=#ff3333ff>"};
	public static string EndColorMarkup = "</color>";
	
	/// <summary>
	/// Returns false when the message is equal to the one already shown, so callers can skip
	/// relayout. A msgMaxLen of zero or less turns off trimming.
	/// </summary>
	public bool UpdateUI( ChatService.ChatMessage chatMsg, int msgMaxLen = -1)
	{
		if (!_isInitialised)
		{
			_isInitialised = true;
			LeftBtn.OnClick += OnLeftBtnClick;
			UnitUIItem.OnClick += OnUnitBtnClick;
		}

		// Passing null after a message clears the row. A second null is caught by this check
		// first.
		if (AssociatedMsg == chatMsg)
			return false;
		AssociatedMsg = chatMsg;
		if (AssociatedMsg == null)
		{
			BodyText.text = string.Empty;
			UnitUIItem.gameObject.SetActive(false);
			return true;
		}
		
		// The badge's own text must be set before its widths are measured, because each position
		// below depends on those widths.
		if( chatMsg.Type == ChatService.ChatMessageTypeEnum.UnitBroadcast )
		{
			UserUnitChatBroadcast unitBroadcast = Newtonsoft.Json.JsonConvert.DeserializeObject<UserUnitChatBroadcast>(chatMsg.Msg);
			UnitData localUnitData = SolvaraMonoSingleton<UnitDataService>.Instance.GetLocalGameUnitData( unitBroadcast.UserUnit.UnitNum );
            switch (unitBroadcast.Type)
            {
                case UserUnitChatBroadcastType.Summon:
                    BodyText.text = ColorMarkups[(int)chatMsg.Type] + unitBroadcast.UserName + " " + SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("has summoned") + " " + EndColorMarkup;
                    AfterText.text = ColorMarkups[(int)chatMsg.Type] + "!" + EndColorMarkup;
                    break;
                case UserUnitChatBroadcastType.Evolve:
                    BodyText.text = ColorMarkups[(int)chatMsg.Type] + unitBroadcast.UserName +" " + SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("has evolved") + " "+ EndColorMarkup;
                    AfterText.text = ColorMarkups[(int)chatMsg.Type] + "!" + EndColorMarkup;
                    break;
                case UserUnitChatBroadcastType.Capture:
                    BodyText.text = ColorMarkups[(int)chatMsg.Type] + unitBroadcast.UserName + " " + SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate("has captured") + " " + EndColorMarkup;
                    AfterText.text = ColorMarkups[(int)chatMsg.Type] + "!" + EndColorMarkup;
                    break;
            }
                
			BodyText.CalculateLayoutInputHorizontal();
			UnitUIItem.gameObject.SetActive(true);

			///SETS POSITION
			Vector3 vec = UnitUIItem.transform.localPosition;
			// Moves the badge to 5 units past the preferred width of the body sentence, so it
			// follows the text whatever its length.
			vec.x = BodyText.cachedTextGenerator.GetPreferredWidth(BodyText.text, BodyText.GetGenerationSettings(Vector2.zero)) + 5;
			UnitUIItem.transform.localPosition = vec;


			///SET DATA
			UnitNameText.text = localUnitData.Name;
			UnitNameText.enableVertexGradient = true;
			TMPro.VertexGradient vert = new TMPro.VertexGradient();
			vert.topLeft = SolvaraColor.ElementColor1[(int)localUnitData.Elem];
			vert.topRight = SolvaraColor.ElementColor1[(int)localUnitData.Elem];
			vert.bottomLeft = SolvaraColor.ElementColor2[(int)localUnitData.Elem];
			vert.bottomRight = SolvaraColor.ElementColor2[(int)localUnitData.Elem];
			UnitNameText.colorGradient = vert;
			UnitRarityText.text = localUnitData.Rarity.ToString();
			vec = UnitRarityText.transform.localPosition;
			// For example, if the name is 100 wide and the rarity is 10 wide, rarity x is 135,
			// star x is 166 and the frame width is 20+25+200+160 = 405.
			vec.x = Utility.CalculateTextWidth(UnitNameText, UnitNameText.text)+35;
			UnitRarityText.transform.localPosition = vec;
			vec = UnitStarSpriteTransform.localPosition;
			vec.x = Utility.CalculateTextWidth(UnitRarityText,UnitRarityText.text) + Utility.CalculateTextWidth(UnitNameText,UnitNameText.text) + 56;
			UnitStarSpriteTransform.localPosition = vec;
			Vector2 vec2 = UnitFrame.dimensions;
			vec2.x = Utility.CalculateTextWidth(UnitRarityText, UnitRarityText.text) * 2 + 25 + Utility.CalculateTextWidth(UnitNameText, UnitNameText.text) * 2 + 160;
			UnitFrame.dimensions = vec2;
			// Flips the height so the collider extends downward. With a frame of (405, h), its
			// center becomes (101.25, -h/4) and its size (202.5, -h/2).
			vec2.y *= -1;
			UnityUIItemCollider.center = vec2 / 4;
			UnityUIItemCollider.size = vec2 / 2;

			// Places the closing text at half the frame width, matching the half-scale used for
			// the collider.
			vec = AfterTextTransform.localPosition;
			vec.x = vec2.x / 2;
			AfterTextTransform.localPosition = vec;
		}

        else if (chatMsg.Type == ChatService.ChatMessageTypeEnum.System)
		{
			// For system messages the text is a translation key, not literal text.
			BodyText.text = ColorMarkups[(int)chatMsg.Type] + SolvaraMonoSingleton<PersistentDataController>.Instance.LanguagePack.Translate(chatMsg.Msg) + EndColorMarkup;
			UnitUIItem.gameObject.SetActive(false);
		}
        else if (chatMsg.Type == ChatService.ChatMessageTypeEnum.ServerBroadcast || chatMsg.Type == ChatService.ChatMessageTypeEnum.ServerBroadcastWOverlay)
        {
            BodyText.text = ColorMarkups[(int)chatMsg.Type] + chatMsg.Msg + EndColorMarkup;
            UnitUIItem.gameObject.SetActive(false);
        }
		else
		{
			// When a message is over the limit, it drops everything up to and including the first
			// newline, then cuts to msgMaxLen characters. For example, with a limit of 10,
			// "ab\ncdefghijklmno" becomes "cdefghijklmno" and then "cdefghijkl".
			string msg = chatMsg.Msg;
			/////for any messages that are greater than the max chatroom size
			if( msgMaxLen > 0 && msg.Length > msgMaxLen ) {
				///Trims messages to maximum length.
				int breakIndex = msg.IndexOf( '\n' );
				if( breakIndex >= 0 ) {
					msg = msg.Substring( breakIndex + 1 );
				}
				if( msg.Length > msgMaxLen ) {
					msg = msg.Substring( 0, msgMaxLen );
				}
			}
			BodyText.text = ColorMarkups[(int)chatMsg.Type] + "[" + chatMsg.Sender + "] " + msg + EndColorMarkup;
			UnitUIItem.gameObject.SetActive(false);
		}

		return true;
	}

	private void OnUnitBtnClick()
	{
		if (AssociatedMsg == null)
			return;
		if (AssociatedMsg.Type == ChatService.ChatMessageTypeEnum.UnitBroadcast)
		{
			// Parses the stored JSON again instead of caching it. The panel's fields are set
			// before AnimateIn so the panel shows this unit.
			UserUnitChatBroadcast unitBroadcast = Newtonsoft.Json.JsonConvert.DeserializeObject<UserUnitChatBroadcast>(AssociatedMsg.Msg);
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.DisplayMode = UnitDescriptionPanel.DisplayModeEnum.ShowVirtualUnit;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.BackBtnPanelToCall = null;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.UserUnitToShow = unitBroadcast.UserUnit;
			SolvaraMonoSingletonPanel<UnitDescriptionPanel>.Instance.AnimateIn( -500 );
		}
	}

	private void OnLeftBtnClick()
	{
		if( AssociatedMsg == null ) {
			return;
		}
		// Does nothing for system messages and for the player's own messages.
		if( AssociatedMsg.Sender.Equals( "System" ) ) {
			return;
		}
		if( AssociatedMsg.Sender.Equals( SolvaraMonoSingleton<PersistentDataController>.Instance.User.Name ) ) {
			return;
		}

		// Removes every "To: " occurrence from the sender, so messages addressed to someone else
		// still resolve to that user's name.
		var sender = AssociatedMsg.Sender.Replace( "To: ", string.Empty );
		SolvaraMonoSingleton<ChatInterface>.Instance.DisplayUserInfo( sender );
	}
}
