/*
 * Pauses the game while this component is enabled. Enabling creates or re-shows a brightness
 * controller at Brightness, freezes Time.timeScale and shows the shared PauseCanvas with Text.
 * Disabling sets timeScale back to 1, hides and drops the controller, and hides the canvas if it
 * is still valid. Start also waits one frame and, when the socket client's lesson name is "Lock",
 * reports status 2 as JSON.
 */
using UnityEngine;
using System.Collections;
using LitJson;

namespace Baidu.VR {
    /// <summary>
    /// Pauses the game while this object is enabled and undoes it when disabled, Time.timeScale
    /// included.
    /// </summary>
    public class PauseOnEnable : MonoBehaviour {
        public float Brightness = 0.3f;
        public string Text = "";
        protected Brightness.Controller brightnessCtrl;

        void Start(){
            StartCoroutine(DelayReport());
        }

        void OnEnable() {
            if (brightnessCtrl == null) {
                brightnessCtrl = new Brightness.Controller(Brightness);
            } else {
                brightnessCtrl.Show(Brightness);
            }

            Time.timeScale = 0;
            PauseCanvas.Instance.SetText(Text);
            PauseCanvas.Instance.Show();
        }

        void OnDisable() {
            Time.timeScale = 1;
            if (brightnessCtrl != null) {
                brightnessCtrl.Hide();
                // Nulling the controller means the next OnEnable builds a new one rather than
                // re-showing this one.
                brightnessCtrl = null;
            }
            // OnDisable can run while objects are being torn down, so the canvas singleton is
            // checked before use.
            if (PauseCanvas.IsInstanceValid) {
                PauseCanvas.Instance.Hide();
            }
        }

        IEnumerator DelayReport(){
            // Waiting a frame lets every other object's Start run before lessonName is read.
            yield return null;
            if (SocketClient.Instance.lessonName == "Lock"){
                Report(2);
            }
        }

        void Report(int status){
            // With status 2 this serializes to an object with action "report", the lesson name,
            // the current scene name and status 2.
            var root = new JsonData {
                ["action"] = "report",
                ["lessonName"] = SocketClient.Instance.lessonName,
                ["sceneName"] = SceneSwitch.Instance.GetCurSceneName(),
                ["status"] = status
            };
            string msg = root.ToJson();
            SocketClientSingleton.Instance.reportStatus(msg);
        }
    }
}
