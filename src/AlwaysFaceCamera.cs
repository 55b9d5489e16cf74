/*
 * Every frame, turns Child to match the main camera's facing. Child is shown only while SetData
 * has marked this object as centered and the availability flag for its Type holds. A button
 * calling ButtonHit collects bones for the BonePit type; other types do nothing.
 */
using UnityEngine;

public class AlwaysFaceCamera : MonoBehaviour, iReadFloatingObject {

	public enum DefaultType
	{
		Notification,
		BonePit,
	}
	public DefaultType Type;

	public GameObject Child; 
	
	bool ThisIsCenter = false;
	GameObject[] Extra;
	
	void Update()
	{
		Child.transform.forward = Camera.main.transform.forward;
		
		ParentUpdate();
	}
	
	void ParentUpdate()
	{
		switch (Type)
		{
			
			case DefaultType.Notification:
				Child.SetActive(ThisIsCenter && ( CharacterManager.IsNewCharacterAvailable || CharacterManager.IsTrainAvailable || AbilityManager.IsUpgradeAvailable) );
				break;
			case DefaultType.BonePit:
				Child.SetActive(ThisIsCenter && BonePit.CanCollectBones);
				break;				
				
				
		}
	}
	
	public void SetData(FloatingObject fo, bool IsCenter)
	{
		ThisIsCenter = IsCenter;
	}
	
	public void ButtonHit()
	{
		switch(Type)
		{
			case DefaultType.BonePit:
				BonePit.CollectBones();
				break;		
			default:
				break;
		}
	}

	
}
