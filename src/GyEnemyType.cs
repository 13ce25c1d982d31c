/// <summary>
/// 敌人类型 - 数值即GyEnemySpawner.enemyPrefabs的下标
/// </summary>
public enum GyEnemyType
{
    Basic,
    Fast,
    Tank,
    Elite,
    Boss
}
