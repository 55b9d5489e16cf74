/*
 * Cycles through tutorial pages, showing one at a time and starting from the first page each time
 * the object is enabled.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialMenuController : MonoBehaviour {
	public List<GameObject> tutorials;
	private int _selectedIndex;

	void Start () {
		
	}

	void Update () {
		
	}

	void OnEnable(){
		
		_selectedIndex = 0; 
		_ShowTutorial();
	}

	public void ShowPreviousTutorial()
	{
		if(tutorials == null){
			return;
		}

		_selectedIndex--;
		
		// Wraps around: with three pages, going back from the first shows the third, and going
		// forward from the third shows the first.
		if(_selectedIndex < 0){
			_selectedIndex = tutorials.Count - 1;
		}
		
		_ShowTutorial();
	}
	
	public void ShowNextTutorial()
	{
		if(tutorials == null){
			return;
		}

		_selectedIndex++;
		
		if(_selectedIndex > tutorials.Count - 1){
			_selectedIndex = 0;
		}
		
		_ShowTutorial();
	}

	private void _ShowTutorial(){

		if(tutorials == null){
			return;
		}

		foreach(GameObject p in tutorials){
			p.SetActive(false);
		}
		
		tutorials[_selectedIndex].SetActive(true);
	}
}
