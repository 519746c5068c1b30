/*
 * Opens a settings canvas over the game by cloning the UI camera, repointing the canvas and its
 * blur, disabling a raycaster and hiding the foam. endSession undoes all of this from saved
 * values. A non-null cameraSettings marks an open session, and endSession does nothing without
 * one. While a session is open, the found Close/Resume button's onClick is swapped for an event
 * that calls closeSettings, and the original is restored afterwards. Disabling the component ends
 * the session but leaves the canvas active and the music playing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UISettingsSwapper : MonoBehaviour {

	public GameController game;

	public string nameOfCanvas = "Settings";
	public Camera cameraUI;

	public GraphicRaycaster raycasterToDisable;

	[Fabric.FabricEvent]
	public string music;

	public KeyCode triggerWithKey;
	public KeyCode toggleWithKey;
	public string triggerWithButton = string.Empty;
	public string toggleWithButton = string.Empty;

	public bool demoModeOnly = false;

	Canvas canvas;
	Button close;

	Camera cameraSettings;
	Camera oldCanvasCam;
	Camera oldBlurCam;

	Button.ButtonClickedEvent oldButtonEvent;
	Button.ButtonClickedEvent buttonCloseEvent;

	string oldVisionColorSet;

	public void Awake(){
		// FindObjectsOfTypeAll also returns inactive objects, so a hidden settings canvas is still
		// found. The first name containing nameOfCanvas wins.
		Canvas[] canvases = (Canvas[])Resources.FindObjectsOfTypeAll(typeof(Canvas));
		for(int i=0; i<canvases.Length; ++i){
			if(canvases[i].gameObject.name.Contains(nameOfCanvas)){
				canvas = canvases[i];
				break;
			}
		}
		if(canvas == null){
			Debug.LogWarning("Cannot find Canvas with name that contains \"" + nameOfCanvas + "\"");
			return;
		}

		Button[] buttons = UIUtility.GetComponentsRecursive<Button>(canvas);
		for(int i=0; i<buttons.Length; ++i){
			string name = buttons[i].gameObject.name;
			// Only the first button named Close or Resume is used. If there is none, showSettings
			// returns without doing anything.
			if(name == "Close" || name == "Resume"){
				close = buttons[i];
				break;
			}
		}

		// tweak a fake event for closing without destorying while using the resume button
		buttonCloseEvent = new Button.ButtonClickedEvent();
		buttonCloseEvent.AddListener(closeSettings);
	}

	public void Update(){

		if(demoModeOnly && !Profile.current.demoMode){
			return;
		}

		// only the toggle key can be used to switch between game and settings					
		if(Input.GetKeyDown(toggleWithKey) || (!string.IsNullOrEmpty(toggleWithButton) && Input.GetButtonDown(toggleWithButton))){
			if(cameraSettings){
				closeSettings();
			}else{
				showSettings();
			}
		}

		// shortcut for opening settings from any screen
		if( cameraSettings == null && (Input.GetKeyDown(triggerWithKey) || (!string.IsNullOrEmpty(triggerWithButton) && Input.GetButtonDown(triggerWithButton)))){
			showSettings();
		}

	}

	public void OnDisable(){
		endSession(false);
	}

	public void showSettings(){
		if(canvas == null || close == null){
			return;
		}

		// have our own camera
		cameraSettings = GameObject.Instantiate(cameraUI.gameObject).GetComponent<Camera>();
		cameraSettings.cullingMask = LayerMask.GetMask("Main UI");
		cameraSettings.gameObject.name = "Settings Camera";


		cameraUI.gameObject.SetActive(false);

		// steal main camera from the game manager
		GameObject settingsUI = canvas.gameObject;
		BackgroundBlur bg = settingsUI.GetComponentInChildren<BackgroundBlur>();
		// The blur and canvas cameras are saved first so endSession can put them back.
		oldBlurCam = bg.cameraSource;
		oldCanvasCam = canvas.worldCamera;
		bg.cameraSource = game.cameraMain;
		canvas.worldCamera = cameraSettings;
		settingsUI.SetActive(true);

		if(raycasterToDisable){
			raycasterToDisable.enabled = false;
		}

		// The foam is hidden a frame later rather than immediately.
		StartCoroutine(waitOneFrameToHideGame());

		// awesome jazz
		Fabric.EventManager.Instance.PostEvent(music);
		
		// instead of buggering the canvas position just have the 
		// close event resume the main camera
		oldButtonEvent = close.onClick;
		close.onClick = buttonCloseEvent;

		// check if vision changes
		oldVisionColorSet = Profile.current.colorset;
	}

	IEnumerator waitOneFrameToHideGame(){
		yield return null;
		game.showFoam(false);
	}

	public void closeSettings(){
		endSession(true);
	}
	
	public void endSession(bool closeSettings){

		if( cameraSettings == null ){
			return;
		}
		
		// remove settings camera
		if(cameraSettings && cameraSettings.gameObject){
			GameObject.Destroy(cameraSettings.gameObject);
		}
		cameraSettings = null;
		
		// enable the main game UI
		if(cameraUI && cameraUI.gameObject){
			cameraUI.gameObject.SetActive(true);
		}

		if(canvas){
			GameObject settingsUI = canvas.gameObject;
			if(settingsUI){
				BackgroundBlur bg = settingsUI.GetComponentInChildren<BackgroundBlur>();
				if(bg){
					bg.cameraSource = oldBlurCam;
				}
				// Called with false from OnDisable, this leaves the canvas active and skips the
				// music fade-out.
				if(closeSettings){
					settingsUI.SetActive(false);
				}
			}

			// restore canvas
			canvas.worldCamera = oldCanvasCam;
		}

		if(game && game.gameObject){
			game.showFoam(true);
		}

		if(raycasterToDisable){
			raycasterToDisable.enabled = true;
		}

		if(close){
			close.onClick = oldButtonEvent;
		}
		
		if(Fabric.EventManager.Instance && closeSettings){
			Fabric.EventManager.Instance.PostEvent(music, Fabric.EventAction.FadeOut);
		}
		
		// clean up temps
		oldCanvasCam = null;
		oldBlurCam = null;
		oldButtonEvent = null;

		// check if vision changed
		if(Profile.current != null && oldVisionColorSet != Profile.current.colorset && game != null){
			game.colorsetChanged();
		}
	}


}
