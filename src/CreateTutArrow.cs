/*
 * Shows a tutorial pointer on button b while the tutorial level equals SpawnAtLevel, checking on
 * start, on enable and on each level-change event. It removes the pointer when b is clicked, when
 * the level moves on, or on disable. Each frame the pointer follows Translate in this object's
 * space and faces along the canvas camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class CreateTutArrow : MonoBehaviour
{
	public int SpawnAtLevel;
	public Vector3 Translate;
	public float S = 1;
	public Button b;
	public Transform FinalParent;
	GameObject Created;
	bool IsCreated;
	Camera Read;

	void Start()
	{
		Read = CanvasController.self.GetComponent<Canvas>().worldCamera;
		Create(TutorialManager.Level);
	}

	void OnEnable()
	{
		Create(TutorialManager.Level);
		TutorialManager.OnTutorialLevelChange += Create;
	}

	void Create(int level)
	{
		if(!IsCreated && level == SpawnAtLevel)
		{
			Created = TutorialScreen.CreateUIPointer(b, Vector3.zero);

			if(!Created) { return; }

			IsCreated = true;

			if(FinalParent != null)
				Created.transform.SetParent(FinalParent, true);

			Created.transform.localPosition = Translate;
			Created.transform.localScale = Vector3.one * S;

			// OnEnable runs before Start, so the first pointer can be made while Read is still
			// unset; that pointer gets an identity rotation.
			if(!Read) {
				Created.transform.rotation = Quaternion.identity;
			}

			if(b)
				b.onClick.AddListener(DestroyArrow);
		}
		else if(IsCreated && level != SpawnAtLevel)
		{
			DestroyArrow();
		}
	}

	void Update()
	{
		if(Created) {
			if(Read) {
				Created.transform.forward = Read.transform.forward;
			}

			Created.transform.position = transform.TransformPoint(Translate);
		}
	}

	void OnDisable()
	{
		DestroyArrow();
		TutorialManager.OnTutorialLevelChange -= Create;
	}

	void DestroyArrow()
	{
		if(b)
			b.onClick.RemoveListener(DestroyArrow);

		if(Created)
		{
			IsCreated = false;
			Destroy(Created);
		}
	}
}
