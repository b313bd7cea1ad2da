/// <summary>
/// Handles the server messages of one type that DEMessageClient receives.
/// </summary>
public interface DEMessageHandler
{
    string messageType { get; }

    bool HandleMessage(DEObjectData data);
}
