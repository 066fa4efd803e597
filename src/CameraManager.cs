/*
 * Routes camera requests from gameplay code to whichever level camera controller is active, chosen
 * by cameraType. Instantiate creates the single shared object and Instance returns it, so
 * Instantiate must run first. OnLevelFinishedLoading caches the CameraControllerLevel on the main
 * camera and selects LevelCamera, while LevelCamera2 forwards to the static
 * CameraControllerLevel2.instance instead. A forwarding call is silently dropped when the selected
 * controller is null or the current type has no case, as with MapCamera.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class CameraManager
{
    private CameraControllerLevel levelCameraController;

    /// <summary>
    /// Selects which controller the forwarding methods talk to; every method handles LevelCamera
    /// and LevelCamera2, only ApplyScreenShake handles CameraTrackWithOptionalValues, and none
    /// handles MapCamera.
    /// </summary>
    public enum CameraType
    {
        MapCamera = 0,
        LevelCamera = 1,
        LevelCamera2 = 2,
        CameraTrackWithOptionalValues = 3
    }

    // focus priority buckets used by AddFocusItem: the player's ball, other balls, aim path and holes
    public enum FocusType
    {
        HIGHEST = 0,
        MEDIUM = 1,
        PATH = 2
    }

    /// <summary>
    /// Public so other code can switch controllers; the code here only ever assigns LevelCamera, in
    /// the constructor, OnLevelFinishedLoading and Reset.
    /// </summary>
    public CameraManager.CameraType cameraType;

    /// <summary>
    /// Cached from the main camera on scene load; while it is null, calls routed to LevelCamera do
    /// nothing.
    /// </summary>
    private CameraControllerLevel cameraControllerLevel;

    public CameraManager()
    {
        this.cameraType = CameraManager.CameraType.LevelCamera;
    }

    public static CameraManager instance = null;

    /// <summary>
    /// Throws instead of creating lazily, so any access before Instantiate fails loudly rather than
    /// returning null.
    /// </summary>
    public static CameraManager Instance
    {
        get
        {
            if (CameraManager.instance == null)
            {
                throw new Exception("GameController instance referenced before Instatiated");
            }
            return CameraManager.instance;
        }
    }

    /// <summary>
    /// A second call throws, so this must be made once; the object then lives in the static field
    /// for the rest of the run.
    /// </summary>
    public static CameraManager Instantiate()
    {
        if (CameraManager.instance == null)
        {
            CameraManager.instance = new CameraManager();
        }
        else
        {
            throw new Exception("GameController was Instatiated twice");
        }
        return CameraManager.instance;
    }

    /// <summary>
    /// Forwards to the active controller, passing priority through unchanged with 0 as the default.
    /// </summary>
    public void AddFocusItem(BallPerson focusOnThisSucker, int priority = 0)
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.AddFocusItem(focusOnThisSucker, priority);
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.AddFocusItem(focusOnThisSucker, priority);
                }
                break;
        }
    }

    /// <summary>
    /// Same routing as the BallPerson overload, for plain GameObject targets.
    /// </summary>
    public void AddFocusItem(GameObject focusOnThisSucker, int priority = 0)
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.AddFocusItem(focusOnThisSucker, priority);
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.AddFocusItem(focusOnThisSucker, priority);
                }
                break;
        }
    }

    /// <summary>
    /// addToDyingList is passed straight to the controller and defaults to true.
    /// </summary>
    public void RemoveFocusItem(GameObject focusOnThisSucker, bool addToDyingList = true)
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.RemoveFocusItem(focusOnThisSucker, addToDyingList);
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.RemoveFocusItem(focusOnThisSucker, addToDyingList);
                }
                break;
        }
    }

    /// <summary>
    /// Forwards a single sphere collider as the target; MapCamera and CameraTrackWithOptionalValues
    /// ignore it.
    /// </summary>
    public void SetSoloTarget(SphereCollider sphere)
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.SetSoloTarget(sphere);
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.SetSoloTarget(sphere);
                }
                break;
        }
    }

    /// <summary>
    /// The only method with a CameraTrackWithOptionalValues case, which goes through that class's
    /// static Instance.
    /// </summary>
    public void ApplyScreenShake(float amount)
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.ApplyScreenShake(amount);
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.ApplyScreenShake(amount);
                }
                break;
            case CameraManager.CameraType.CameraTrackWithOptionalValues:
                if (CameraTrackWithOptionalValues.Instance != null)
                {
                    CameraTrackWithOptionalValues.Instance.ApplyScreenShake(amount);
                }
                break;
        }
    }

    /// <summary>
    /// FocusFOV and UnFocusFOV map onto the controllers' FocusedFOV and UnFocusedFOV.
    /// </summary>
    public void FocusFOV()
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.FocusedFOV();
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.FocusedFOV();
                }
                break;
        }
    }

    public void UnFocusFOV()
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.UnFocusedFOV();
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.UnFocusedFOV();
                }
                break;
        }
    }

    /// <summary>
    /// The parameters match a SceneManager.sceneLoaded handler but are unused. With no main camera,
    /// the previous controller and type are kept; if the main camera lacks CameraControllerLevel,
    /// the field becomes null and LevelCamera calls are dropped.
    /// </summary>
    internal void OnLevelFinishedLoading(Scene scene, LoadSceneMode mode)
    {
        if (Camera.main != null)
        {
            this.cameraControllerLevel = Camera.main.GetComponent<CameraControllerLevel>();
            this.cameraType = CameraManager.CameraType.LevelCamera;
        }
    }

    /// <summary>
    /// Resets the currently selected controller, then falls back to LevelCamera.
    /// </summary>
    internal void Reset()
    {
        switch (this.cameraType)
        {
            case CameraManager.CameraType.LevelCamera:
                if (this.cameraControllerLevel != null)
                {
                    this.cameraControllerLevel.Reset();
                }
                break;
            case CameraManager.CameraType.LevelCamera2:
                if (CameraControllerLevel2.instance != null)
                {
                    CameraControllerLevel2.instance.Reset();
                }
                break;
        }
        // Set after the switch so the reset reaches the controller that was active rather than the
        // default.
        this.cameraType = CameraManager.CameraType.LevelCamera;
    }
}
