/*
 * On each StartPlay notice from VRX, loads the target's scene when it names a build scene other
 * than the active one, then finishes that task. Only the registered instance listens, added in
 * Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Baidu.VR;

/// <summary>
/// Loads the start-play target's scene and then finishes the start-play task, which holds every
/// later command until then.
/// </summary>
public class SceneSwitch : Singleton2<SceneSwitch>
{
    void Start()
    {
        if (Instance == this)
        {
            VRX.Instance.AddListener(OnActionNotify);
        }
    }

    void OnDestroy()
    {
        // IsInstanceValid comes first because reading Instance with no registration would find or
        // create another SceneSwitch during teardown.
        if (IsInstanceValid && Instance == this)
        {
            if (Singleton2<VRX>.IsInstanceValid)
            {
                VRX.Instance.RemoveListener(OnActionNotify);
            }
            Destroy();
        }
    }

    public void OnActionNotify(VRXNotify type, uint taskid)
    {
        if (type != VRXNotify.StartPlay)
            return;

        VRXTarget target = VRX.Instance.Target;
        if (target != null && target.sceneName != GetCurSceneName() && IsBuildScene(target.sceneName))
        {
            SceneManager.LoadScene(target.sceneName);
        }
        // Reached for a null, current or unknown target too, so the held task is always finished.
        VRX.Instance.TaskFinished(taskid);
    }

    private static bool IsBuildScene(string sceneName)
    {
        for (int i = 0; i < SceneManager.sceneCountInBuildSettings; i++)
        {
            if (System.IO.Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(i)) == sceneName)
                return true;
        }
        return false;
    }

    public string GetCurSceneName()
    {
        return SceneManager.GetActiveScene().name;
    }
}
