/*
 * Writes a texture as a PNG into a Pictures folder under persistentDataPath and reports success as
 * a bool. Any exception is logged instead of thrown.
 */
using System;
using System.IO;
using UnityEngine;

/// <summary>
/// 图片保存：把图片以 PNG 写入本机的相册文件夹（persistentDataPath/Pictures）
/// </summary>
public static class TrAndroidStorage
{
    public static bool SaveImageToGallery(Texture2D texture, string title)
    {
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "Pictures");
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(folder);
            string path = Path.Combine(folder, $"{title}_{DateTime.Now:yyyyMMdd_HHmmss}.png");
            File.WriteAllBytes(path, texture.EncodeToPNG());
            return true;
        }
        catch (Exception ex)
        {
            Debug.LogError($"[TrAndroidStorage] 保存图片失败: {ex.Message}");
            return false;
        }
    }
}
