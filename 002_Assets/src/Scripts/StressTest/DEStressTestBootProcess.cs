/// <summary>
/// Sends the boot process's reads and writes of the device identifier, player key and game state id
/// to the given DEStressTestClient, while the rest of the boot sequence comes from DEBootProcess
/// running on the given server connection.
/// </summary>
public class DEStressTestBootProcess : DEBootProcess
{
	private DEStressTestClient stressTestClient;

	public DEStressTestBootProcess(DEServerConnection serverConnection, DEStressTestClient stressTestClient)
		: base(serverConnection)
	{
		this.stressTestClient = stressTestClient;
	}

	protected override string GetDeviceIdentifier()
	{
		return stressTestClient.GetDeviceIdentifier();
	}

	protected override void SetGameStateId(int gameStateId)
	{
		stressTestClient.SetGameStateId(gameStateId);
	}

	protected override void SetPlayerKey(string playerKey)
	{
		stressTestClient.SetPlayerKey(playerKey);
	}

	protected override string GetPlayerKey()
	{
		return stressTestClient.GetPlayerKey();
	}

	protected override int GetGameStateId()
	{
		return stressTestClient.GetGameStateId();
	}
}
