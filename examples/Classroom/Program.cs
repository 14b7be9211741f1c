// The engine player's part, for trying the scripts under the stand-in engine (stubs/UnityEngine):
// it builds a lesson scene's objects, prints what each command changes and runs frames, about 30 a
// second, until Application.Quit.
//   dotnet run --project examples/Classroom -- [--lesson=NAME] SCENE [SCENE...]
using System;
using System.Collections.Generic;
using System.Threading;
using Baidu.VR;
using LitJson;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Classroom
{
    /// <summary>
    /// The platform's hook: the lesson name comes from the command line.
    /// </summary>
    public class ClassroomSocketClient : SocketClient
    {
        public static string lesson = "";

        public override string getPackageName()
        {
            return lesson;
        }
    }

    public static class Program
    {
        /// <summary>
        /// The objects a lesson scene holds: SocketClient (debug off), VRX and SceneSwitch on one root
        /// object, and under it Brightness, PauseCanvas, the lock screen and the pause handler.
        /// </summary>
        public static VRX BuildLesson()
        {
            GameObject root = new GameObject("VRX");
            root.AddComponent<ClassroomSocketClient>().debug = false;
            VRX vrx = root.AddComponent<VRX>();
            // This lesson has no handlers for extra data and exec params.
            vrx.mFinishExtraData = true;
            vrx.mFinishExecParam = true;
            root.AddComponent<SceneSwitch>();

            GameObject brightness = Child(root, "Brightness");
            brightness.AddComponent<Renderer>().material = new Material();
            brightness.AddComponent<Brightness>();

            GameObject canvas = Child(root, "PauseCanvas");
            canvas.AddComponent<PauseCanvas>().mText = Child(canvas, "Text").AddComponent<Text>();
            canvas.GetComponent<PauseCanvas>().Hide();

            GameObject lockScreen = Child(root, "LockScreen");
            lockScreen.SetActive(false);
            lockScreen.AddComponent<PauseOnEnable>().Text = "The teacher has paused the lesson";
            VRXPause pause = root.AddComponent<VRXPause>();
            pause.mLockScreen = lockScreen.GetComponent<PauseOnEnable>();
            vrx.mVRXPause = pause;
            return vrx;
        }

        public static GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.transform.parent = parent.transform;
            return child;
        }

        static void Print(VRXNotify type, uint taskid)
        {
            VRX vrx = VRX.Instance;
            string changed = "";
            switch (type)
            {
                case VRXNotify.StartPlay:
                    changed = "lesson " + vrx.LessonName + ", student " + vrx.StudentName + ", mode " + vrx.Mode
                        + ", target " + JsonMapper.ToJson(vrx.Target) + ", scene " + SceneManager.GetActiveScene().name;
                    break;
                case VRXNotify.SetLimitList: changed = "mode " + vrx.Mode + ", limits " + JsonMapper.ToJson(vrx.LimitList); break;
                case VRXNotify.Pause:
                case VRXNotify.Resume: changed = "time scale " + Time.timeScale; break;
                case VRXNotify.SetVolume: changed = "volume " + vrx.Volume; break;
                case VRXNotify.SyncData: changed = JsonMapper.ToJson(vrx.SyncData); break;
                case VRXNotify.HighlightComponent: changed = JsonMapper.ToJson(vrx.HighlightComponent); break;
                case VRXNotify.ExtraData: changed = vrx.ExtraData; break;
                case VRXNotify.ExecParam: changed = JsonMapper.ToJson(vrx.ExecParam); break;
                case VRXNotify.LoginInfo: changed = JsonMapper.ToJson(vrx.LoginData); break;
            }
            Console.WriteLine(type + " (task " + taskid + ") " + changed);
        }

        static int Main(string[] args)
        {
            List<string> scenes = new List<string>();
            foreach (string arg in args)
            {
                if (arg.StartsWith("--lesson="))
                    ClassroomSocketClient.lesson = arg.Substring("--lesson=".Length);
                else
                    scenes.Add(arg);
            }
            if (scenes.Count == 0)
            {
                Console.Error.WriteLine("usage: Classroom [--lesson=NAME] SCENE [SCENE...]");
                return 2;
            }
            EngineHost.SetBuildScenes(scenes.ToArray());
            BuildLesson();
            // After the first frame, so that SceneSwitch has already handled a StartPlay when it is printed.
            EngineHost.RunFrame();
            VRX.Instance.AddListener(Print);
            Console.WriteLine("Running scene " + SceneManager.GetActiveScene().name + "; the console's exit ends it.");
            while (!EngineHost.QuitCalled)
            {
                EngineHost.RunFrame();
                Thread.Sleep(33);
            }
            return 0;
        }
    }
}
