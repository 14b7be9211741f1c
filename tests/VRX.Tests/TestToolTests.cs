/*
 * Tests the scene picker and the tester buttons. The picker test builds the picker by hand, then
 * reads the items it creates from its OnValueChange delegate. It pages through them, toggles the
 * canvas with T, and checks items and applies them to VRX as the limit list and mode. The tester
 * test presses every button under a culture that uses a comma as the decimal separator. It then
 * compares the notifications and the values VRX stores.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Classroom.Program;

public class TestToolTests : LessonScene
{
    static void Click(VRXSceneItem item, bool isOn)
    {
        item.mCheck.isOn = isOn;
        item.OnValueChanged();
    }

    [Fact]
    public void ScenePickerPagesNumbersCheckedScenesAndSetsTheLimitList()
    {
        VRX vrx = Build<VRX>();
        EngineHost.SetBuildScenes("S0", "S1", "S2", "S3", "S4", "S5", "S6");
        GameObject prefab = new GameObject("Item");
        VRXSceneItem prefabItem = prefab.AddComponent<VRXSceneItem>();
        // The prefab gives each item a number text, a toggle and a label under the toggle. The
        // picker also needs a canvas, a content object and a mode dropdown.
        prefabItem.mTxtNum = Child(prefab, "Num").AddComponent<Text>();
        prefabItem.mCheck = Child(prefab, "Check").AddComponent<Toggle>();
        Child(prefabItem.mCheck.gameObject, "Label").AddComponent<Text>();
        GameObject pickerObject = new GameObject("Picker");
        VRXSceneTest picker = pickerObject.AddComponent<VRXSceneTest>();
        picker.mCanvas = Child(pickerObject, "Canvas");
        picker.mContent = Child(picker.mCanvas, "Content");
        picker.mSceneItem = prefab;
        picker.mMode = new GameObject("Mode").AddComponent<Dropdown>();
        Frames(1);

        // Each created item subscribes to OnValueChange, so the invocation list yields the items
        // in build-scene order.
        VRXSceneItem[] items = picker.OnValueChange.GetInvocationList().Select(d => (VRXSceneItem)d.Target).ToArray();
        Assert.Equal(new[] { "S0", "S1", "S2", "S3", "S4", "S5", "S6" }, items.Select(i => i.GetSceneName()));
        // Items go five to a page. With seven scenes, items 0–4 share the first parent and items
        // 5–6 the second, and both pages sit under the content.
        GameObject first = items[0].transform.parent.gameObject, second = items[5].transform.parent.gameObject;
        Assert.Equal(new[] { first, first, first, first, first, second, second }, items.Select(i => i.transform.parent.gameObject));
        Assert.Equal(picker.mContent.transform, second.transform.parent);
        Func<bool[]> shown = () => new[] { first.activeSelf, second.activeSelf };
        // Previous on the first page stays there. Two nexts stop on the last page, and one
        // previous goes back to the first.
        picker.OnPreClick();
        Assert.Equal(new[] { true, false }, shown());
        picker.OnNextClick();
        picker.OnNextClick();
        Assert.Equal(new[] { false, true }, shown());
        picker.OnPreClick();
        Assert.Equal(new[] { true, false }, shown());
        // Each frame in which T is pressed toggles the picker canvas.
        EngineHost.PressKey(KeyCode.T);
        Frames(1);
        Assert.False(picker.mCanvas.activeSelf);
        EngineHost.PressKey(KeyCode.T);
        Frames(1);
        Assert.True(picker.mCanvas.activeSelf);

        // Checked items are numbered in check order, and unchecking renumbers them. Checking 2, 6
        // and 4 and then unchecking 6 leaves item 2 at 1, item 4 at 2, and item 6 at 0 with a
        // blank label.
        Click(items[2], true);
        Click(items[6], true);
        Click(items[4], true);
        Click(items[6], false);
        Assert.Equal(new[] { 1, 0, 2 }, new[] { items[2], items[6], items[4] }.Select(i => i.GetNum()));
        Assert.Equal(new[] { "1", "", "2" }, new[] { items[2], items[6], items[4] }.Select(i => i.mTxtNum.text));
        // OK sets the limit list to the checked scenes in number order and the mode to the
        // dropdown value, then hides the canvas.
        picker.mMode.value = (int)VRXMode.Training;
        picker.OnOK();
        Assert.Equal(new[] { "S2", "S4" }, vrx.LimitList.Select(l => l.sceneName));
        Assert.Equal(VRXMode.Training, vrx.Mode);
        Assert.False(picker.mCanvas.activeSelf);
        Click(items[2], false);
        Click(items[4], false);
    }

    [Fact]
    public void TesterButtonsSendTheirCommands()
    {
        VRX vrx = BuildExample();
        VRXTester tester = new GameObject("Tester").AddComponent<VRXTester>();
        tester.extraData = "{\"hint\":1}";
        tester.execParam = "{\"name\":\"valve\",\"type\":\"open\"}";
        // The comma separator checks that the tester writes numbers the same way in any culture. A
        // 90° Y rotation must still arrive as the quaternion Y value 0.71, since sin 45° ≈ 0.707.
        // The finally restores the culture for later tests.
        CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        CultureInfo.CurrentCulture = comma;
        try
        {
            tester.SendSocketPlay();
            tester.SendSocketLock();
            tester.SendSocketUnLock();
            tester.SendClose();
            tester.Pause();
            tester.Resume();
            tester.SetVolumn(40);
            tester.SyncData(new Vector3(0, 90, 0));
            tester.HighlightComponent((int)VRXHighlightComponentType.OilConservator);
            tester.ExtraData();
            tester.ExecParam();
            Frames(2);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
        // Notifications arrive in the order the buttons were pressed. One command can give several
        // notifications, such as the lock's Pause and StartPlay, which share one id.
        Assert.Equal(new[] { "SetLimitList 0", "StartPlay 2", "SetLimitList 0", "Pause 3", "StartPlay 3", "SetLimitList 4",
            "SetLimitList 0", "Resume 5", "Pause 6", "Resume 7", "SetVolume 8", "SyncData 9", "HighlightComponent 10",
            "ExtraData 11", "ExecParam 12" }, notified);
        // The checked values come from the last command of each kind: the target scene, the
        // volume, the rounded quaternion Y, the first highlight index, the extra data text and the
        // execParam name.
        Assert.Equal(new object[] { "lock", 40f, 0.71f, 2, "{\"hint\":1}", "valve" },
            new object[] { vrx.Target.sceneName, vrx.Volume, vrx.SyncData.quaternion[1], vrx.HighlightComponent.index[0], vrx.ExtraData, vrx.ExecParam.name });
    }
}
