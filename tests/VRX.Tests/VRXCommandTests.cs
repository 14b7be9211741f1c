/*
 * Tests how VRX turns commands into listener notifications and stored lesson state. Commands enter
 * through SocketClient.ActionNotify or over the loopback service connection, and are handled only
 * while frames run. Each expected entry is a notification type and the id VRX passes with it.
 * Other tests cover the task queue, where an unfinished task holds later commands until
 * TaskFinished or a timeout. The rest cover the limit-list checks, reports sent back to the
 * service, and exit.
 */
using System.Threading;
using Baidu.VR;
using LitJson;
using UnityEngine;
using Xunit;

public class VRXCommandTests : LessonScene
{
    /// <summary>
    /// A study-mode start play whose target and only limit are the build scene Lab at step 1.
    /// </summary>
    const string StartPlayLab = "{\"lessonName\":\"1\",\"studentName\":\"张三\",\"mode\":2,\"target\":{\"sceneName\":\"Lab\",\"step\":{\"stepName\":\"3-0\",\"currentStep\":1,\"subStep\":0}},\"limitList\":[{\"sceneName\":\"Lab\",\"steps\":[{\"stepName\":\"3\",\"currentStep\":1,\"subStep\":0}]}]}";

    /// <summary>Exposes VRX's timed queue tasks, which no command uses.</summary>
    class TimedVRX : VRX
    {
        /// <summary>
        /// The task has no handler data, so only its timeout can release the queue.
        /// </summary>
        public uint AddTimedTask(int timeout) { return AddTask(VRXTaskType.Queue, null, null, timeout); }
    }

    [Fact]
    public void StartPlayResumesStoresTheLessonAndSwitchesToTheTarget()
    {
        VRX vrx = Build<VRX>();
        // Pause takes id 2. Start play first notifies SetLimitList and Resume with id 0, then
        // StartPlay with 3, and reset angle follows with 4.
        Send("pause play", "{\"lessonName\":\"1\",\"mode\":1}");
        Send("start play", StartPlayLab);
        Send("reset angle", "");
        Frames(2);
        Assert.Equal(new[] { "Pause 2", "SetLimitList 0", "Resume 0", "StartPlay 3", "ResetAngle 4" }, notified);
        Assert.Equal(new object[] { "1", "张三", VRXMode.Study, "Lab", 1 },
            new object[] { vrx.LessonName, vrx.StudentName, vrx.Mode, vrx.Target.sceneName, vrx.Target.step.currentStep });
        Assert.Equal("Lab", vrx.LimitList[0].sceneName);
        Assert.Equal("Lab", SceneSwitch.Instance.GetCurSceneName());
    }

    [Fact]
    public void StartPlayToASceneOutsideTheBuildKeepsTheScene()
    {
        Build<VRX>();
        // Lock is not a build scene. The notifications still arrive, but the current scene stays
        // Lobby.
        Send("start play", "{\"lessonName\":\"1\",\"mode\":1,\"target\":{\"sceneName\":\"lock\"},\"limitList\":[]}");
        Send("reset angle", "");
        Frames(2);
        Assert.Equal(new[] { "SetLimitList 0", "StartPlay 2", "ResetAngle 3" }, notified);
        Assert.Equal("Lobby", SceneSwitch.Instance.GetCurSceneName());
    }

    [Fact]
    public void SetLimitListStoresModeAndList()
    {
        VRX vrx = Build<VRX>();
        // Mode 4 is stored as Examination.
        Send("set limitList", "{\"lessonName\":\"the_sun\",\"mode\":4,\"limitList\":[{\"sceneName\":\"Lab\"}]}");
        Frames(2);
        Assert.Equal(new[] { "SetLimitList 2" }, notified);
        Assert.Equal(VRXMode.Examination, vrx.Mode);
        Assert.Equal("Lab", vrx.LimitList[0].sceneName);
    }

    [Fact]
    public void PauseAndResumePlayAreNotified()
    {
        Build<VRX>();
        Send("pause play", "{}");
        Send("resume play", "{}");
        Frames(2);
        Assert.Equal(new[] { "Pause 2", "Resume 3" }, notified);
    }

    [Fact]
    public void SetVolumeTakesOnlyAnIntegerAndNeverHoldsTheQueue()
    {
        VRX vrx = Build<VRX>();
        // Only the integer volume is notified. The string and the missing volume give no
        // notification and do not hold the queue, so reset angle still runs, with id 5.
        Send("set volume", "{\"lessonName\":\"1\",\"volume\":30}");
        Send("set volume", "{\"lessonName\":\"1\",\"volume\":\"loud\"}");
        Send("set volume", "{\"lessonName\":\"1\"}");
        Send("reset angle", "");
        Frames(2);
        Assert.Equal(new[] { "SetVolume 2", "ResetAngle 5" }, notified);
        Assert.Equal(30, vrx.Volume);
    }

    [Fact]
    public void SynchronousDataStoresTheQuaternion()
    {
        VRX vrx = Build<VRX>();
        Send("synchronous data", "{\"quaternion\":[0.00,0.71,0.00,0.71]}");
        Frames(2);
        Assert.Equal(new[] { "SyncData 2" }, notified);
        Assert.Equal(new[] { 0f, 0.71f, 0f, 0.71f }, vrx.SyncData.quaternion);
    }

    [Fact]
    public void HighlightComponentStoresTheIndexes()
    {
        VRX vrx = Build<VRX>();
        // Index 3 is the LeadWire component.
        Send("highlight component", "{\"index\":[3]}");
        Frames(2);
        Assert.Equal(new[] { "HighlightComponent 2" }, notified);
        Assert.Equal(new[] { (int)VRXHighlightComponentType.LeadWire }, vrx.HighlightComponent.index);
    }

    [Fact]
    public void ResetAngleIsNotified()
    {
        Build<VRX>();
        Send("reset angle", "");
        Frames(2);
        Assert.Equal(new[] { "ResetAngle 2" }, notified);
    }

    [Fact]
    public void ExtraDataIsStoredAsTextAndHoldsTheQueueUnlessFinished()
    {
        VRX vrx = Build<VRX>();
        // Extra data is kept as raw text, not JSON. Its task holds reset angle for three frames
        // until TaskFinished(2) releases it.
        Send("extra data", "free text");
        Send("reset angle", "");
        Frames(3);
        Assert.Equal(new[] { "ExtraData 2" }, notified);
        Assert.Equal("free text", vrx.ExtraData);
        vrx.TaskFinished(2);
        Frames(1);
        Assert.Equal(new[] { "ExtraData 2", "ResetAngle 3" }, notified);
    }

    [Fact]
    public void ExecParamIsStored()
    {
        VRX vrx = Build<VRX>();
        vrx.mFinishExecParam = true;
        Send("execParam", "{\"name\":\"valve\",\"type\":\"open\",\"param\":\"1\",\"path\":\"a/b\",\"UIType\":2}");
        Frames(2);
        Assert.Equal(new[] { "ExecParam 2" }, notified);
        Assert.Equal(new object[] { "valve", "open", "a/b", 2 },
            new object[] { vrx.ExecParam.name, vrx.ExecParam.type, vrx.ExecParam.path, vrx.ExecParam.UIType });
    }

    [Fact]
    public void LoginInfoIsStored()
    {
        VRX vrx = Build<VRX>();
        Send("loginInfo", "{\"studentNum\":\"007\",\"studentName\":\"张三\"}");
        Frames(2);
        Assert.Equal(new[] { "LoginInfo 2" }, notified);
        Assert.Equal("007", vrx.LoginData.studentNum);
    }

    [Fact]
    public void LessonCloseHoldsTheQueueUntilItsTaskIsFinished()
    {
        VRX vrx = Build<VRX>();
        // Finishing id 3, the waiting reset angle, releases nothing. Only finishing LessonClose's
        // id 2 lets reset angle through.
        Send("LessonClose", "");
        Send("reset angle", "");
        Frames(3);
        vrx.TaskFinished(3);
        Frames(1);
        Assert.Equal(new[] { "LessonClose 2" }, notified);
        vrx.TaskFinished(2);
        Frames(1);
        Assert.Equal(new[] { "LessonClose 2", "ResetAngle 3" }, notified);
    }

    [Fact]
    public void QueueWaitsForATaskWithoutHandlerUntilItsTimeout()
    {
        TimedVRX vrx = (TimedVRX)Build<TimedVRX>();
        // The handlerless task waits 50 ms. Two frames inside that time notify nothing, and after
        // a 100 ms sleep one frame runs reset angle.
        vrx.AddTimedTask(50);
        Send("reset angle", "");
        Frames(2);
        Assert.Empty(notified);
        Thread.Sleep(100);
        Frames(1);
        Assert.Equal(new[] { "ResetAngle 3" }, notified);
    }

    [Fact]
    public void LimitChecks()
    {
        VRX vrx = Build<VRX>();
        // An empty limit list lets CheckLimitList pass any scene and step, but InLimitList finds
        // nothing in it.
        vrx.LimitList = new VRXLimit[0];
        Assert.True(vrx.CheckLimitList("Lab") && vrx.CheckLimitList("Lab", 1, 0));
        Assert.False(vrx.InLimitList("Lab", 1, 0));

        // A scene missing from the list passes CheckLimitList only with step -1. Lab, listed
        // without steps, allows any step, yet InLimitList is false for it. Workshop allows and
        // contains only its exact step 2, substep 1.
        vrx.LimitList = new[] {
            new VRXLimit { sceneName = "Lab" },
            new VRXLimit { sceneName = "Workshop", steps = new[] { new VRXStep { currentStep = 2, subStep = 1 } } } };
        Assert.True(vrx.CheckLimitList("Lobby", -1, 0));
        Assert.False(vrx.CheckLimitList("Lobby") || vrx.CheckLimitList("Lobby", 2, 1));
        Assert.True(vrx.CheckLimitList("Lab", 7, 0));
        Assert.False(vrx.InLimitList("Lab", 7, 0));
        Assert.True(vrx.CheckLimitList("Workshop", 2, 1) && vrx.InLimitList("Workshop", 2, 1));
        Assert.False(vrx.CheckLimitList("Workshop", 2, 0) || vrx.InLimitList("Workshop", 2, 0));
    }

    [Fact]
    public void ServiceCommandsReachVRXAndReportsReachTheService()
    {
        VRX vrx = Build<VRX>();
        AcceptLesson();
        // The line comes in over the socket rather than ActionNotify, so frames run until the
        // notification appears, for two seconds at most.
        SendToLesson("{\"action\":\"set volume\",\"data\":{\"volume\":55}}");
        FramesUntil(() => notified.Count > 0);
        Assert.Equal(new[] { "SetVolume 2" }, notified);

        // The report carries the action, the empty lesson name, the current scene, the title and
        // the status.
        vrx.ReportStatus("step 1", 1);
        JsonData report = JsonMapper.ToObject(fromLesson.ReadLine());
        Assert.Equal(new object[] { "report", "", "Lobby", "step 1", 1 },
            new object[] { (string)report["action"], (string)report["lessonName"], (string)report["sceneName"], (string)report["title"], (int)report["status"] });
    }

    [Fact]
    public void ExitFromTheServiceQuitsWhenDebugIsOff()
    {
        Build<VRX>();
        // With debug off, an exit command from the service quits the application.
        SocketClient.Instance.debug = false;
        AcceptLesson();
        SendToLesson("{\"action\":\"exit\"}");
        FramesUntil(() => EngineHost.QuitCalled);
        Assert.True(EngineHost.QuitCalled);
    }
}
