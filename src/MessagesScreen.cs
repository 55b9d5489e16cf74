using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The news screen: one MessagesPrefab row for each message the backend sent.
/// </summary>
public class MessagesScreen : MonoBehaviour {

	public static bool newMessagesAvailable;
	static MessageStructure[] messages = new MessageStructure[0];

	public MessagesPrefab RowPrefab;
	public RectTransform Content;
	List<MessagesPrefab> rows = new List<MessagesPrefab>();

	/// <summary>
	/// Keeps the backend's messages; they count as new until the screen shows them.
	/// </summary>
	public static void LoadInMessages(MessageStructure[] loaded) {
		newMessagesAvailable = loaded.Length > SaveData.Get<int>("MessagesSeen", 0);
		messages = loaded;
	}

	void Open(IDictionary dict) {
		foreach (MessagesPrefab row in rows) Destroy(row.gameObject);
		rows.Clear();
		float y = 0;
		foreach (MessageStructure ms in messages) {
			MessagesPrefab row = Instantiate(RowPrefab, Content, false);
			row.gameObject.SetActive(true);
			row.Setup(ms);
			row.rectTransform.anchoredPosition = new Vector2(0, y);
			y -= row.rectTransform.rect.height + row.buffer;
			rows.Add(row);
		}
		SaveData.Set("MessagesSeen", messages.Length);
		newMessagesAvailable = false;
	}
}
