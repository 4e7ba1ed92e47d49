/*
 * Stores the player's device-side settings and progress flags as plain serializable fields that
 * other code reads and writes.
 */
using System;

[Serializable]
public class UserPreference
{
	// Core gameplay
	public bool BGMOn = true;

	public bool SoundOn = true;

	public bool NotificationOn = true;

	public bool WentThroughDemoGame;

	public bool WentThroughTeamEquipTutorial;

	public bool WentThroughArenaTutorial;

	public int LastVisitedNodeIdx = 1;

	public AdvMapNodeType LastVisitedNodeType = AdvMapNodeType.WorldPortal;

	public int LastChatChannel = -1;

	public string DeviceToken = "-1";

	public bool MeasuredFirstLaunch;

	public bool MeasuredRegistration;

	/// <summary>
	/// Read by UserData.SortUnits to choose the comparer; its default is the enum's zero value.
	/// </summary>
	public InventoryFilterEnum InventoryFilter;

	public bool CutscenesAlwaysOn;

	public int LastVisitedWorld;

	public int LastIAPPackagePromptTimestamp;

	public int NewsPanelLastViewTimestamp;

	public int MissionPanelLastViewTimestamp;

	public bool FirstLoad;

	public bool FirstDynamicAssetsLoad;

	public bool FirstUnitSelection;
	public bool FirstUsernameSelection;

	public int LockPurchaseExpiry;

	// Secured versions
	public int LastPackageId
	{
		// LastPackageId and LastPackageIV pass straight through to the Value of the private
		// SecuredInt and SecuredString fields below, which this class does not initialize.
		get
		{
			return this._lastPackageId.Value;
		}
		set
		{
			this._lastPackageId.Value = value;
		}
	}

	public string LastPackageIV
	{
		get
		{
			return this._lastPackageIV.Value;
		}
		set
		{
			this._lastPackageIV.Value = value;
		}
	}

	private SecuredInt _lastPackageId;

	private SecuredString _lastPackageIV;

	public int AskForReviewHibernateTimestamp;
}
