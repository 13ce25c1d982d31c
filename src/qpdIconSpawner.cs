/*
 * Runs a rising board of UI icons. A coroutine lifts every existing row by rowSpacing and then
 * places a new row of ten icons at the spawn point every spawnInterval seconds, and a delayed
 * check ends the game once any icon reaches topY. Each row is kept twice, as qpdIcon components in
 * iconRows and as spawned roots in iconParentRows, and the two lists grow and shrink at the same
 * index. CheckRowComplete clears a row whose icons all share one axis, drops the rows above it,
 * and spawns an early row when fewer than minRowCount remain.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class qpdIconSpawner : MonoBehaviour
{
    /// <summary>
    /// Set by the first spawner's Awake; any later spawner destroys its own GameObject, and
    /// OnDestroy clears the field only if it still points to this one.
    /// </summary>
    public static qpdIconSpawner Instance;
    
    [Header("图标预制体")]
    public GameObject iconPrefab;
    
    [Header("图片资源")]
    public Sprite[] difficulty1Sprites;
    public Sprite[] difficulty2Sprites;
    public Sprite[] difficulty3Sprites;
    public Sprite[] difficulty4Sprites;
    
    [Header("生成设置")]
    public Transform spawnParent;
    public Transform spawnPoint;
    /// <summary>
    /// Side length of each icon's parent container in anchored units; with iconSpacing it sets the
    /// row width, e.g. 100 and 10 give 10 × 100 + 9 × 10 = 1090.
    /// </summary>
    public float iconSize = 100f;
    /// <summary>
    /// Fraction of iconSize given to the child graphic, so 0.7 on a 100 container makes the child
    /// 70 by 70.
    /// </summary>
    public float childIconScale = 0.7f;
    public float iconSpacing = 10f;
    /// <summary>
    /// Seconds between timed rows; StartSpawning places the first row at once, without this wait.
    /// </summary>
    public float spawnInterval = 5f;
    /// <summary>
    /// Both the rise per spawn and the drop per cleared row below use this step, so one drop undoes
    /// exactly one rise.
    /// </summary>
    public float rowSpacing = 150f;
    
    [Header("动画设置")]
    public float moveDuration = 0.3f;
    public Ease moveEase = Ease.OutQuad;
    
    [Header("位置设置")]
    public float topY = 400f;
    
    [Header("行数管理")]
    public int minRowCount = 3;
    
    /// <summary>
    /// Stamped on every icon of the next row and only raised after each spawn until ClearAllIcons
    /// resets it, so every live row carries its own index for CheckRowComplete to look up.
    /// </summary>
    private int currentRowIndex = 0;
    private bool isSpawning = false;
    private Coroutine spawnCoroutine;
    
    [Header("行管理")]
    private List<List<GameObject>> iconParentRows = new List<List<GameObject>>();
    /// <summary>
    /// qpdIcon components per row, at the same list index as their roots; ClearRow depends on that
    /// shared index to find the matching roots.
    /// </summary>
    private List<List<qpdIcon>> iconRows = new List<List<qpdIcon>>();
    
    [Header("分数文本预制体")]
    public GameObject scoreTextPrefab;
    
    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }
    
    /// <summary>
    /// Returns without spawning if any of the three required references is missing. It does not
    /// remove rows already on the board; ClearAllIcons does that and also resets the row counter.
    /// </summary>
    public void StartSpawning()
    {
        if (iconPrefab == null)
        {
            Debug.LogError("[qpdIconSpawner] Icon Prefab 未设置!请在 Inspector 中拖入 qpdIconPrefab!");
            return;
        }
        if (spawnParent == null)
        {
            Debug.LogError("[qpdIconSpawner] Spawn Parent 未设置!请在 Inspector 中拖入 GameArea!");
            return;
        }
        if (spawnPoint == null)
        {
            Debug.LogError("[qpdIconSpawner] Spawn Point 未设置!请在 Inspector 中拖入出生点对象!");
            return;
        }
        
        isSpawning = true;
        // Resetting here numbers the first row 0.
        currentRowIndex = 0;
        
        // 生成第一行
        SpawnRow();
        
        // 开始自动生成
        if (spawnCoroutine != null)
            StopCoroutine(spawnCoroutine);
        // Any earlier coroutine is stopped first, so only one timer runs.
        spawnCoroutine = StartCoroutine(SpawnRoutine());
    }
    
    public void StopSpawning()
    {
        // Clearing the flag also ends the coroutine loop at its next wake and makes
        // CheckAndSpawnIfNeeded return early.
        isSpawning = false;
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
    }
    
    /// <summary>
    /// The flag is checked again after the wait because StopSpawning or a game over can happen
    /// while it sleeps.
    /// </summary>
    private System.Collections.IEnumerator SpawnRoutine()
    {
        while (isSpawning)
        {
            yield return new WaitForSeconds(spawnInterval);
            
            if (isSpawning && !qpdGameManager.Instance.isGameOver)
            {
                // Existing rows are shifted up before the new row is placed, so the new row takes
                // the spawn point's Y without overlapping. The top limit is checked once the move has ended.
                MoveAllRowsUp();
                SpawnRow();
                Invoke(nameof(CheckGameOver), moveDuration);
            }
        }
    }
    
    /// <summary>
    /// Builds ten icons side by side, centred on X = 0 at the spawn point's anchored Y, and each
    /// one scales in from zero. It then sets their angles and records the row in both lists. An
    /// instance whose prefab has no qpdIcon is destroyed and skipped, so such a row holds fewer
    /// than ten entries.
    /// </summary>
    private void SpawnRow()
    {
        List<qpdIcon> row = new List<qpdIcon>();
        List<GameObject> parentRow = new List<GameObject>();
        
        // 获取当前图片
        Sprite sprite = GetCurrentSprite();
        
        // 获取出生点的Y坐标
        RectTransform spawnPointRT = spawnPoint.GetComponent<RectTransform>();
        // Falls back to Y = 0 when the spawn point has no RectTransform.
        float spawnY = spawnPointRT != null ? spawnPointRT.anchoredPosition.y : 0;
        
        // 计算X位置:10个图标紧密排列并居中
        float totalWidth = iconSize * 10 + iconSpacing * 9;
        // Centre of the first icon: for a width of 1090 and a size of 100, startX = -545 + 50 =
        // -495, and icon 9 lands at -495 + 9 × 110 = 495, so the row is symmetric about 0.
        float startX = -totalWidth / 2 + iconSize / 2;
        
        for (int i = 0; i < 10; i++)
        {
            GameObject iconParent = Instantiate(iconPrefab, spawnParent);
            
            qpdIcon icon = iconParent.GetComponentInChildren<qpdIcon>();
            
            if (icon == null)
            {
                Debug.LogError($"[qpdIconSpawner] 预制体 '{iconPrefab.name}' 或其子对象中没有找到 qpdIcon 脚本组件!");
                Destroy(iconParent);
                continue;
            }
            
            // Every icon in a row gets the same sprite from GetCurrentSprite, which can be null.
            icon.SetSprite(sprite);
            icon.SetRowIndex(currentRowIndex);
            icon.scoreTextPrefab = scoreTextPrefab;
            
            // 父物体作为容器，设置默认大小
            RectTransform parentRT = iconParent.GetComponent<RectTransform>();
            parentRT.sizeDelta = new Vector2(iconSize, iconSize);
            
            // 计算Icon位置（使用父物体的parentRT）
            float xPos = startX + i * (iconSize + iconSpacing);
            parentRT.anchoredPosition = new Vector2(xPos, spawnY);
            
            // 子对象是具体的图形显示（调整大小和缩放的目标）
            RectTransform iconRT = icon.GetComponent<RectTransform>();
            // 设置子对象大小，然后应用缩放
            if (iconRT != null)
            {
                float childSize = iconSize * childIconScale;
                iconRT.sizeDelta = new Vector2(childSize, childSize);
            }
            // Each icon starts at zero scale so the tween below grows it in. The delay of 0.03 s
            // per slot staggers the row from left to right: the last icon starts at 0.27 s and is
            // full size at 0.52 s.
            parentRT.localScale = Vector3.zero;
            // 使用shortcut DOScale（DOTween会自动作用于RectTransform）
            parentRT.DOScale(Vector3.one, 0.25f)
	            .SetEase(Ease.OutBack)
	            .SetDelay(i * 0.03f);
            
            row.Add(icon);
            parentRow.Add(iconParent); // 存储父物体，用于后续移动和删除
        }
        
        // 设置随机角度(根据错误方向计数)
        SetRandomRotations(row);
        
        iconRows.Add(row);
        iconParentRows.Add(parentRow);
        currentRowIndex++;
    }
    
    /// <summary>
    /// Picks one correct angle from the eight multiples of 45° and gives it to every icon except
    /// wrongCount of them, which get a random angle off that axis. wrongCount is capped at 10; a
    /// value of zero or less leaves every icon correct.
    /// </summary>
    private void SetRandomRotations(List<qpdIcon> row)
    {
        int wrongCount = qpdGameManager.Instance.wrongDirectionCount;
        wrongCount = Mathf.Min(wrongCount, 10);
        
        float correctAngle = Random.Range(0, 8) * 45f;
        // The opposite angle is kept out of the wrong choices because GetDirectionIndex maps both
        // to one index (90° and 270° both give 2), so an icon at that angle would still match the
        // row.
        float oppositeAngle = (correctAngle + 180f) % 360f;
        
        Debug.Log($"[生成] 正确角度={correctAngle}, 对向角度={oppositeAngle}, 错误数量={wrongCount}");
        
        // Exactly six angles remain, e.g. for 90°: 0, 45, 135, 180, 225 and 315. Each wrong icon
        // draws on its own, so two wrong icons may share an angle.
        List<float> availableWrongAngles = new List<float>();
        for (int i = 0; i < 8; i++)
        {
            float angle = i * 45f;
            if (angle != correctAngle && angle != oppositeAngle)
            {
                availableWrongAngles.Add(angle);
            }
        }
        
        List<int> indices = new List<int>();
        for (int i = 0; i < 10; i++) indices.Add(i);
        
        // Fisher–Yates shuffle of slots 0–9, so the wrong angles land on random positions rather
        // than on the first slots.
        for (int i = 0; i < indices.Count; i++)
        {
            int r = Random.Range(i, indices.Count);
            int temp = indices[i];
            indices[i] = indices[r];
            indices[r] = temp;
        }
        
        string debugStr = "[角度设置] ";
        
        // Step i sets slot indices[i], and the first wrongCount steps get wrong angles.
        for (int i = 0; i < row.Count; i++)
        {
            if (i < wrongCount)
            {
                float wrongAngle = availableWrongAngles[Random.Range(0, availableWrongAngles.Count)];
                row[indices[i]].SetRotation(wrongAngle);
                debugStr += $"[{indices[i]}]={wrongAngle}° ";
            }
            else
            {
                row[indices[i]].SetRotation(correctAngle);
                debugStr += $"[{indices[i]}]={correctAngle}° ";
            }
        }
        
        Debug.Log(debugStr);
    }
    
    /// <summary>
    /// Starts a rise of rowSpacing over moveDuration for every live root; destroyed roots are
    /// skipped.
    /// </summary>
    private void MoveAllRowsUp()
    {
        foreach (var parentRow in iconParentRows)
        {
            foreach (var iconParent in parentRow)
            {
                if (iconParent != null)
                {
                    RectTransform rt = iconParent.GetComponent<RectTransform>();
                    // A move still running is finished first, so the rise starts from where it would end.
                    DOTween.Kill(rt, true);
                    float newY = rt.anchoredPosition.y + rowSpacing;
                    rt.DOAnchorPosY(newY, moveDuration).SetEase(moveEase);
                }
            }
        }
    }
    
    /// <summary>
    /// Drops every root strictly above clearedRowY by one rowSpacing with a bounce, and leaves
    /// roots at or below it in place. ClearRow calls it after taking the cleared row out of
    /// iconParentRows, so the roots still scaling out are not moved.
    /// </summary>
    private void CompactRowsAfterClear(float clearedRowY)
    {
        foreach (var parentRow in iconParentRows)
        {
            foreach (var iconParent in parentRow)
            {
                if (iconParent != null)
                {
                    RectTransform rt = iconParent.GetComponent<RectTransform>();
                    // A rise still running is finished first, so the row's place and its drop count from where it would end.
                    DOTween.Kill(rt, true);
                    
                    if (rt.anchoredPosition.y > clearedRowY)
                    {
                        float newY = rt.anchoredPosition.y - rowSpacing;
                        rt.DOAnchorPosY(newY, moveDuration).SetEase(Ease.OutBounce);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Maps an angle to an axis index from 0 to 3, where opposite directions match. For example,
    /// -45 becomes 315, then 7, then 3, the same result as 135; 350 rounds to 8 and wraps to 0, the
    /// same result as 0°.
    /// </summary>
    private int GetDirectionIndex(float angle)
    {
        angle = angle % 360f;
        // C# % keeps the sign of the dividend, so negative angles are shifted into 0–360 here.
        if (angle < 0) angle += 360f;
        
        int index = Mathf.RoundToInt(angle / 45f) % 8;
        return index % 4;
    }
    
    /// <summary>
    /// Finds the row whose first icon carries rowIndex and clears it if every icon gives the same
    /// axis index. It returns quietly when no row matches, and a null icon makes the row not
    /// clearable.
    /// </summary>
    public void CheckRowComplete(int rowIndex)
    {
        List<qpdIcon> targetRow = null;
        foreach (var row in iconRows)
        {
            // Rows are matched by the index stamped on the icon, not by list position, because
            // clears shift later rows down the list.
            if (row != null && row.Count > 0 && row[0] != null && row[0].rowIndex == rowIndex)
            {
                targetRow = row;
                break;
            }
        }
        
        if (targetRow == null || targetRow.Count == 0) return;
        
        bool allSame = true;
        // -1 means no direction has been read yet; real indices are 0–3.
        int firstDir = -1;
        string debugStr = $"[检查行{rowIndex}] ";
        
        foreach (qpdIcon icon in targetRow)
        {
            if (icon == null)
            {
                allSame = false;
                debugStr += "null图标! ";
                break;
            }
            
            float normalized = icon.GetNormalizedRotation();
            int dir = GetDirectionIndex(normalized);
            debugStr += $"{normalized}°(方向{dir}) ";
            
            if (firstDir < 0)
            {
                firstDir = dir;
            }
            else if (dir != firstDir)
            {
                allSame = false;
            }
        }
        
        Debug.Log(debugStr);
        
        if (allSame)
        {
            Debug.Log($"[消除] 第 {rowIndex} 行方向一致,准备消除! 方向索引={firstDir}");
            ClearRow(targetRow);
        }
        else
        {
            Debug.Log($"[检查] 第 {rowIndex} 行方向不一致,无法消除");
        }
    }
    
    /// <summary>
    /// Plays the clear sound and reads the row's settled Y. Each icon then shows its score text,
    /// and each root scales out over 0.3 s and is destroyed. The row earns 100 points and leaves
    /// both lists, the rows above it drop, and a refill check is scheduled.
    /// </summary>
    private void ClearRow(List<qpdIcon> row)
    {
        // 播放消除音效
        qpdAudioManager.Instance.PlayClearSound();
        
        // The root list is found by the icon list's position, so both lists must stay in step.
        int listIndex = iconRows.IndexOf(row);
        
        List<GameObject> parentRow = null;
        // Stays at MinValue when no root Y could be read, and then compaction is skipped.
        float clearedRowY = float.MinValue;
        
        if (listIndex >= 0 && listIndex < iconParentRows.Count)
        {
            parentRow = iconParentRows[listIndex];
            
            if (parentRow != null && parentRow.Count > 0 && parentRow[0] != null)
            {
                // All icons in a row share one Y, so the first parent stands for the whole row; its
                // move still running is finished first, so the Y is the one the row settles at.
                DOTween.Kill(parentRow[0].GetComponent<RectTransform>(), true);
                clearedRowY = parentRow[0].GetComponent<RectTransform>().anchoredPosition.y;
            }
        }
        
        if (parentRow != null)
        {
            for (int i = 0; i < parentRow.Count; i++)
            {
                // The index guard keeps a shorter icon list from being read past its end.
                if (i < row.Count && row[i] != null)
                {
                    row[i].ShowScoreText();
                }
                
                if (parentRow[i] != null)
                {
                    GameObject iconParent = parentRow[i];
                    RectTransform parentRT = iconParent.GetComponent<RectTransform>();
                    // 使用shortcut DOScale（DOTween会自动作用于RectTransform）
                    parentRT.DOScale(0, 0.3f).SetEase(Ease.InBack)
		                    .OnComplete(() =>
		                    {
		                        // The null check covers a root that was destroyed during the
		                        // tween, e.g. by ClearAllIcons.
		                        if (iconParent != null)
		                            Destroy(iconParent);
		                    });
                }
            }
        }
        
        qpdGameManager.Instance.AddScore(100);
        
        // Removed before compaction so CompactRowsAfterClear sees only the rows that remain.
        iconRows.Remove(row);
        
        if (parentRow != null)
        {
            iconParentRows.Remove(parentRow);
        }
        
        if (clearedRowY > float.MinValue)
        {
            CompactRowsAfterClear(clearedRowY);
        }
        
        // Waits for the compaction to settle, so MoveAllRowsUp lifts the rows from their new places.
        Invoke(nameof(CheckAndSpawnIfNeeded), moveDuration);
    }
    
    /// <summary>
    /// Refills only while spawning and before game over, and adds at most one row per call even
    /// when several rows are missing.
    /// </summary>
    private void CheckAndSpawnIfNeeded()
    {
        if (!isSpawning || qpdGameManager.Instance.isGameOver) return;
        
        if (iconRows.Count < minRowCount)
        {
            Debug.Log($"[补充生成] 当前行数={iconRows.Count} < 最小值={minRowCount},立即生成新行");
            MoveAllRowsUp();
            SpawnRow();
            Invoke(nameof(CheckGameOver), moveDuration);
        }
    }
    
    /// <summary>
    /// Calls GameOver for the first live root at or above topY and stops looking. It runs
    /// moveDuration after a rise, so it reads positions the tweens have reached.
    /// </summary>
    private void CheckGameOver()
    {
        foreach (var parentRow in iconParentRows)
        {
            foreach (var iconParent in parentRow)
            {
                if (iconParent != null)
                {
                    RectTransform rt = iconParent.GetComponent<RectTransform>();
                    if (rt.anchoredPosition.y >= topY)
                    {
                        qpdGameManager.Instance.GameOver();
                        return;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Chooses the sprite array by difficulty 1–4 and reads currentImageIndex as 1-based, so 1
    /// reads element 0. An unknown difficulty or an index out of range gives null.
    /// </summary>
    private Sprite GetCurrentSprite()
    {
        int difficulty = qpdGameManager.Instance.currentDifficulty;
        int imageIndex = qpdGameManager.Instance.currentImageIndex - 1;
        
        Sprite[] sprites = null;
        switch (difficulty)
        {
            case 1: sprites = difficulty1Sprites; break;
            case 2: sprites = difficulty2Sprites; break;
            case 3: sprites = difficulty3Sprites; break;
            case 4: sprites = difficulty4Sprites; break;
        }
        
        if (sprites != null && imageIndex >= 0 && imageIndex < sprites.Length)
        {
            return sprites[imageIndex];
        }
        
        return null;
    }
    
    /// <summary>
    /// Destroys every root, empties both lists and resets the row counter; the spawn coroutine
    /// keeps running until StopSpawning.
    /// </summary>
    public void ClearAllIcons()
    {
        foreach (var parentRow in iconParentRows)
        {
            foreach (var iconParent in parentRow)
            {
                if (iconParent != null)
                    Destroy(iconParent);
            }
        }
        iconRows.Clear();
        iconParentRows.Clear();
        currentRowIndex = 0;
    }
    
    private void OnDestroy()
    {
        // Icons are destroyed together with the spawner, and its timer coroutine is stopped.
        ClearAllIcons();
        StopAllCoroutines();
        
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
