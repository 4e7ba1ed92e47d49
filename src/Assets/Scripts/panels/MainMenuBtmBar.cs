/*
 * Runs the main menu's bottom bar: six buttons that open the units, shop, summon, social and
 * settings panels or return home, plus a pending friend request badge. Start waits until
 * persistent data is initialised, then sets up the extra UI, subscribes to friend data changes,
 * wires the click handlers and highlights Home. HighlightBtn swaps the background sprites so only
 * the chosen button looks selected.
 */
using System.Collections;
using UnityEngine;

using Prime31;
using TextMeshPro = TMPro.TextMeshPro;

/// <summary>
/// HOW TO USE:
/// 1. Drag MainMenuBtmBar prefab inside the scene
/// 2. Adjust the colliders of all buttons to cover the objects
/// </summary>

public class MainMenuBtmBar : SolvaraMonoSingleton<MainMenuBtmBar>
{
	public enum Buttons
	{
		Home,
		Units,
		Shop,
		Summon,
		Social,
		Settings
	}
		
	public tk2dUIItem HomeBtn;
	public tk2dUIItem UnitsBtn;
	public tk2dUIItem ShopBtn;
	public tk2dUIItem SummonBtn;
	/// <summary>
	/// Bound to Buttons.Social.
	/// </summary>
	public tk2dUIItem FriendsBtn;		
	public tk2dUIItem SettingsBtn;
	
	/// <summary>
	/// Ordered like the Buttons enum; HighlightBtn matches enum value to array index.
	/// </summary>
	public tk2dSprite[] BtnsBg;
	
	[SerializeField] private GameObject _friendRequestOutstandingGO;
	[SerializeField] private TextMeshPro _friendRequestOutstandingTextmesh;
	
	[SerializeField] private AdventureMapAdditionalUI _additionalUIBtnUI;
	public AdventureMapAdditionalUI AdditionalUI {get{return _additionalUIBtnUI;}}
	
	/// <summary>
	/// Sprite ids looked up lazily on the first HighlightBtn call, with -1 meaning not yet loaded.
	/// </summary>
	private int _unselectedSpriteId = -1;
	private int _selectedSpriteId = -1;

	private IEnumerator Start()
	{
		// Button setup reads User and UserPref, so it waits frame by frame for initialisation.
		while (!SolvaraMonoSingleton<PersistentDataController>.Instance.IsInitialised)
		{
			yield return null;
		}
		
		_additionalUIBtnUI.Initialise();
		SolvaraMonoSingleton<UserDataService>.Instance.OnFriendDataChanged += HandleOnFriendDataChanged;
		// The badge shows only when at least one friend request awaits approval, and it shows that
		// count.
		_friendRequestOutstandingGO.SetActive(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count > 0);
		_friendRequestOutstandingTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count.ToString();
		
		// First press closes an open non-stackable panel, later presses go back to world 0 or
		// recenter on the player.
		HomeBtn.OnClick += () => { 
			if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
			{
				NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);	
				SolvaraMonoSingleton<AdventureMap>.Instance.CenterOnPlayerCurrentPosition();
			}
			else
			{
				if (SolvaraMonoSingleton<AdventureMap>.Instance.CurWorldId != 0)
				{
					// Leaving another world returns to world 0 through the portal, passing the
					// last visited world.
					SolvaraMonoSingleton<AdventureMap>.Instance.ChangeWorld(0, AdvMapNodeType.WorldPortal, 
					                                                    SolvaraMonoSingleton<PersistentDataController>.Instance.UserPref.LastVisitedWorld);
				}
				else
				{
					SolvaraMonoSingleton<AdventureMap>.Instance.CenterOnPlayerCurrentPosition();
				}
			}
			
			HighlightBtn(MainMenuBtmBar.Buttons.Home);
		};
		
		// These buttons open their panels without changing the highlight, which stays on its last
		// button.
		UnitsBtn.OnClick += () => { 
			SolvaraMonoSingletonPanel<UnitsPanel>.Instance.AnimateIn(0f);
		};
		
		ShopBtn.OnClick += () => { 			
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.AnimateIn(0f);
			SolvaraMonoSingletonPanel<ShopPanel>.Instance.UpdateSelectionState(ShopPanel.SelectionStateEnum.Main);
		};
		
		SummonBtn.OnClick += () => { 
			SolvaraMonoSingletonPanel<SummonPanel>.Instance.AnimateIn(0f);
		};
		
		FriendsBtn.OnClick += () => { 
			SolvaraMonoSingletonPanel<SocialPanel>.Instance.AnimateIn(0f);
		};
		
		SettingsBtn.OnClick += () => { 
			SolvaraMonoSingletonPanel<SettingsPanel>.Instance.AnimateIn(0f);
		};
		
		HighlightBtn(MainMenuBtmBar.Buttons.Home);
		
		yield break;
	}
	
	protected override void OnDestroy()
	{
		// Unsubscribes only while the service reference is present.
		if (SolvaraMonoSingleton<UserDataService>.Reference)
		{
			SolvaraMonoSingleton<UserDataService>.Reference.OnFriendDataChanged -= HandleOnFriendDataChanged;	
		}
		
		base.OnDestroy();
	}
	
	private void HandleOnFriendDataChanged()
	{
		_friendRequestOutstandingGO.SetActive(SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count > 0);
		_friendRequestOutstandingTextmesh.text = SolvaraMonoSingleton<PersistentDataController>.Instance.User.Friends.PendingSelfApproval.Count.ToString();
	}
	
	/// <summary>
	/// Unlike the Home button, this does nothing when no non-stackable panel is open.
	/// </summary>
	public void TriggerHomeBtn()
	{
		if (NonStackablePanelCurrentDisplay.CurrentDisplayedPanel)
		{
			NonStackablePanelCurrentDisplay.CurrentDisplayedPanel.AnimateOut(true);	
			HighlightBtn(MainMenuBtmBar.Buttons.Home);
		}
	}
	
	public void HighlightBtn(Buttons btnType)
	{
		if (_unselectedSpriteId < 0)
		{
			_unselectedSpriteId = BtnsBg[0].GetSpriteIdByName("buttonBottomBar");
		}
		
		if (_selectedSpriteId < 0)
		{
			// Both ids are read from BtnsBg[0], so every background is assumed to share its sprite
			// collection.
			_selectedSpriteId = BtnsBg[0].GetSpriteIdByName("buttonBottomBarSelected");
		}
		
		int btnTypeInt = (int) btnType;
		for (int i = 0; i < BtnsBg.Length; i++)
		{
			// E.g. Buttons.Shop is 2, so BtnsBg[2] becomes selected and every other entry
			// unselected.
			if (btnTypeInt == i)
			{
				BtnsBg[i].spriteId = _selectedSpriteId;
			}
			else
			{
				BtnsBg[i].spriteId = _unselectedSpriteId;
			}
		}
	}
}
