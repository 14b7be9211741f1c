using Baidu.VR;

/// <summary>
/// Locks the lesson while the start-play target is inside the limit list: its lock screen, an
/// object holding PauseOnEnable, is shown while the lesson is locked or paused and inactive while
/// it runs.
/// </summary>
public class VRXPause : IVRXPause
{
    public PauseOnEnable mLockScreen;

    private bool mLocked = false;

    public override SolveStartPlayerResult OnStartPlay(VRXTarget target)
    {
        // A target without a step is not inside the limit list.
        bool inside = target != null && target.step != null
            && VRX.Instance.InLimitList(target.sceneName, target.step.currentStep, target.step.subStep);
        if (inside)
        {
            if (mLocked)
                return SolveStartPlayerResult.Keep;
            mLocked = true;
            mLockScreen.gameObject.SetActive(true);
            return SolveStartPlayerResult.Lock;
        }
        return TryUnlock() ? SolveStartPlayerResult.UnLock : SolveStartPlayerResult.None;
    }

    public override void TryPause()
    {
        mLockScreen.gameObject.SetActive(true);
    }

    public override void TryResume()
    {
        if (!mLocked)
            mLockScreen.gameObject.SetActive(false);
    }

    public override bool TryUnlock()
    {
        if (!mLocked)
            return false;
        mLocked = false;
        mLockScreen.gameObject.SetActive(false);
        return true;
    }
}
