/*
 * Turns actions received from the socket client into tasks, handles them in order and passes each
 * result to listeners as a VRXNotify with the task id. OnActionNotify wraps each known action in a
 * Queue task. The TaskProc coroutine runs queue tasks one at a time each frame: a task blocks
 * those after it until TaskFinished marks it done or its timeout passes. Handlers parse the JSON
 * payload into fields exposed as read-only properties and then notify listeners. The class also
 * answers limit-list queries and sends status and result reports back through the socket client.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;
using Baidu.VR;

public class VRX : Singleton2<VRX>
{
    /// <summary>
    /// When one of these is false, the matching task is left unfinished, and a listener must call
    /// TaskFinished with the id it was given, or later queued actions wait.
    /// </summary>
    public bool mFinishStartPlay = false;
    public bool mFinishExtraData = false;
    public bool mFinishExecParam = false;

    public IVRXPause mVRXPause = null;

    private string mLessonName = null;
    private string mStudentName = null;
    private int mMode = 0;
    private bool mPaused = false;
    private VRXTarget mTarget = null;
    private VRXLimit[] mLimitList = null;
    /// <summary>
    /// Starts at 100 and changes only when a "set volume" payload carries an integer.
    /// </summary>
    private float mVolume = 100;
    private VRXSyncData mSyncData = null;
    private VRXHighlightComponent mHighlightComponent = null;
    private string mExtraData = null;
    private VRXExecParam mExecParam = null;
    private VRXLoginData mLoginData = null;

    /// <summary>
    /// Multicast delegate built by AddListener and RemoveListener; it may be null when nobody
    /// listens.
    /// </summary>
    private System.Action<VRXNotify, uint> mActionNotify = null;
    /// <summary>
    /// Pre-incremented in AddTask, so the first task id is 1 and id 0 is not given to any task.
    /// </summary>
    private uint mTaskid = 0;

    /// <summary>
    /// The list keeps queue order for TaskProc; the dictionary finds a task by id for TaskFinished;
    /// the remove list is reused each frame.
    /// </summary>
    private List<VRXTask> mTaskList = new List<VRXTask>();
    private Dictionary<uint, VRXTask> mTaskDic = new Dictionary<uint, VRXTask>();
    private List<VRXTask> mTaskRemoveList = new List<VRXTask>();

    #region MonoBehaviour
    
    void Awake()
    {
        VRX instance = VRX.Instance;
    }

    void Start ()
    {
        // Only the registered singleton subscribes to the socket client and runs the task loop.
        if( Singleton2<VRX>.Instance == this )
        {
            Singleton2<Baidu.VR.SocketClient>.Instance.AddListener(OnActionNotify);
            // Started by name so OnDestroy can stop it with the same string.
            StartCoroutine("TaskProc");
        }
    }
    void OnDestroy()
    {
        if( Singleton2<VRX>.IsInstanceValid && Singleton2<VRX>.Instance == this )
        {
            StopCoroutine("TaskProc");
           if( Singleton2<Baidu.VR.SocketClient>.IsInstanceValid )
            {
                Singleton2<Baidu.VR.SocketClient>.Instance.RemoveListener(OnActionNotify);
            }

           Destroy();
       }
    }

    /// <summary>
    /// Each action only enqueues work; its handler runs later in TaskProc, not in this callback.
    /// Unrecognized actions are ignored. A TaskFinished call right after AddTask marks the task
    /// done before it runs, so the queue moves on in the same pass that runs it.
    /// </summary>
    private void OnActionNotify(string action, string json, string data)
    {
        if (action == "SocketClientStarted")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnSocketClientStarted(uId); });
            TaskFinished(taskid);
        }
        else 
        if (action == "LessonClose")
        {
            // This task is not finished here and has no timeout; it holds the queue until a
            // listener calls TaskFinished with its id.
            AddTask(VRXTaskType.Queue, delegate (uint uId) { OnLessonClose(uId); });
        }
        else
        if (action == "set limitList")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnSetLimitList(data, uId); });
            TaskFinished(taskid);
        }
        else
        if (action == "start play")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnStartPlay(data, uId); });
            if (mFinishStartPlay)
                TaskFinished(taskid);
        }
        else
        if (action == "pause play")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { 
                OnPause(uId);
                // mPaused changes after OnPause, so listeners notified inside OnPause still see
                // the old value.
                mPaused = true;
            });
            TaskFinished(taskid);
        }
        else
        if (action == "resume play")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { 
                OnResume(uId);
                mPaused = false;
            });
            TaskFinished(taskid);
        }
        else
        if (action == "set volume")
        {
            // Finished like the others: a payload without an integer volume changes nothing and
            // does not hold the queue.
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { SetVolume(data, uId); });
            TaskFinished(taskid);
        }
        else
        if (action == "synchronous data")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnSyncData(data, uId); });
            TaskFinished(taskid);
        }
        else
        if (action == "highlight component")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnHighlightComponent(data, uId); });
            TaskFinished(taskid);
        }
        else
        if (action == "reset angle")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnResetAngle(data, uId); });
            TaskFinished(taskid);
        }
        else
        if (action == "extra data")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnExtraData(data, uId); });
            if (mFinishExtraData)
                TaskFinished(taskid);
        }
        else
        if (action == "execParam")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnExecParam(data, uId); });
            if (mFinishExecParam)
                TaskFinished(taskid);
        }
        else
        if (action == "loginInfo")
        {
            uint taskid = AddTask(VRXTaskType.Queue, delegate (uint uId) { OnLoginInfo(data, uId); });
            TaskFinished(taskid);
        }
    }
    #endregion

    #region socket event
    private void OnSocketClientStarted(uint taskid)
    {
        NotifyAction(VRXNotify.SocketClientStarted, taskid);
    }

    private void OnLessonClose(uint taskid)
    {
        NotifyAction(VRXNotify.LessonClose, taskid);
    }

    private void OnStartPlay(string data, uint taskid)
    {
        VRXActionStartPlay jsonData = JsonMapper.ToObject<VRXActionStartPlay>(data);
        mLessonName = jsonData.lessonName;
        mStudentName = jsonData.studentName;
        mMode = jsonData.mode;
        mTarget = jsonData.target;
        // The limit list is applied with task id 0, so its SetLimitList notification does not
        // carry this task's id.
        SetLimitList(jsonData.limitList, 0);

        if (mVRXPause)
        {
            // Lock sends Pause and then StartPlay. UnLock sends Resume and passes StartPlay to
            // SceneSwitch alone. Keep sends StartPlay only. Any other result, or no pause handler,
            // resumes first if paused.
            IVRXPause.SolveStartPlayerResult result = mVRXPause.OnStartPlay(mTarget);
            switch (result)
            {
            case IVRXPause.SolveStartPlayerResult.Lock:
                NotifyAction(VRXNotify.Pause, taskid);
                mPaused = true;

                NotifyAction(VRXNotify.StartPlay, taskid);
                break;

            case IVRXPause.SolveStartPlayerResult.UnLock:
                NotifyAction(VRXNotify.Resume, taskid);
                mPaused = false;

                // This StartPlay goes straight to SceneSwitch; the listeners registered through
                // AddListener do not receive it.
                Singleton2<SceneSwitch>.Instance.OnActionNotify(VRXNotify.StartPlay, taskid);
                break;

            case IVRXPause.SolveStartPlayerResult.Keep:
                NotifyAction(VRXNotify.StartPlay, taskid);
                break;

                default:
                {
                    if (mPaused) {
                        // Called with id 0, which no task has, so listeners receive a Resume not
                        // tied to a queued task.
                        OnResume(0);
                        mPaused = false;
                    }
                    NotifyAction(VRXNotify.StartPlay, taskid);
                } break;
            }
        }
        else
        {
            if (mPaused) {
                OnResume(0);
                mPaused = false;
            }
            NotifyAction(VRXNotify.StartPlay, taskid);
        }
    }

    private void OnSetLimitList(string data, uint taskid)
    {
        VRXActionSetLimit jsonData = JsonMapper.ToObject<VRXActionSetLimit>(data);
        // This action also replaces the mode, not only the limit list.
        mMode = jsonData.mode;
        SetLimitList(jsonData.limitList, taskid);
    }

    private void OnPause(uint taskid)
    {
        if (mVRXPause)
        {
            mVRXPause.TryPause();
        }
        NotifyAction(VRXNotify.Pause, taskid);
    }

    private void OnResume(uint taskid)
    {
        if (mVRXPause)
        {
            mVRXPause.TryResume();
        }
        NotifyAction(VRXNotify.Resume, taskid);
    }

    private void OnSyncData(string data, uint taskid)
    {
        mSyncData = JsonMapper.ToObject<VRXSyncData>(data);
        NotifyAction(VRXNotify.SyncData, taskid);
    }

    private void OnHighlightComponent(string data, uint taskid)
    {
        mHighlightComponent = JsonMapper.ToObject<VRXHighlightComponent>(data);
        NotifyAction(VRXNotify.HighlightComponent, taskid);
    }

    private void OnResetAngle(string data, uint taskid)
    {
        NotifyAction(VRXNotify.ResetAngle, taskid);
    }

    private void OnExtraData(string data, uint taskid)
    {
        mExtraData = data;
        NotifyAction(VRXNotify.ExtraData, taskid);
    }

    private void OnExecParam(string data, uint taskid)
    {
        mExecParam = JsonMapper.ToObject<VRXExecParam>(data);

        // The unlock is tried only when the payload has a non-empty type; a successful unlock
        // sends Resume but leaves mPaused unchanged.
        if (mVRXPause && !string.IsNullOrEmpty(mExecParam.type))
        {
            if (mVRXPause.TryUnlock()) {
                NotifyAction(VRXNotify.Resume, taskid);
            }
        }
        
        NotifyAction(VRXNotify.ExecParam, taskid);
        // A status report with an empty title and status 2 is sent after every execParam, whether
        // or not it unlocked.
        ReportStatus("", 2);
    }

    private void OnLoginInfo(string data, uint taskid)
    {
        mLoginData = JsonMapper.ToObject<VRXLoginData>(data);
        NotifyAction(VRXNotify.LoginInfo, taskid);
    }
    #endregion

    #region methods

    private void SetLimitList(VRXLimit[] limitList, uint taskid)
    {
        mLimitList = limitList;
        NotifyAction(VRXNotify.SetLimitList, taskid);
    }

    private void SetVolume(string data, uint taskid)
    {
        JsonData jsonData = JsonMapper.ToObject(data);
        // A missing or non-integer volume returns without notifying; the task is finished anyway.
        if (!jsonData.ContainsKey("volume") || jsonData["volume"] == null || !jsonData["volume"].IsInt)
            return;
        mVolume = (int)jsonData["volume"];
        NotifyAction(VRXNotify.SetVolume, taskid);
    }
    
    protected void NotifyAction(VRXNotify type, uint taskid)
    {
        if (mActionNotify != null)
        {
            mActionNotify(type, taskid);
        }
    }

    /// <summary>
    /// A Once task is created already finished and runs action and actionFinish in the next pass. A
    /// Queue task waits its turn. timeout is in milliseconds relative to when the action runs, with
    /// -1 meaning none.
    /// </summary>
    protected uint AddTask(VRXTaskType type, System.Action<uint> action, System.Action<uint> actionFinish = null, int timeout = -1)
    {
        ++mTaskid;
        VRXTask task = new VRXTask();
        task.id = mTaskid;
        task.type = type;
        task.action = action;
        task.actionCalled = false;
        task.actionFinish = actionFinish;
        task.actionFinishCalled = false;
        if (type == VRXTaskType.Once)
        {
            task.finished = true;
        }
        else
        {
            task.finished = false;
        }
        task.timeout = timeout;
        mTaskList.Add(task);
        // The id comes from the counter, so Add meets a fresh key for each new task.
        mTaskDic.Add(mTaskid, task);

        return mTaskid;
    }

    /// <summary>
    /// One pass per frame. Once tasks always run. Among Queue tasks, each finished one in front is
    /// completed and removed, and the first unfinished one stops handling of all later queue tasks
    /// for that frame. For example, with A already finished, B unfinished and C: A runs and is
    /// removed, B runs and stays, and C waits.
    /// </summary>
    private IEnumerator TaskProc()
    {
        while (true)
        {
            // The yield comes first, so a task added during a frame is handled no earlier than the
            // next frame.
            yield return null;

            // 删除标记
            mTaskRemoveList.Clear();

            bool queueOnce = true;

            for (int i = 0; i < mTaskList.Count; i++)
            {
                VRXTask task = mTaskList[i];
                // 一次性任务
                if (task.type == VRXTaskType.Once)
                {
                    if (task.action != null)
                        task.action(task.id);
                    if (task.actionFinish != null)
                        task.actionFinish(task.id);
                    mTaskRemoveList.Add(task);
                }
                // 队列任务
                else if (task.type == VRXTaskType.Queue)
                {
                    if (queueOnce)
                    {
                        if (!task.actionCalled)
                        {
                            // The relative timeout becomes a deadline once, on first run: 500 at
                            // tick 10000 becomes 10500, and the task counts as finished once
                            // TickCount passes 10500.
                            if (task.timeout != -1)
                                task.timeout += Environment.TickCount;
                            if (task.action != null)
                                task.action(task.id);
                            task.actionCalled = true;
                        }
                        if (task.actionCalled && task.timeout != -1)
                        {
                            if (Environment.TickCount > task.timeout)
                            {
                                task.finished = true;
                            }
                        }

                        // A task marked finished before it ran still has its action called above
                        // in this same pass, since the action call comes before this check.
                        if (task.finished)
                        {
                            if (!task.actionFinishCalled)
                            {
                                if (task.actionFinish != null)
                                    task.actionFinish(task.id);
                                task.actionFinishCalled = true;
                            }
                            mTaskRemoveList.Add(task);
                        }
                        else
                        {
                            // Later Queue tasks are skipped this pass, but Once tasks further down
                            // still run.
                            queueOnce = false;
                        }
                    }
                }
            }

            // 删除
            for (int i = 0, max = mTaskRemoveList.Count; i < max; i++)
            {
                // Removal waits until the loop ends so mTaskList is not changed while being
                // indexed.
                mTaskDic.Remove(mTaskRemoveList[i].id);
                mTaskList.Remove(mTaskRemoveList[i]);
            }
        }
    }
    #endregion

    #region attributes
    public string LessonName
    {
        get { return mLessonName; }
    }
    public string StudentName
    {
        get { return mStudentName; }
    }
    public VRXMode Mode
    {
        // mMode holds the raw integer from JSON or from the setter, cast to the enum without a
        // range check.
        get { return (VRXMode)mMode; }
        set { mMode = (int)value; }
    }
    public VRXTarget Target
    {
        get { return mTarget; }
    }
    public VRXLimit[] LimitList
    {
        get { return mLimitList; }
        set { mLimitList = value; }
    }
    public float Volume
    {
        get { return mVolume; }
    }
    public VRXSyncData SyncData
    {
        get { return mSyncData; }
    }
    public VRXHighlightComponent HighlightComponent
    {
        get { return mHighlightComponent; }
    }
    public string ExtraData
    {
        get { return mExtraData; }
    }
    public VRXExecParam ExecParam
    {
        get { return mExecParam; }
    }
    public VRXLoginData LoginData
    {
        get { return mLoginData; }
    }
    #endregion

    #region interfaces
    /// <summary>
    /// A null or empty limit list allows every scene; otherwise the scene must be named by an
    /// entry.
    /// </summary>
    public bool CheckLimitList(string scene)
    {
        if (mLimitList == null || mLimitList.Length == 0)
            return true;
        foreach(VRXLimit l in mLimitList)
        { 
            if (l.sceneName == scene)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Unlike the CheckLimitList overloads, an empty list gives false here, and an entry with null
    /// steps never matches.
    /// </summary>
    public bool InLimitList(string scene, int step, int subStep)
    {
        if (mLimitList == null || mLimitList.Length == 0)
            return false;
        
        foreach (VRXLimit l in mLimitList)
        {
            if (l.sceneName != scene)
                continue;

            if (l.steps != null)
            {
                foreach (VRXStep s in l.steps)
                {
                    if (s.currentStep == step && s.subStep == subStep)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Allows a scene for an empty list, for step -1, or for any entry naming the scene with null
    /// steps. Otherwise the step and subStep pair must match. With the entry {"A", steps null},
    /// this returns true for ("A", 3, 0), while InLimitList returns false.
    /// </summary>
    public bool CheckLimitList(string scene, int step, int subStep)
    {
        if (mLimitList == null || mLimitList.Length == 0)
            return true;
        if (step == -1)
            return true;
        
        foreach (VRXLimit l in mLimitList)
        {
            if (l.sceneName != scene)
                continue;

            if (l.steps != null)
            {
                foreach (VRXStep s in l.steps)
                {
                    if (s.currentStep == step && s.subStep == subStep)
                    {
                        return true;
                    }
                }
            }
            else
            {
                return true;
            }
        }
        return false;
    }

    public void AddListener(System.Action<VRXNotify, uint> action)
    {
        mActionNotify += action;
    }
    public void RemoveListener(System.Action<VRXNotify, uint> action)
    {
        mActionNotify -= action;
    }

    /// <summary>
    /// Unknown or already removed ids are ignored; a marked Queue task is completed and removed on
    /// the next pass.
    /// </summary>
    public void TaskFinished(uint taskid)
    {
        if (mTaskDic.ContainsKey(taskid))
        {
            mTaskDic[taskid].finished = true;
        }
    }
    /// <summary>
    /// Builds the report from the socket client's lesson name and the current scene name and sends
    /// it as JSON through SocketClientSingleton.
    /// </summary>
    public void ReportStatus(string title, int status)
    {
        JsonData doc = new JsonData();
        doc["action"] = "report";
        doc["lessonName"]   = Singleton2<Baidu.VR.SocketClient>.Instance.lessonName;
        doc["sceneName"] = Singleton2<SceneSwitch>.Instance.GetCurSceneName();
        doc["title"] = title;
        doc["status"] = status;

        string data = doc.ToJson();

        SocketClientSingleton.Instance.reportStatus(data);
    }

    public void ReportResult(string result)
    {
        JsonData doc = new JsonData();
        doc["action"] = "report result";
        doc["lessonName"] = Singleton2<Baidu.VR.SocketClient>.Instance.lessonName;
        doc["sceneName"] = Singleton2<SceneSwitch>.Instance.GetCurSceneName();
        doc["result"] = result;
        string data = doc.ToJson();

        SocketClientSingleton.Instance.reportStatus(data);
    }
    #endregion
}
