/// <summary>
/// One news message from the cloud.
/// </summary>
public class MessageStructure {
	public string title;
	public string message;
	public string url;
	public string urlText;
	public string iconLocation;
	public string notificationID;
}
