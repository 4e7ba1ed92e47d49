using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ChatTests : SocialTest
{
	static ChatService Chat => ChatService.Instance;

	static string Header => Child<ChatPanelScrollItem>(ChatInterface.Instance, "_headerText").BodyText.text;

	// The chat is polled from the main menu on; the chat bar opens the full chat.
	void OpenChat()
	{
		BootToMainMenu();
		RunUntil(() => Chat.Channel == 1);
		Press("_openChatBtn");
	}

	// The name to whisper to typed in the target field, then the message typed in the message field, which sends it.
	void Say(string text, string whisperTo = "")
	{
		if (whisperTo != "")
		{
			Press("_targetField");
			Type(whisperTo);
		}
		Press("_messageField");
		Type(text);
	}

	[Theory]
	[InlineData("", 1)]
	[InlineData("Friendly", 2)]
	public void MessageGoesToTheChannelOrAsAWhisper(string whisperTo, int chatType)
	{
		OpenChat();
		Assert.Contains("Connected to channel 1", Header);

		Say("Hi all", whisperTo);
		RunUntil(() => Chat.Messages.Last().Msg == "Hello there!");

		var sent = LastRequest("/chatSendNGet.php");
		Assert.Equal("Hi all", sent["msg"].ToString());
		Assert.Equal(1, (int)sent["channel"]);
		Assert.Equal(chatType, (int)sent["chatType"]);
		Assert.Equal(whisperTo != "", Chat.Messages.Any(m => m.Sender == "To: Friendly" && m.Msg == "Hi all"));
		Assert.Contains("[Friendly] Hello there!", Header);
	}

	[Theory]
	[InlineData("<b>Hi</b>", 1, "Your message has invalid characters.")]
	[InlineData("Hi", 6, "Please do not spam the chat.")]
	[InlineData(null, 1, "Your message is too long.")]
	[InlineData("code", 1, "Please do not post your referral code in the chat.")]
	public void MessagesBreakingTheChatRulesAreNotSent(string text, int times, string warning)
	{
		OpenChat();
		text = text == null ? new string('a', 257) : text == "code" ? "my code " + User.GeneratePromoCode() : text;
		for (int i = 0; i < times; i++)
			Say(text);
		Run(1f);

		Assert.Equal(times - 1, Count("/chatSendNGet.php"));
		Assert.Equal(warning, Chat.Messages.Last(m => m.Sender == "System").Msg);
	}

	// A "banned:<until>" answer, to the poll or to a message sent, stops the chat until then.
	[Theory]
	[InlineData("chatGet")]
	[InlineData("chatSendNGet")]
	public void BannedPlayerLosesTheChat(string endpoint)
	{
		Server.SetAnswer(endpoint, "banned:1700086400", true);
		BootToMainMenu();
		if (endpoint == "chatSendNGet")
		{
			RunUntil(() => Chat.Channel == 1);
			Say("Hi all");
		}
		RunUntil(() => User.DisableChatTillTime == 1700086400);
		Assert.Equal("You Have Been Banned From Chat", Child<Text>(ChatInterface.Instance, "_announcementText").text.Split('>')[1].Split('<')[0]);
		int polls = Count("/chatGet.php");

		Run(6f);
		Assert.Equal(polls, Count("/chatGet.php"));
		Assert.False(ChatInterface.Instance.gameObject.activeSelf);
	}

	// A poll that meets a server error is polled again: the chat connects once the server answers.
	[Fact]
	public void PollingGoesOnAfterAServerError()
	{
		Server.SetAnswer("chatGet", "not an answer"); // the server stand-in fails (500) on an answer it cannot send
		BootToMainMenu();
		RunUntil(() => Count("/chatGet.php") > 0);
		Run(1f);
		Assert.Equal(-1, Chat.Channel);

		Server.SetAnswer("chatGet", "{\"Msgs\": [], \"IsNewConn\": false}", true);
		RunUntil(() => Chat.Channel == 1, 10f);
	}

	// Tapping a sender's name shows their details; the friend request button then checks the friend list.
	[Theory]
	[InlineData("Friendly", "This player is already a friend of yours.", 0)]
	[InlineData("Stranger", "Request sent!", 1)]
	public void TappingANameShowsThePlayer(string sender, string message, int requests)
	{
		Server.SetAnswer("chatSendNGet", "{\"Msgs\": [{\"Msg\": \"Hey\", \"Sender\": \"" + sender + "\", \"MicroTS\": 1, \"Type\": 1}], \"IsNewConn\": false}", true);
		if (sender == "Stranger")
			Server.SetAnswer("userSearchAsFriendData", System.IO.File.ReadAllText(System.IO.Path.Combine(System.AppContext.BaseDirectory, "data", "friendSearchAndAdd.json")).Replace("{friendName}", "{userName}"));
		OpenChat();
		Say("Hi all");
		RunUntil(() => Chat.Messages.Last().Msg == "Hey");
		Run(0.5f);

		Object.FindObjectsOfType<ChatPanelScrollItem>().First(i => i.AssociatedMsg?.Msg == "Hey" && i.name != "_headerText").LeftBtn.SimulateClick();
		RunUntil(() => Count("/userSearchAsFriendData.php") == 1);
		Run(0.5f);
		Assert.Equal(sender, LastRequest("/userSearchAsFriendData.php")["userName"].ToString());
		Assert.Equal(sender, Child<TMPro.TextMeshPro>(ChatInterface.Instance, "_userDetailNameText").text);

		Press("_friendRequestBtn");
		Run(1f);
		Assert.Equal(message, DialogText);
		Assert.Equal(requests, Count("/friendSearchAndAdd.php"));
	}
}
