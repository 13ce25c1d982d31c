using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The tray under the board: slotCount slots in a line, made as children of this object. A tile joins the others of
/// its type; three alike leave the tray at once. A full tray (no three alike left in it) ends the level.
/// </summary>
public class FaSlotManager : MonoBehaviour
{
    [SerializeField] private int slotCount = 7;
    [SerializeField] private float slotSpacing = 110f;

    private readonly List<FaSlot> slots = new List<FaSlot>();
    private readonly List<FaBlock> blocks = new List<FaBlock>();

    private void Awake()
    {
        // 创建插槽
        for (int i = 0; i < slotCount; i++)
        {
            GameObject slot = new GameObject("Slot" + (i + 1), typeof(RectTransform), typeof(FaSlot));
            slot.transform.SetParent(transform, false);
            ((RectTransform)slot.transform).anchoredPosition = new Vector2((i - (slotCount - 1) / 2f) * slotSpacing, 0f);
            slots.Add(slot.GetComponent<FaSlot>());
        }
    }

    // 放入插槽，三个相同的积木消除；返回是否消除
    public bool AddBlock(FaBlock block)
    {
        if (IsGameOver())
        {
            return false;
        }

        // 放在同类积木的后面
        int index = blocks.FindLastIndex(b => b.Type == block.Type) + 1;
        if (index == 0)
        {
            index = blocks.Count;
        }
        blocks.Insert(index, block);
        // 先离开棋盘
        block.transform.SetParent(transform, true);

        List<FaBlock> same = blocks.FindAll(b => b.Type == block.Type);
        bool matched = same.Count >= 3;
        if (matched)
        {
            foreach (FaBlock b in same)
            {
                blocks.Remove(b);
                Destroy(b.gameObject);
            }
        }

        // 积木依次排入插槽
        for (int i = 0; i < blocks.Count; i++)
        {
            Transform slot = slots[i].transform;
            if (blocks[i].transform.parent != slot)
            {
                blocks[i].transform.SetParent(slot, true);
                blocks[i].MoveTo(slot.position);
            }
        }
        return matched;
    }

    // 清空所有插槽
    public void ClearAllSlots()
    {
        foreach (FaBlock block in blocks)
        {
            if (block != null)
            {
                Destroy(block.gameObject);
            }
        }
        blocks.Clear();
    }

    public int GetOccupiedSlotCount()
    {
        return blocks.Count;
    }

    // 插槽全满即失败（三个相同的已在放入时消除）
    public bool IsGameOver()
    {
        return blocks.Count >= slots.Count;
    }
}
