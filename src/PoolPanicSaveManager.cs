/*
 * Saves and loads the game's save data through PersistentData, with the actual write done on a
 * background thread. Saving runs as a chain: NotifyGoodTimeToSave arms a 5-second countdown, then
 * Update ticks it down and shows the save canvas in the last second. At zero, SaveSaveData copies
 * GameController's save data into a private snapshot, which a worker thread serializes and writes.
 * The worker's state flags hand completion back to Update, which hides the canvas. Loading calls
 * Load, and the decoded data reaches GameController only through the OnSaveEvent handler.
 * Instantiate must run before Instance or any static member is used.
 */
using Rugs.XNet;
using Rugs.XPlatform;
using Rugs.XPlatform.PersistentData;
using System;
using System.Threading;
using UnityEngine;

public class PoolPanicSaveManager
{
    /// <summary>
    /// Set once by Instantiate; the static methods dereference it directly, so calling them earlier
    /// throws.
    /// </summary>
    private static PoolPanicSaveManager instance = null;
    /// <summary>
    /// Seconds left before an automatic save. -1 means nothing is pending, and Update treats any
    /// value above -0.1 as armed.
    /// </summary>
    private float countDownToSave = -1;
    /// <summary>
    /// Makes sure the OnSaveEvent handler is subscribed only once, whether a load or a save happens
    /// first.
    /// </summary>
    private bool addedSaveEvent = false;
    /// <summary>
    /// Time.time when the last save started or finished; Update's 10-second watchdog measures from
    /// it.
    /// </summary>
    private float lastSaveTime = 0;

    /// <summary>
    /// Set by SaveSaveData and cleared by ResetThread. Both flags are written on the worker thread
    /// and read by Update on the main thread.
    /// </summary>
    private bool threadSaveActive = false;
    /// <summary>
    /// Set when a save attempt ends, even a failed one, and consumed once by Update to hide the
    /// save canvas.
    /// </summary>
    private bool threadSaveCompleted = false;
    private Thread _thread;
    /// <summary>
    /// Snapshot the worker serializes, so the game can keep changing GameController's data while
    /// the write runs. It is created in Awake and reused for every save.
    /// </summary>
    private PoolPanicSaveData saveDataCopy;
    /// <summary>
    /// True from LoadSaveData until the load handler runs or Load returns a failure code.
    /// </summary>
    internal bool loadingActive;
    /// <summary>
    /// Stays true until a Load returns kOK.
    /// </summary>
    public bool saveFileBlank = true;

    #region Singleton
    public static PoolPanicSaveManager Instance
    {
        get
        {
            // Throws rather than returning null, so use before Instantiate fails loudly.
            if (instance == null)
            {
                throw new Exception("PoolPanicSaveManager instance referenced before Instatiated");
            }
            return instance;
        }
    }

    /// <summary>
    /// Creates the single instance; a second call throws instead of replacing it.
    /// </summary>
    public static PoolPanicSaveManager Instantiate()
    {
        if (instance == null)
        {
            instance = new PoolPanicSaveManager();
            instance.Awake();
        }
        else
        {
            throw new System.Exception("PoolPanicSaveManager was Instatiated twice");
        }

        return instance;
    }
    #endregion

    public void Awake()
    {
        saveDataCopy = new PoolPanicSaveData();
        saveDataCopy.Reset();
        addedSaveEvent = false;
        instance = this;
    }

    public void OnLevelFinishedLoading(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
    }

    /// <summary>
    /// Only arms the countdown when forced or when the data is dirty. Each call that passes resets
    /// it to 5 seconds, so repeated changes push the save back.
    /// </summary>
    public static void NotifyGoodTimeToSave(bool force = false)
    {
        if (force || GameController.Instance.saveData.dirty)
        {
            GameController.Instance.saveData.dirty = false;
            instance.countDownToSave = 5;
        }
    }

    public void SaveSaveData()
    {
        // A request made while a save is running is dropped, not queued.
        if (threadSaveActive)
        {
            return;
        }
        threadSaveActive = true;

        instance.lastSaveTime = Time.time;

        try
        {
            // Cloning happens on the calling thread so the worker only ever reads the stable copy.
            saveDataCopy.CloneFrom(GameController.Instance.saveData);
        }
        catch
        {
            global::Rugs.XNet.Result.LogOutput(global::Rugs.XNet.Result.eLogType.kError, "SAVE ERROR: Save game failed to clone savedata ", global::Rugs.XNet.CoreBase.eModule.kAll);
            // Marking the attempt completed lets the next Update hide the save canvas even though
            // no thread was started.
            threadSaveCompleted = true;
            threadSaveActive = false;
            return;
        }

        _thread = new Thread(this.SaveDataThreadWorker);
        _thread.Priority = System.Threading.ThreadPriority.Normal;
        _thread.Start();
    }

    public void SaveDataThreadWorker()
    {
        byte[] data;
        try
        {
            data = saveDataCopy.serializeSaveDataJSON();
        }
        catch
        {
            global::Rugs.XNet.Result.LogOutput(global::Rugs.XNet.Result.eLogType.kError, "SAVE: SerializeSaveJSON Failed", global::Rugs.XNet.CoreBase.eModule.kAll);
            ResetThread();
            return; //fail here instead
        }

        try
        {
            // This subscription can happen on the worker thread if a save comes before any load.
            if (!instance.addedSaveEvent)
            {
                instance.addedSaveEvent = true;
                PersistentData.GetInstance().OnSaveEvent += GameController_OnSaveEvent;
            }

            // A failing return code is only logged. ResetThread still runs below, so Update hides
            // the canvas either way.
            global::Rugs.XNet.Result.eReturnCode code = PersistentData.GetInstance().Save(data);

            // decide if there is anything left to do
            if (code != global::Rugs.XNet.Result.eReturnCode.kOK)
            {
                global::Rugs.XNet.Result.LogOutput(
                    global::Rugs.XNet.Result.eLogType.kError,
                    "SAVE ERROR: Save game returned " + code.ToString(),
                    global::Rugs.XNet.CoreBase.eModule.kAll);
            }
        }
        catch
        {
            global::Rugs.XNet.Result.LogOutput(
                global::Rugs.XNet.Result.eLogType.kError,
                "SAVE ERROR: exception called during save",
                global::Rugs.XNet.CoreBase.eModule.kAll);
        }
        ResetThread();
    }

    /// <summary>
    /// Called by the worker when it ends and by Update's watchdog; it always reports completion so
    /// the canvas is hidden.
    /// </summary>
    public void ResetThread()
    {
        _thread = null;
        threadSaveCompleted = true;
        threadSaveActive = false;
    }

    public static void LoadSaveData()
    {
        instance.loadingActive = true;
        if (!instance.addedSaveEvent)
        {
            instance.addedSaveEvent = true;
            PersistentData.GetInstance().OnSaveEvent += GameController_OnSaveEvent;
        }
        // On kOK only saveFileBlank is updated here; the loaded bytes are applied in
        // GameController_OnSaveEvent.
        global::Rugs.XNet.Result.eReturnCode code = PersistentData.GetInstance().Load();
        // decide if there is anything left to do
        if (code != global::Rugs.XNet.Result.eReturnCode.kOK)
        {
            instance.loadingActive = false;
            // Only kEmpty marks the file blank; other failure codes leave saveFileBlank unchanged.
            if (code == global::Rugs.XNet.Result.eReturnCode.kEmpty)
            {
                PoolPanicSaveManager.Instance.saveFileBlank = true; //This is the classis will load to fail on the first save
            }
            global::Rugs.XNet.Result.LogOutput(
                global::Rugs.XNet.Result.eLogType.kError,
                "TEST: Load game returned " + code.ToString(),
                global::Rugs.XNet.CoreBase.eModule.kAll);
        }
        else
        {
            PoolPanicSaveManager.Instance.saveFileBlank = false;
        }
    }

    private static void GameController_OnSaveEvent(PersistentDataBase.SaveType se, global::Rugs.XNet.Result.eReturnCode code, byte[] data)
    {
        // Save completions and failed loads are ignored; only a successful load replaces the
        // game's data.
        if (se == PersistentDataBase.SaveType.kLoad &&
                code == global::Rugs.XNet.Result.eReturnCode.kOK)
        {
            try
            {
                PoolPanicSaveData newSave = new PoolPanicSaveData();
                newSave.SetFromByteArrayJSON(data);
                GameController.Instance.SetSaveData(newSave);
                instance.loadingActive = false;
            }
            catch (System.Exception)
            {
                // On a decode failure GameController keeps its current data, and loading is still
                // marked finished.
                instance.loadingActive = false;
                Debug.Log("Deserializing data stream failed");
            }
        }
    }

    //Ok this is a clumsee but working example of saving with Unity
    public void Update()
    {
        // Checks run in a set order: completion first, then the running-save watchdog, then the
        // countdown. The countdown does not tick while a save is active.
        if (threadSaveCompleted)
        {
            instance.lastSaveTime = Time.time; // we might be a bit early but lets be safe
            threadSaveCompleted = false;
            SaveGameCanvas.Instance.Hide();
        }
        else if (threadSaveActive)
        {
            // Check if the thread is still active after some time, this can occasionally thread the thead
            if (Time.time - instance.lastSaveTime > 10)
            {
                if (_thread != null)
                {
                    if (_thread.IsAlive)
                    {
                        // running as expected
                    }
                    else
                    {
                        ResetThread();
                    }
                }
                else
                {
                    ResetThread();
                }
            }
            // waiting fro threads to complete
        }
        else if (countDownToSave > -0.1f)
        {
            countDownToSave -= Time.deltaTime;
            if (countDownToSave < 1)
            {
                if (SaveGameCanvas.Instance != null)
                {
                    SaveGameCanvas.Instance.Show();
                }
            }
            if (countDownToSave <= 0)
            {
                countDownToSave = -1;
                SaveSaveData();
            }
        }
    }

}
