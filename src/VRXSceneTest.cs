/*
 * Debug panel that lists every scene in the build settings as checkbox rows, five per page, with
 * previous and next paging and a T key that toggles the canvas. OnOK turns the checked rows into
 * VRX's limit list, ordered by each row's selection number, and sets VRX's mode from the dropdown.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VRXSceneTest : MonoBehaviour
{
    public GameObject mCanvas;

    public GameObject mContent;
    public GameObject mSceneItem;

    public Dropdown mMode;

    public struct PageInfo
    {
        public GameObject parent;
        public List<VRXSceneItem> items;
    }
    List<PageInfo> pages = new List<PageInfo>();
    int mCurPage = 0;
    /// <summary>
    /// Rows per page; it sets both the page count and how many rows each page receives.
    /// </summary>
    int mMaxPerPageCount = 5;

    /// <summary>
    /// Every row's ListeningValueChanged is attached, so a change in one row renumbers all of them.
    /// </summary>
    public System.Action<VRXSceneItem, int, bool> OnValueChange;

    // Use this for initialization
    void Start ()
    {
        List<string> modeList = new List<string>();
        modeList.Add("None");
        modeList.Add("Teaching");
        modeList.Add("Study");
        modeList.Add("Training");
        modeList.Add("Examination");
        // OnOK casts the selected option index straight to VRXMode, so this order has to follow
        // that enum.
        mMode.AddOptions(modeList);

        int sceneCount = UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings;
        // Ceiling division: 12 scenes give 12 / 5 = 2 plus 1 for the remainder, so 3 pages, the
        // last holding two rows.
        int pageCount = sceneCount / mMaxPerPageCount;
        if (sceneCount % mMaxPerPageCount > 0)
            ++pageCount;
        
        int sceneIndex = 0;
        for (int p = 0; p < pageCount; p++)
        {
            PageInfo info = new PageInfo();
            info.parent = new GameObject("page"+p);
            // Pages start hidden; SetActivePage at the end of Start shows only the current one.
            info.parent.SetActive(false);
            info.parent.transform.parent = mContent.transform;
            info.parent.transform.localPosition = new Vector3(0, 0, 0);
            info.parent.transform.localScale = new Vector3(1, 1, 1);
            info.items = new List<VRXSceneItem>();

            // Rows sit 50 units apart within a page, starting at y = -100.
            int y = -100;
            for (int i = 0; i < mMaxPerPageCount && sceneIndex < sceneCount; i++)
            {
                string name = System.IO.Path.GetFileNameWithoutExtension(UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(sceneIndex));
                // The clone is put under its page, so the position and scale set below are relative
                // to the page object.
                GameObject item = (GameObject)GameObject.Instantiate(mSceneItem, info.parent.transform.position, info.parent.transform.rotation);
                item.transform.parent = info.parent.transform;
                item.transform.localPosition = new Vector3(0, y, 0);
                item.transform.localScale = new Vector3(1, 1, 1);
                if (item)
                {
                    VRXSceneItem it = item.GetComponent<VRXSceneItem>();
                    OnValueChange += it.ListeningValueChanged;
                    // A row's index and name come from its build index, sceneIndex, which runs
                    // across pages.
                    it.SetIndex(p, i);
                    it.SetNum(0);
                    it.SetSceneName(name);
                    info.items.Add(it);
                }

                sceneIndex++;
                y -= 50;
            }

            pages.Add(info);
        }

        SetActivePage(mCurPage);
    }

    void SetActivePage(int pageIndex)
    {
        for(int i = 0; i < pages.Count; i++)
        {
            pages[i].parent.SetActive(i == pageIndex);
        }
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.T))
        {
            if (mCanvas)
                mCanvas.SetActive(!mCanvas.activeSelf);
        }
    }

    bool leftHandRayEnable = false;
    bool rightHandRayEnable = false;

    public void OnPreClick()
    {
        mCurPage--;
        // Clamped at the first page.
        if (mCurPage <= 0)
            mCurPage = 0;

        SetActivePage(mCurPage);
    }

    public void OnNextClick()
    {
        mCurPage++;
        // Clamped at the last page; with no pages this yields -1, and SetActivePage then hides
        // nothing and shows nothing.
        if (mCurPage >= pages.Count)
            mCurPage = pages.Count - 1;

        SetActivePage(mCurPage);
    }

    public void OnOK()
    {
        if(mCanvas)
        {
            mCanvas.SetActive(false);
        }

        List<VRXSceneItem> sceneList = new List<VRXSceneItem>();
        for (int p = 0; p < pages.Count; p++)
        {
            for (int i = 0; i < pages[p].items.Count; i++)
            {
                if (pages[p].items[i].isCheck())
                {
                    sceneList.Add(pages[p].items[i]);
                }
            }
        }

        // The array is as long as the number of checked rows, and each row goes to slot number
        // minus one. For example, checked rows numbered 2 and 1 fill slots 1 and 0. A number out
        // of range leaves its slot null.
        VRXLimit[] limitList = new VRXLimit[sceneList.Count];
        for(int i = 0; i < sceneList.Count; i++)
        {
            int num = sceneList[i].GetNum()-1;
            string name = sceneList[i].GetSceneName();
            if (num >= 0 && num < limitList.Length)
            {
                limitList[num] = new VRXLimit();
                limitList[num].sceneName = name;
            }
        }

        VRX.Instance.LimitList = limitList;

        int modeValue = mMode.value;
        if (modeValue >= 0)
        {
            VRX.Instance.Mode = (VRXMode)modeValue;
        }
    }
}
