/*
 * Asset describing how a tile with a given number looks: the number, a background colour that
 * stays fully opaque whenever it is read, set or edited in the Inspector, and a text colour used
 * as given.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Tile State")]
public class TileState : ScriptableObject
{
    public int number; // 数字
    [SerializeField] private Color _backgroundColor; // 背景颜色
    public Color backgroundColor
    {
        get
        {
            Color alphaColor = _backgroundColor;
            alphaColor.a = 1f; // 设置为不透明
            return alphaColor;
        }
        set
        {
            _backgroundColor = value;
            _backgroundColor.a = 1f; // 保存时设置为不透明
        }
    }
    public Color textColor; // 文本颜色

    private void OnValidate()
    {
        _backgroundColor.a = 1f; // 在Inspector中验证时设置为不透明
    }
}
