/// <summary>
/// What a maintenance answer from the web server asks the client to do.
/// </summary>
public enum MaintenanceType
{
	Maintenance,
	UpdateApp,
	Restart
}
