using UnityEngine;

/// <summary>
/// The pause handler VRX asks on start play, pause play, resume play and execParam.
/// </summary>
public abstract class IVRXPause : MonoBehaviour
{
    public enum SolveStartPlayerResult
    {
        None,
        Lock,
        UnLock,
        Keep
    }

    public abstract SolveStartPlayerResult OnStartPlay(VRXTarget target);
    public abstract void TryPause();
    public abstract void TryResume();
    public abstract bool TryUnlock();
}
