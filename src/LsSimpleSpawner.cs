/*
 * Spawns a copy of submarinePrefab every spawnInterval seconds at one of two fixed points,
 * (-10,-2) or (10,-2), chosen at random. It passes the chosen side to the copy's LsSubmarine
 * component. Without a prefab, it logs an error and disables itself in Start.
 */
using UnityEngine;

public class LsSimpleSpawner : MonoBehaviour
{
    public GameObject submarinePrefab;
    public float spawnInterval = 3f;
    private float timer = 0f;
    
    void Start()
    {
        // 确保设置了潜艇预制体
        if (submarinePrefab == null)
        {
            Debug.LogError("潜艇预制体未设置！");
            // Disabling the component stops Update, so no spawn is attempted.
            enabled = false; // 禁用脚本
            return;
        }
    }
    
    void Update()
    {
        // 按时间间隔生成潜艇
        timer += Time.deltaTime;
        if (timer >= spawnInterval)
        {
            SpawnSubmarine();
            // Resetting to 0 rather than subtracting spawnInterval drops the frame's overshoot, so
            // each gap lasts slightly longer than spawnInterval.
            timer = 0f;
        }
    }
    
    void SpawnSubmarine()
    {
        // 确保潜艇预制体存在
        if (submarinePrefab == null)
        {
            return;
        }
        
        // 固定生成点 - 从左侧或右侧进入
        float x = -10f;
        float y = -2f;
        
        // The integer form of Random.Range excludes its max, so this is 0 or 1 with even odds.
        // True keeps the left entry at x = -10.
        bool direction = Random.Range(0, 2) == 0; // 随机方向
        
        // 如果是从右侧进入，调整生成位置
        if (!direction)
        {
            x = 10f;
        }
        
        Vector3 spawnPosition = new Vector3(x, y, 0);
        
        GameObject submarineObj = Instantiate(submarinePrefab, spawnPosition, Quaternion.identity);
        LsSubmarine submarine = submarineObj.GetComponent<LsSubmarine>();
        
        if (submarine != null)
        {
            // 设置移动方向
            submarine.SetMoveDirection(direction);
        }
    }
}
