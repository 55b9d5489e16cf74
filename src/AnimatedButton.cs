/*
 * Toggle button that flips an Animator's "Active" flag on each click and can be bound to one of
 * the AudioManager mute settings. On enable it reads the linked setting to set its state; on press
 * it inverts the state and writes it back.
 */
using UnityEngine;
using UnityEngine.UI;

public class AnimatedButton : MonoBehaviour
{
	public enum LinkedValue
	{
		None = 0,
		MuteAudio,
		MuteMusic,
		MuteSFX
	}

	public LinkedValue linkedValue = LinkedValue.None;
	public Animator anim;
	public bool activated = true;
	
	/// <summary>
	/// Hashed once per class so the Animator calls avoid string lookups.
	/// </summary>
	static protected int NormalHash = Animator.StringToHash("Normal");
	static protected int PressedHash = Animator.StringToHash("Pressed");
	static protected int DisabledHash = Animator.StringToHash("Disabled");
	static protected int ActiveHash = Animator.StringToHash("Active");
	
	
	public virtual void Start()
	{
		Button b = GetComponentInChildren<Button>(true);
		if(b)
		{
			// Clicks on the child Button are routed through OnPressed, which subclasses can
			// override.
			b.onClick.AddListener(()=>	{OnPressed();} );
		}
	}

	public virtual void OnEnable()
	{
		if(anim == null)
		{
			anim = GetComponentInChildren<Animator>(true);
		}
		
		switch(linkedValue)
		{
		case LinkedValue.MuteAudio:
			// The combined audio toggle shows as active while either channel is still unmuted.
			activated = (!AudioManager.MuteSFX || !AudioManager.MuteMusic);
			break;
		case LinkedValue.MuteMusic:
			activated = (!AudioManager.MuteMusic);
			break;
		case LinkedValue.MuteSFX:
			activated = (!AudioManager.MuteSFX);
			break;
		}
		
		anim.SetBool(ActiveHash,activated);
	}
	
	public virtual void OnPressed()
	{
	
		activated = !activated;
		anim.SetBool(ActiveHash,activated);
		
		switch(linkedValue)
		{
		case LinkedValue.MuteAudio:
			// Turning the combined toggle off mutes both music and effects; turning it on unmutes
			// both.
			AudioManager.MuteMusic = !activated;
			AudioManager.MuteSFX = !activated;
			break;
		case LinkedValue.MuteMusic:
			AudioManager.MuteMusic = !activated;
			break;
		case LinkedValue.MuteSFX:
			AudioManager.MuteSFX = !activated;
			break;
		}
	}
}
