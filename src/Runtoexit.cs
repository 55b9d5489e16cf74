/*
 * Drives a character that waits until its animator reaches the Run state, then follows an A* path
 * to the current level's exit. It removes itself on arrival, or once it is off screen and not
 * being rendered. While enabled it stays registered with LevelController as an iDetectable, so
 * detection code can find it.
 */
using UnityEngine;
using System.Collections.Generic;

public class RunToExit : AIPath, iDetectable {

	private bool isRunning;

	private bool Rendering;

	private Animator anim;
	
	public Renderer _renderer;

    public LinkedListNode<object> DetectableNode;

	protected override void Start () {
		base.Start();
		anim = GetComponentInChildren<Animator>();
		isRunning = false;
		Rendering = true;
		canMove = false;
		canSearch = false;
		// OnWillRenderObject only fires on objects that have a renderer, so a SubscribeEvents
		// component on the renderer's object forwards the callback here.
		_renderer.gameObject.AddComponent<SubscribeEvents>().Event_OnWillRenderObject += OnWillRenderObject;
	}


	public override void OnTargetReached () {
		
		if (!isRunning) {
            return;
		}
		Destroy(gameObject);
	}

	private void OnWillRenderObject () {
		Rendering = true;
	}

	public override void Update () {
		base.Update();
		if (!tr) return;
		bool onScreen = true;
		Vector2 screenPoint = Camera.main.WorldToScreenPoint(tr.position);
		screenPoint.x = screenPoint.x / Screen.width;
		screenPoint.y = screenPoint.y / Screen.height;
		if (screenPoint.x < -0.1f || screenPoint.x > 1.1f || screenPoint.y < -0.1f || screenPoint.y > 1.1f) {
			onScreen = false;
		}
		if (!Rendering && !onScreen) {
			Destroy(gameObject);
			return;
		}
		// Cleared every frame and set again by the render callback, so it means rendered since the
		// last Update; the object is removed only when unrendered and more than 10% past a screen
		// edge.
		Rendering = false;
		if (!isRunning) {
			if (anim.GetCurrentAnimatorStateInfo(0).IsName("Run")) {
				canMove = true;
				canSearch = true;
				isRunning = true;
			}
		}
	}

	protected override void OnEnable () {
		base.OnEnable();
		SubscribeDetectable();
        target = LG_V3.LevelGenerator.CurrentLevelData.ExitPos;
        SearchPath();
	}

	public override void OnDisable() {
		base.OnDisable();

		UnsubscribeDetectable();
	}






	// Detectable

	public void SubscribeDetectable() {
		if(DetectableNode == null) {
			DetectableNode = LevelController.Subscribe<iDetectable>(this);
		}
	}

	public void UnsubscribeDetectable() {
		if (DetectableNode != null) {
			LevelController.Unsubscribe<iDetectable>(DetectableNode);
			DetectableNode = null;
		}
	}

	Transform iDetectable.transform {
		get { return transform; }	
	}

	GameObject iDetectable.gameObject {
		get { return gameObject; }
	}
}
