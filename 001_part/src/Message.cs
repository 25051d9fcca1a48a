/// <summary>
/// A message for the listeners of one channel, e.g. "UI" for the objects MasterUI.AddUIListener registered.
/// </summary>
[System.Serializable]
public class Message
{
	public string channel;

	public Message(string inc_channel)
	{
		channel = inc_channel;
	}
}
