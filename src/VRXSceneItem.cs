/*
 * A checkbox row naming one scene and showing its selection order. Checking gives the row the
 * current count of checked rows; unchecking clears it and, through VRXSceneTest's OnValueChange,
 * moves every higher number down by one.
 */
using UnityEngine;
using UnityEngine.UI;

public class VRXSceneItem : MonoBehaviour
{
    public Text mTxtNum;
    public Toggle mCheck;

    private int mPage;
    private int mIndex;
    private int mNum = 0;

    /// <summary>
    /// Shared by all rows. For example, with two rows checked, checking a third raises it to 3, and
    /// that row shows 3.
    /// </summary>
    static int isOnCount;
    public void OnValueChanged()
    {
        bool isOn = mCheck.isOn;
        if(isOn)
        {
            isOnCount += 1;
        }
        else
        {
            isOnCount -= 1;
        }
        VRXSceneTest test = GetComponentInParent<VRXSceneTest>();
        if(test)
        {
            // The parent broadcasts to every row, this one included.
            test.OnValueChange(this, mNum, isOn);
        }
    }
    
    public void ListeningValueChanged(VRXSceneItem item, int num, bool isOn)
    {
        if (isOn)
        {
            if (item == this)
            {
                SetNum(isOnCount);
            }
        }
        else
        {
            if (item == this)
            {
                SetNum(0);
            }
            else
            {
                // The unchecked row's old number is num. Rows at or above it move down one: with
                // rows 1, 2 and 3, unchecking row 2 turns row 3 into row 2.
                if (mNum >= num)
                {
                    mNum--;
                    if (mNum < 0)
                        mNum = 0;
                    SetNum(mNum);
                }
            }
        }
    }

    public void SetIndex(int page, int index)
    {
        mPage = page;
        mIndex = index;
    }

    public int GetNum()
    {
        return mNum;
    }

    public void SetNum(int i)
    {
        mNum = i;
        if (mTxtNum)
        {
            // A number of 0 shows as blank.
            mTxtNum.text = i == 0 ? "" : (i + "");
        }
    }

    public void SetSceneName(string name)
    {
        if (mCheck)
        {
            mCheck.GetComponentInChildren<Text>().text = name;
        }
    }

    public string GetSceneName()
    {
        if (mCheck)
        {
            return mCheck.GetComponentInChildren<Text>().text;
        }
        return "";
    }

    public bool isCheck()
    {
        return mCheck && mCheck.isOn;
    }
}
