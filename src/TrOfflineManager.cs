/*
 * Keeps two records in PlayerPrefs: the last offline user as JSON under one key, and a queue of
 * pending sync entries under another. Each queue operation reads the whole queue, changes it in
 * memory and writes it all back with an immediate PlayerPrefs.Save, so nothing is cached between
 * calls. Instance builds a persistent GameObject on first use, and OnDestroy clears the static
 * reference so a later access builds a fresh one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TrProject.Data;

/// <summary>
/// 离线数据管理器：离线保存的用户信息与待同步队列（保存在 PlayerPrefs）
/// 待同步数据以 TrSyncData 形式保存，Data 为 JSON 字符串
/// </summary>
public class TrOfflineManager : MonoBehaviour
{
    private static TrOfflineManager instance;

    public static TrOfflineManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject obj = new GameObject("TrOfflineManager");
                instance = obj.AddComponent<TrOfflineManager>();
                DontDestroyOnLoad(obj);
            }
            return instance;
        }
    }

    private const string OFFLINE_USER_KEY = "OfflineUserData";
    private const string PENDING_SYNC_KEY = "PendingSyncData";

    /// <summary>
    /// JsonUtility cannot write a bare List as the top-level value, so the queue is stored inside
    /// this wrapper object.
    /// </summary>
    [Serializable]
    private class TrSyncDataList
    {
        public List<TrSyncData> items = new List<TrSyncData>();
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void SaveOfflineUserData(UserData user)
    {
        PlayerPrefs.SetString(OFFLINE_USER_KEY, JsonUtility.ToJson(user));
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 离线保存的用户；没有时返回 null
    /// </summary>
    public UserData LoadOfflineUserData()
    {
        string json = PlayerPrefs.GetString(OFFLINE_USER_KEY, "");
        return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<UserData>(json);
    }

    public void SavePendingSync(PendingSync sync)
    {
        TrSyncDataList list = Load();
        // A string payload is stored as it is, and any other object is turned into JSON first. Ids
        // are not checked, so saving the same Id twice leaves two entries.
        list.items.Add(new TrSyncData
        {
            Id = sync.Id,
            Type = sync.Type,
            Timestamp = sync.Timestamp,
            Data = sync.Data as string ?? JsonUtility.ToJson(sync.Data),
            RetryCount = sync.RetryCount,
            IsSyncing = sync.IsSyncing
        });
        Save(list);
    }

    public List<PendingSync> GetPendingSyncs(string type)
    {
        // Timestamp is read as Unix milliseconds and turned into local time for Time; a type with
        // no entries gives an empty list.
        return Load().items.Where(item => item.Type == type).Select(item => new PendingSync
        {
            Id = item.Id,
            Type = item.Type,
            Data = item.Data,
            Timestamp = item.Timestamp,
            Time = DateTimeOffset.FromUnixTimeMilliseconds(item.Timestamp).LocalDateTime,
            RetryCount = item.RetryCount,
            IsSyncing = item.IsSyncing
        }).ToList();
    }

    public void RemovePendingSync(PendingSync sync)
    {
        TrSyncDataList list = Load();
        // Every entry with this Id goes at once, including duplicates saved earlier.
        list.items.RemoveAll(item => item.Id == sync.Id);
        Save(list);
    }

    private TrSyncDataList Load()
    {
        string json = PlayerPrefs.GetString(PENDING_SYNC_KEY, "");
        return string.IsNullOrEmpty(json) ? new TrSyncDataList() : JsonUtility.FromJson<TrSyncDataList>(json);
    }

    private void Save(TrSyncDataList list)
    {
        PlayerPrefs.SetString(PENDING_SYNC_KEY, JsonUtility.ToJson(list));
        PlayerPrefs.Save();
    }
}
