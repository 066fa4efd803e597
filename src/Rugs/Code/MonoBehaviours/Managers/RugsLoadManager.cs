/*
 * Tracks asynchronous Unity scene loads by name and decides when each one may activate.
 * LoadSceneAsync, run as a coroutine, creates or reuses a RugsLoadItem in the shared list. It
 * starts the load with activation held back unless it should activate at once, and may start a
 * timed activation coroutine. Update must be called every frame: it polls each item's
 * AsyncOperation, marks items loaded at 0.9 progress, releases activation for auto-initialising
 * items, unloads backed-out ones and drops one initialised item per call. The Activate and
 * count-down methods only change item flags that Update or the timer coroutine then act on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Rugs
{
    /// <summary>
    /// Per-scene load state shared by the manager's methods; isLoading, isLoaded and initialised
    /// move forward as Update polls loadStatus.
    /// </summary>
    public class RugsLoadItem{
	    public string name;
	    public bool isLoading = false;
	    public bool isLoaded = false;
	    public bool initialised = false;
		public bool unloadWhenSwitchedFrom = false;
	    public int type = 0;
	    public int buildIndex;
	    public bool autoInitialise = true;
		private string currentLoadName = string.Empty;
		/// <summary>
		/// Seconds to wait before timed activation; -1 means no timer.
		/// </summary>
		public float activateCountDown = -1;
		/// <summary>
		/// When true, Update drops the item from the list once it is initialised, which is what
		/// lets IsBusy become false.
		/// </summary>
		public bool removeOnInitialise = true;

		public AsyncOperation loadStatus = null;
		public Scene scene;
	    /// <summary>
	    /// Set on every listed item when a new load starts; Update then unloads such an item once
	    /// it reaches 0.9 progress, unless the item is set to auto-initialise.
	    /// </summary>
	    public bool backOutOfLoad = false;
    }

    public class RugsLoadManager
    {
        public bool DebugMode = true;
        /// <summary>
        /// Single instance, null until Instantiate is called.
        /// </summary>
        private static RugsLoadManager instance = null;
	    private string killAllLoadsThatAreNotNamed;
	    /// <summary>
	    /// True during the one-frame wait at the start of LoadSceneAsync, so IsBusy reports work
	    /// before the item is in the list.
	    /// </summary>
	    private bool justStarted;

        private List<RugsLoadItem> sceneList = null;

        public static RugsLoadManager Instance
        {
            get
            {
                return instance;
            }
        }

        /// <summary>
        /// Creates the singleton; a second call throws instead of replacing it.
        /// </summary>
        public static RugsLoadManager Instantiate()
        {
            if (instance == null)
            {
                instance = new RugsLoadManager();
            }
            else
            {
                throw new Exception("RugsLoadManager was Instatiated twice");
            }
            return instance;
        }

        private RugsLoadManager()
        {
            sceneList = new List<RugsLoadItem>();
		    this.killAllLoadsThatAreNotNamed = string.Empty;
		    // Overrides the field initialiser, so logging stays off unless it is enabled after
		    // construction.
		    this.DebugMode = false;
	    }

        public bool IsBusy()
        {
		    return this.sceneList.Count > 0 || this.justStarted;
	    }

        public void  Update()
        {
            int restartScene = -1;
            RugsLoadItem loadItem;
            for (int i = 0; i < sceneList.Count; i++)
            {
                loadItem = sceneList[i];

                if (!loadItem.initialised)
                {                
                    if (loadItem.loadStatus.isDone) // FULLY FINISHED AS ACTIVATED
				    {
                        loadItem.isLoaded = true;
                        loadItem.initialised = true;
                        loadItem.isLoading = false;
                        AddSceneReferenceIfLoaded(loadItem);
                    }
                    else if (loadItem.loadStatus.progress >= 0.9f)
                    {
                        // Progress stops at 0.9 while allowSceneActivation is false, so reaching
                        // it means loading is complete and only activation is pending.
                        AddSceneReferenceIfLoaded(loadItem);
                        loadItem.isLoaded = true;
                        loadItem.isLoading = false;

                        if (loadItem.autoInitialise)
                        {
                            if(restartScene != -1)
                            {
                                RugsLoadItem restartItem = sceneList[restartScene];
                                if (restartItem.scene.IsValid())
                                {
                                    sceneList.Remove(restartItem);
                                    SceneManager.UnloadSceneAsync(restartItem.name);
                                }
                            }
                            // Releasing activation lets the operation finish; a later Update then
                            // sees isDone and marks the item initialised.
                            loadItem.loadStatus.allowSceneActivation = true;
                        }
                        else
                        {
                            if (loadItem.backOutOfLoad)
                            {
                                // Activation is allowed so the pending operation can complete, and
                                // the scene is then unloaded by name.
                                loadItem.loadStatus.allowSceneActivation = true;
                                SceneManager.UnloadSceneAsync(loadItem.name);
                            }
                        }
                    }
                }
                else if (loadItem.removeOnInitialise)
                {
                    // The loop stops after removing an item, so at most one item is removed per
                    // call and any items after it wait for the next frame.
                    sceneList.Remove(loadItem);
                    break;
                }
            }
        }

        /// <summary>
        /// Linear search that returns the first item whose name matches; with createIfNotThere a
        /// missing name gets a new default item appended, otherwise the result is null.
        /// </summary>
        private RugsLoadItem GetSceneFromList(string _name, bool createIfNotThere=false)
        {
            for(int i=0; i<sceneList.Count; i++){
                if (sceneList[i].name == _name)
                {
                    return sceneList[i];
                }
            }
		    if (createIfNotThere)
            {
                RugsLoadItem loadItem = new RugsLoadItem();
                loadItem.name = _name;
                sceneList.Add(loadItem);
                return loadItem;
		    }
		    return null;
	    }
	
	    /// <summary>
	    /// Coroutine that starts or resumes a load. Example: with an empty list,
	    /// LoadSceneAsync("A", false, 2) leaves autoInitialise false, stores a 2 second count down,
	    /// holds activation at 0.9 and starts the timer coroutine.
	    /// </summary>
	    public IEnumerator LoadSceneAsync(string _name, bool _activateOnLoad = false, float _activateOnCountDown = -1)
        {
		    justStarted =true;
		    // Waits a frame before touching the list; justStarted keeps IsBusy true meanwhile.
		    yield return new WaitForSeconds(0f);
            RugsLoadItem loadItem;
            bool endRestartSceneAccord = false;

            // Every load already listed is told to back out, and any such load forces the new one
            // to activate automatically.
            for (int i=0; i< sceneList.Count; i++)
            {
                loadItem = sceneList[i];
                loadItem.backOutOfLoad = true;
                endRestartSceneAccord = true;
		    }
		    loadItem = GetSceneFromList(_name, true);
		
		    justStarted = false;
		
		    loadItem.autoInitialise = _activateOnLoad || endRestartSceneAccord;
		    if (!loadItem.autoInitialise){
			    loadItem.activateCountDown = _activateOnCountDown;
		    }else{
			    loadItem.activateCountDown = -1;
		    }

            // Only a new item starts a load; a repeated call for the same name reuses the existing
            // operation and just updates its flags.
            if (loadItem.loadStatus == null)
            {
		        loadItem.scene = SceneManager.GetSceneByName(_name);
		        loadItem.loadStatus = SceneManager.LoadSceneAsync(_name);
		        loadItem.isLoading = true;

                loadItem.loadStatus.allowSceneActivation = loadItem.autoInitialise;
            }
            // Clears the back-out flag that the loop above set if this name was already listed.
            loadItem.backOutOfLoad = false;

            if (DebugMode)
            {
                Debug.Log("Loading " + _name);
            }

		    // The default of -1 starts no timer, while 0 starts one that activates without
		    // waiting.
		    if (loadItem.activateCountDown!= -1){
			    RugsGlobals.StartCoroutine(AutoInitialiseIfLoaded(loadItem));
		    }
	    }
	
	    /// <summary>
	    /// Returns whether the name is listed, not whether activation happened.
	    /// </summary>
	    public bool ActivateNowIfLoaded(string _name, bool autoActivateIfNot)
        {
            RugsLoadItem loadItem = GetSceneFromList(_name);
            if (loadItem != null)
            {
			    ActivateNowIfLoaded(loadItem, autoActivateIfNot);
                return true;
            }
		
		    return false;
	    }

	    public void ActivateNowIfLoaded(RugsLoadItem _loadItem, bool autoActivateIfNot)
        {

            // Already activated, or Update will release activation on its own.
            if (_loadItem.initialised || _loadItem.autoInitialise)
            {
			    return;
            }

            // autoActivateIfNot lets activation be allowed before loading finishes, so the scene
            // activates as soon as loading ends.
            if (_loadItem.isLoaded || autoActivateIfNot)
            {
			    _loadItem.autoInitialise = true;

			    _loadItem.loadStatus.allowSceneActivation = true;
            }     
	    }

	    public bool AddCountDownInitilise(string _name, float _countDown)
        {
		    RugsLoadItem loadItem = GetSceneFromList(_name, false);
            if (loadItem != null)
            {
			    AddCountDownInitilise(loadItem, _countDown);
			    return true;
		    }
		    return false;
	    }

	    /// <summary>
	    /// Non-positive values reset the timer to -1. The value is only stored;
	    /// AutoInitialiseIfLoaded reads it when it starts.
	    /// </summary>
	    public void AddCountDownInitilise(RugsLoadItem _loadItem, float _countDown)
        {
		    if (_countDown <= 0.0f){
			    _loadItem.activateCountDown = -1f;
		    }else{
			    _loadItem.activateCountDown = _countDown;
		    }
	    }

	    public void ActivateScene(string _name)
        {
		    RugsLoadItem loadItem = GetSceneFromList(_name);
            if (loadItem != null)
            {
            }
	    }

	    public void ActivateScene(RugsLoadItem loadItem)
        {
		    this.killAllLoadsThatAreNotNamed = loadItem.name;
		
            // While the load is still running, setting autoInitialise lets Update release
            // activation once progress reaches 0.9.
            if(loadItem.isLoading)
            {			
			    loadItem.autoInitialise = true;
            }
		    else if (loadItem.initialised == false && loadItem.isLoaded == true)
            {
			    // Loaded but held back, so activation is released here directly.
			    loadItem.loadStatus.allowSceneActivation = true;
			    loadItem.initialised = true;
		    }
	    }

	    /// <summary>
	    /// Waits for the count down if it is positive, then calls ActivateScene; if the item is
	    /// still not initialised, activation is allowed immediately even when loading has not
	    /// finished.
	    /// </summary>
	    private IEnumerator AutoInitialiseIfLoaded(RugsLoadItem _loadItem) {
		    if (_loadItem.activateCountDown > 0){
			    yield return new WaitForSeconds(_loadItem.activateCountDown);
		    }
		    ActivateScene (_loadItem);
		    if(_loadItem.initialised == false){
                if (_loadItem.isLoaded == true)
                {
				    _loadItem.initialised = true;
				    _loadItem.loadStatus.allowSceneActivation = true;
			    }else{
                    _loadItem.autoInitialise = true;
                    _loadItem.loadStatus.allowSceneActivation = true;
			    }
            }
	    }
	    /// <summary>
	    /// Looks the scene up again by name when the handle stored at load start is invalid, and
	    /// copies its build index once the lookup succeeds.
	    /// </summary>
	    public void AddSceneReferenceIfLoaded(RugsLoadItem _loadItem)
        {
		    if (_loadItem.isLoaded == true && _loadItem.scene.IsValid() == false )
            {
			    _loadItem.scene = SceneManager.GetSceneByName(_loadItem.name);
                if (_loadItem.scene.IsValid() == true){
				    _loadItem.buildIndex = _loadItem.scene.buildIndex;
                }
            }
        }
    }
}
