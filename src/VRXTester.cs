/*
 * Sends hand-built JSON payloads through SocketClient.ActionNotify under the action names VRX
 * listens for, so VRX's handlers run as they would for those actions. Inspector fields supply the
 * step, subStep, extra data and execParam text.
 */
using UnityEngine;
using UnityEngine.UI;
using Baidu.VR;

public class VRXTester : MonoBehaviour
{
    public string step = "1";
    public string subStep = "0";
    public string extraData = "";
    public string execParam = "";
    public Vector3 syncAngle;
    public VRXHighlightComponentType highlightComponentType;

    public void SendSocketPlay()
    {
        string sceneName = Singleton2<SceneSwitch>.Instance.GetCurSceneName();
        // step and subStep are inserted without quotes, so they must be numeric text for the JSON
        // to parse; the empty limitList lets CheckLimitList allow every scene.
        string data = string.Format("{{\"lessonName\":\"1\",\"studentName\":\"张三\",\"mode\":1,\"target\":{{\"sceneName\":\"{0}\",\"step\":{{\"stepName\":\"3-0\",\"currentStep\":{1},\"subStep\":{2}}}}},\"limitList\":[]}}", sceneName, step, subStep);
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("start play", "", data);
    }

    public void SendSocketLock()
    {
        string sceneName = Singleton2<SceneSwitch>.Instance.GetCurSceneName();
        // The one limit entry allows only the current scene at this step and subStep.
        string data = string.Format("{{\"lessonName\":\"1\",\"studentName\":\"张三\",\"mode\":1,\"target\":{{\"sceneName\":\"{0}\",\"step\":{{\"stepName\":\"3-0\",\"currentStep\":{1},\"subStep\":{2}}}}},\"limitList\":[{{\"sceneName\":\"{0}\",\"steps\":[{{\"stepName\":\"3\",\"currentStep\":{1},\"subStep\":{2}}}]}}]}}", sceneName, step, subStep);
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("start play", "", data);
    }
    public void SendSocketUnLock()
    {
        // An empty limitList clears every restriction and sets mode 1.
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("set limitList", "", "{\"lessonName\":\"the_sun\",\"mode\":1,\"limitList\":[]}");
    }

    public void SendClose()
    {
        // A "start play" whose target scene is named "lock", with no limits.
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("start play", "", "{\"lessonName\":\"1\",\"studentName\":\"张三\",\"mode\":1,\"target\":{\"sceneName\":\"lock\"},\"limitList\":[]}");
    }

    public void Pause()
    {
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("pause play", "", "{\"lessonName\":\"1\",\"mode\":1}");
    }
    public void Resume()
    {
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("resume play", "", "{\"lessonName\":\"1\",\"mode\":1}");
    }
    public void SetVolumn(int vol)
    {
        // An integer value, which SetVolume requires before it changes the volume.
        string data = string.Format("{{\"lessonName\":\"1\",\"volume\":{0}}}", vol);
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("set volume", "", data);
    }

    public void SyncData(Vector3 angle)
    {
        Quaternion quat = Quaternion.Euler(angle.x, angle.y, angle.z);
        // Formatted in the invariant culture, so the decimal separator is always a point, as JSON
        // needs.
        string data = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{{\"quaternion\":[{0:F},{1:F},{2:F},{3:F}]}}",quat.x, quat.y, quat.z, quat.w);
        // With "F" in the invariant culture each component is rounded to two decimals, such as
        // 0.71.
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("synchronous data", "", data);
    }

    public void HighlightComponent(int index)
    {
        string data = string.Format("{{\"index\":[{0}]}}", index);
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("highlight component", "", data);
    }
    public void ExtraData()
    {
        // Sent unchanged; VRX finishes this task by itself only when mFinishExtraData is set.
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("extra data", "", extraData);
    }

    public void ExecParam()
    {
        // Sent unchanged; OnExecParam parses it as JSON, and a non-empty type field in it makes
        // VRX try to unlock.
        Singleton2<Baidu.VR.SocketClient>.Instance.ActionNotify("execParam", "", execParam);
    }
}
