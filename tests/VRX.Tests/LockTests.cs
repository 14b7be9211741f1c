/*
 * Tests the example lesson's lock screen, pause canvas and brightness overlay. Each test builds
 * the lesson through the fixture and drives it with socket commands or tester calls. It then runs
 * frames so the queued commands are handled. Last, it compares the listener notifications with the
 * time scale, the brightness material value and which canvases are active.
 */
using System.Threading;
using Baidu.VR;
using LitJson;
using UnityEngine;
using Xunit;

public class LockTests : LessonScene
{
    /// <summary>
    /// The cast requires mVRXPause to be a VRXPause, which is what the example lesson builds.
    /// </summary>
    static GameObject LockScreen(VRX vrx) { return ((VRXPause)vrx.mVRXPause).mLockScreen.gameObject; }

    /// <summary>
    /// The value the tests compare is the one last written to the overlay material's _Brightness
    /// property.
    /// </summary>
    static float Shown() { return Brightness.Instance.mMat.GetFloat("_Brightness"); }

    [Fact]
    public void TargetInsideTheLimitsLocksUntilAStartPlayOutsideThem()
    {
        VRX vrx = BuildExample();
        // The tester's lock gives SetLimitList, then Pause and StartPlay with the same id. After
        // two frames time stands still and the pause canvas shows the lock screen's brightness and
        // text.
        new GameObject("Tester").AddComponent<VRXTester>().SendSocketLock();
        Frames(2);
        Assert.Equal(new[] { "SetLimitList 0", "Pause 2", "StartPlay 2" }, notified);
        PauseOnEnable lockScreen = ((VRXPause)vrx.mVRXPause).mLockScreen;
        Assert.Equal(new object[] { 0f, lockScreen.Brightness, true, lockScreen.Text },
            new object[] { Time.timeScale, Shown(), PauseCanvas.Instance.gameObject.activeSelf, PauseCanvas.Instance.mText.text });

        // A start play targeting the build scene Lab adds SetLimitList and Resume. It also
        // switches to Lab, sets the time scale back to 1 and hides both the brightness overlay and
        // the pause canvas.
        Send("start play", "{\"lessonName\":\"1\",\"mode\":1,\"target\":{\"sceneName\":\"Lab\",\"step\":{\"currentStep\":1,\"subStep\":0}},\"limitList\":[]}");
        Frames(2);
        Assert.Equal(new[] { "SetLimitList 0", "Pause 2", "StartPlay 2", "SetLimitList 0", "Resume 3" }, notified);
        Assert.Equal(new object[] { "Lab", 1f, false, false },
            new object[] { SceneSwitch.Instance.GetCurSceneName(), Time.timeScale, Brightness.Instance.gameObject.activeSelf, PauseCanvas.Instance.gameObject.activeSelf });
    }

    [Fact]
    public void PauseShowsTheLockScreenAndOnlyAnExecParamWithATypeUnlocks()
    {
        VRX vrx = BuildExample();
        AcceptLesson();
        // Outside a lock, a plain pause and a plain resume each need only one frame to show or
        // hide the lock screen.
        Send("pause play", "{}");
        Frames(1);
        Assert.True(LockScreen(vrx).activeSelf);
        Send("resume play", "{}");
        Frames(1);
        Assert.False(LockScreen(vrx).activeSelf);

        // After the tester's lock, resume and an execParam with an empty type are still notified,
        // but the lock screen stays. Only the type unlock hides it.
        new GameObject("Tester").AddComponent<VRXTester>().SendSocketLock();
        Send("resume play", "{}");
        Send("execParam", "{\"type\":\"\"}");
        Frames(1);
        Assert.True(LockScreen(vrx).activeSelf);
        Send("execParam", "{\"type\":\"unlock\"}");
        Frames(1);
        Assert.False(LockScreen(vrx).activeSelf);
        Assert.Equal(new[] { "Pause 2", "Resume 3", "SetLimitList 0", "Pause 4", "StartPlay 4", "Resume 5", "ExecParam 6", "Resume 7", "ExecParam 7" }, notified);
        // The service gets two report lines with status 2 over the connection accepted above.
        Assert.Equal(2, (int)JsonMapper.ToObject(fromLesson.ReadLine())["status"]);
        Assert.Equal(2, (int)JsonMapper.ToObject(fromLesson.ReadLine())["status"]);
    }

    [Fact]
    public void BrightnessMultipliesClampsAndShowsWhileRequested()
    {
        BuildExample();
        // Controllers multiply, and the result is clamped: 0.5 × 3 shows 1.5. Raising one to 8
        // gives 4, shown as 2. Adding a 0 controller gives 0 until it is hidden.
        Brightness.Controller half = new Brightness.Controller(0.5f);
        Brightness.Controller bright = new Brightness.Controller(3f);
        Frames(1);
        Assert.Equal(1.5f, Shown());
        bright.Brightness = 8f;
        Frames(1);
        Assert.Equal(2f, Shown());
        Brightness.Controller dark = new Brightness.Controller(0f);
        Frames(1);
        Assert.Equal(0f, Shown());
        dark.Hide();
        Frames(1);
        Assert.Equal(2f, Shown());
        // The overlay stays active while any controller is still shown and deactivates when the
        // last one hides.
        half.Hide();
        Assert.True(Brightness.Instance.gameObject.activeSelf);
        bright.Hide();
        Assert.False(Brightness.Instance.gameObject.activeSelf);
    }

    [Fact]
    public void ALockScreenActiveOnLoadKeepsBrightnessShown()
    {
        // Without any lesson, a Brightness with a material and an active PauseOnEnable are enough
        // to show the overlay at 0.3 after one frame.
        new GameObject("Brightness").AddComponent<Brightness>().mMat = new Material();
        new GameObject("LockScreen").AddComponent<PauseOnEnable>();
        Frames(1);
        Assert.Equal(new object[] { true, 0.3f }, new object[] { Brightness.Instance.gameObject.activeSelf, Shown() });
    }

    [Fact]
    public void LockLessonReportsStatusTwoOnce()
    {
        // In the lesson named Lock, two pauses give a single report with status 2. The sleep
        // leaves time for a second line to arrive before Available is checked to be zero.
        BuildExample("Lock");
        AcceptLesson();
        Send("pause play", "{}");
        Frames(3);
        Send("resume play", "{}");
        Send("pause play", "{}");
        Frames(5);
        JsonData report = JsonMapper.ToObject(fromLesson.ReadLine());
        Assert.Equal(new object[] { "Lock", 2 }, new object[] { (string)report["lessonName"], (int)report["status"] });
        Thread.Sleep(50);
        Assert.Equal(0, peer.Available);
    }
}
