/// <summary>
/// The two chat clients of the game: the public chat and the chat of the player's group.
/// </summary>
public static class DEChatClientManager
{
    public static DEChatClient publicClient = new DEChatClient(true);
    public static DEChatClient groupClient = new DEChatClient(false);

    public static void Update()
    {
        publicClient.Update();
        groupClient.Update();
    }

    public static void Reset()
    {
        publicClient.Reset();
        groupClient.Reset();
    }
}
