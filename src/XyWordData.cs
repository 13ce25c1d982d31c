using UnityEngine;

/// <summary>
/// 单词数据 - 游戏要拼写的单词表，随机出题。
/// The words are those whose Chinese meanings XyAudioManager keeps; a word is not drawn twice in a row.
/// </summary>
public class XyWordData : MonoBehaviour
{
    [Header("单词表")]
    public string[] words = { "APPLE", "BOOK", "CAT", "DOG", "EGG", "FISH", "GAME", "HOUSE", "ICE", "JUICE", "SCHOOL" };

    // 上一个单词，避免连续重复
    private string lastWord = "";

    // 随机获取一个单词
    public string GetRandomWord()
    {
        if (words == null || words.Length == 0) return "";

        string word = words[Random.Range(0, words.Length)];
        if (word == lastWord && words.Length > 1)
        {
            // 与上一个相同时取下一个
            word = words[(System.Array.IndexOf(words, word) + 1) % words.Length];
        }
        lastWord = word;
        return word;
    }

    // 清理数据
    public void CleanupData()
    {
        lastWord = "";
    }
}
