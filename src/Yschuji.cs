/*
 * Cycles through a list of image groups, showing one group at a time and flickering between its
 * two images at a fixed interval. A coroutine shows a group, alternates image1 and image2
 * switchCount times with a wait before each switch, then moves on to the next group. After the
 * last group it wraps to the first when loopPlayback is set, and stops otherwise. Start validates
 * the configuration and puts every group in its hidden starting state, while RestartSwitchProcess,
 * called from outside, stops any running cycle and starts a new one from the first group.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 背景切换系统 - 支持多组图片切换
/// </summary>
public class Yschuji : MonoBehaviour
{
    [System.Serializable]
    public class ImageGroup
    {
        public string groupName;
        public GameObject groupObject;
        public Image image1;
        public Image image2;
        /// <summary>
        /// Hidden from the inspector and reset to 6 in InitializeImageGroups; an even count means
        /// each group ends on image1, as it started.
        /// </summary>
        [HideInInspector]
        public int switchCount = 6;
    }

    [Header("图片组配置")]
    [Tooltip("所有背景图片组")]
    public List<ImageGroup> imageGroups = new List<ImageGroup>();
    [Header("切换配置")]
    [Tooltip("图片切换间隔时间(毫秒)")]
    public float switchInterval = 500; // 切换间隔时间(毫秒)
    [Tooltip("是否在所有组显示后循环播放")]
    public bool loopPlayback = true;

    private int currentGroupIndex = 0;
    private int currentSwitchCount = 0;
    private bool isImage1Active = true;
    private bool isRunning = false;

    void Start()
    {
        if (ValidateSetup())
        {
            InitializeImageGroups();
        }
        else
        {
            Debug.LogError("Yschuji: 背景切换系统初始化失败，请检查设置！");
        }
    }
    
    /// <summary>
    /// 开始背景切换
    /// </summary>
    void StartBackgroundSwitching()
    {
        // Stopping first keeps only one switching cycle running on this component.
        StopAllCoroutines();
        StartCoroutine(SwitchBackgroundProcess());
        isRunning = true;
    }

    /// <summary>
    /// Gives unnamed groups a 1-based default name such as Group_2 for the log messages, and fails
    /// on the first group missing its object or either image.
    /// </summary>
    bool ValidateSetup()
    {
        if (imageGroups.Count == 0)
        {
            Debug.LogError("Yschuji: 没有配置任何图片组！请在Inspector中添加图片组。");
            return false;
        }
        
        for (int i = 0; i < imageGroups.Count; i++)
        {
            ImageGroup group = imageGroups[i];
            
            if (string.IsNullOrEmpty(group.groupName))
            {
                group.groupName = "Group_" + (i + 1);
            }
            
            if (group.groupObject == null)
            {
                Debug.LogError("Yschuji: 图片组 " + group.groupName + " 的groupObject未设置！");
                return false;
            }
            
            if (group.image1 == null)
            {
                Debug.LogError("Yschuji: 图片组 " + group.groupName + " 的image1未设置！");
                return false;
            }
            
            if (group.image2 == null)
            {
                Debug.LogError("Yschuji: 图片组 " + group.groupName + " 的image2未设置！");
                return false;
            }
        }
        
        return true;
    }

    /// <summary>
    /// Runs only after validation succeeds, because it dereferences every group's object and both
    /// images.
    /// </summary>
    void InitializeImageGroups()
    {
        foreach (ImageGroup group in imageGroups)
        {
            group.groupObject.SetActive(false);
            group.image1.gameObject.SetActive(true);
            group.image2.gameObject.SetActive(false);
            group.switchCount = 6;
        }
    }

    IEnumerator SwitchBackgroundProcess()
    {
        // Every new cycle starts from the first group, whatever index RestartSwitchProcess set.
        currentGroupIndex = 0;
        
        while (true)
        {
            // 如果到达最后一组
            if (currentGroupIndex >= imageGroups.Count)
            {
                if (loopPlayback)
                {
                    currentGroupIndex = 0; // 循环回第一组
                }
                else
                {
                    // With loopPlayback off, the loop ends here and the last group stays visible,
                    // showing image1.
                    break; // 结束播放
                }
            }
            
            // The previous group is hidden and the new one shown with no yield in between, so no
            // frame passes with no group visible.
            ImageGroup currentGroup = imageGroups[currentGroupIndex];
            
            // 隐藏所有其他组
            HideAllGroupsExcept(currentGroupIndex);
            
            // 显示当前组
            currentGroup.groupObject.SetActive(true);
            
            // 重置切换计数
            currentSwitchCount = 0;
            isImage1Active = true;
            
            // 确保初始状态正确
            currentGroup.image1.gameObject.SetActive(true);
            currentGroup.image2.gameObject.SetActive(false);
            
            // 开始切换这一组的图片
            while (currentSwitchCount < currentGroup.switchCount)
            {
                // WaitForSeconds uses scaled time, so the flicker pauses while Time.timeScale is
                // 0.
                yield return new WaitForSeconds(switchInterval / 1000f);
                
                // 切换图片
                isImage1Active = !isImage1Active;
                currentGroup.image1.gameObject.SetActive(isImage1Active);
                currentGroup.image2.gameObject.SetActive(!isImage1Active);
                
                currentSwitchCount++;
            }
            
            // 切换到下一组
            currentGroupIndex++;
        }
        
        isRunning = false;
    }

    /// <summary>
    /// Works by index, so activeIndex must be a valid position and every other group's object must
    /// be assigned.
    /// </summary>
    void HideAllGroupsExcept(int activeIndex)
    {
        for (int i = 0; i < imageGroups.Count; i++)
        {
            if (i != activeIndex)
            {
                imageGroups[i].groupObject.SetActive(false);
            }
        }
    }

    // 公共方法：重新开始背景切换过程
    public void RestartSwitchProcess()
    {
        // 停止之前的协程
        StopAllCoroutines();
        
        // 重置状态
        currentGroupIndex = 0;
        isRunning = true;
        
        // 隐藏所有组
        foreach (ImageGroup group in imageGroups)
        {
            if (group.groupObject != null)
            {
                group.groupObject.SetActive(false);
            }
        }
        
        // 重新开始切换过程
        StartBackgroundSwitching();
    }
}
