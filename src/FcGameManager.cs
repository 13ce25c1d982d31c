/*
 * Deals a centred grid of face-down cards, two per sprite, and counts moves and matched pairs. The
 * first card turned is held in firstCard; the second starts a coroutine that lowers canFlip, waits
 * for both cards to finish turning, then keeps a matching pair or turns a mismatched pair back.
 * StartGame both deals the first game and restarts, stopping any pending check before the old
 * cards are destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/*
 * ==================== 翻牌配对游戏管理器 ====================
 *
 * 【功能】发牌、判断配对、胜利与重新开始
 *
 * - 每种图案两张，洗牌后按网格摆放，背面朝上
 * - 翻开两张：相同则保持正面（isMatched），不同则稍后翻回背面
 * - 全部配对后显示胜利面板
 * -------------------------------------------------------------------
 */

public class FcGameManager : MonoBehaviour
{
    [Header("卡片设置")]
    public GameObject cardPrefab;        // 卡片预制体（FcCard，子物体Front/Back）
    public Transform cardContainer;      // 卡片父物体
    public Sprite[] cardSprites;         // 每种图案一张，每张发两份
    public int columns = 4;
    public Vector2 cardSpacing = new Vector2(220f, 300f);

    [Header("时间设置")]
    public float matchCheckDelay = 0.5f; // 第二张翻完后停留多久再判断
    public float flipBackDelay = 0.5f;   // 不同的两张再停留多久翻回

    [Header("UI")]
    public Text movesText;
    public Text pairsText;
    public GameObject winPanel;
    public Button restartButton;

    [Header("游戏状态")]
    public bool canFlip = false;         // 是否允许翻牌（判断期间为false）

    private List<FcCard> cards = new List<FcCard>();
    /// <summary>
    /// Holds the first card of a pair between clicks and is null otherwise; it is cleared as soon
    /// as the second card arrives, before the check runs.
    /// </summary>
    private FcCard firstCard;
    private int moves;
    private int matchedPairs;

    private void Start()
    {
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(StartGame);
        }
        StartGame();
    }

    // 开始（或重新开始）一局：洗牌发牌
    public void StartGame()
    {
        // Stopping coroutines first keeps a CheckMatch from the previous game from touching
        // destroyed cards or raising canFlip again.
        StopAllCoroutines();
        foreach (FcCard card in cards)
        {
            if (card != null) Destroy(card.gameObject);
        }
        cards.Clear();
        firstCard = null;
        moves = 0;
        matchedPairs = 0;

        List<int> ids = new List<int>();
        for (int i = 0; i < cardSprites.Length; i++)
        {
            ids.Add(i);
            ids.Add(i);
        }
        for (int i = ids.Count - 1; i > 0; i--)
        {
            // Random.Range with ints excludes the upper bound, so i + 1 lets a card keep its
            // place.
            int j = Random.Range(0, i + 1);
            int t = ids[i];
            ids[i] = ids[j];
            ids[j] = t;
        }

        // Example: 6 sprites give 12 cards; with 4 columns that is 3 rows, and card 5 sits at x =
        // (1 − 1.5) × 220 = −110, y = (1 − 1) × 300 = 0.
        int rows = (ids.Count + columns - 1) / columns;
        for (int i = 0; i < ids.Count; i++)
        {
            GameObject go = Instantiate(cardPrefab, cardContainer);
            go.name = "Card" + i;
            // 网格居中摆放
            ((RectTransform)go.transform).anchoredPosition = new Vector2(
                (i % columns - (columns - 1) / 2f) * cardSpacing.x,
                ((rows - 1) / 2f - i / columns) * cardSpacing.y);
            FcCard card = go.GetComponent<FcCard>();
            card.SetCard(cardSprites[ids[i]], ids[i]);
            card.ShowFront(false);
            cards.Add(card);
        }

        if (winPanel != null) winPanel.SetActive(false);
        UpdateUI();
        // Flipping is allowed only once the whole grid is dealt.
        canFlip = true;
    }

    // 卡片翻开时由FcCard调用
    public void OnCardClicked(FcCard card)
    {
        if (firstCard == null)
        {
            firstCard = card;
            return;
        }

        // 第二张：暂停翻牌，等两张都翻完再判断
        moves++;
        UpdateUI();
        canFlip = false;
        StartCoroutine(CheckMatch(firstCard, card));
        firstCard = null;
    }

    private IEnumerator CheckMatch(FcCard a, FcCard b)
    {
        // FlipCard(false) is ignored while a flip runs, so wait until both cards are face up.
        yield return new WaitUntil(() => a.isFlipped && b.isFlipped);
        yield return new WaitForSeconds(matchCheckDelay);

        if (a.cardId == b.cardId)
        {
            a.SetMatched();
            b.SetMatched();
            matchedPairs++;
            UpdateUI();
            // Win when every sprite's pair is matched. The yield break leaves canFlip false, so no
            // further cards turn after the win.
            if (matchedPairs >= cardSprites.Length)
            {
                // 全部配对：胜利
                if (winPanel != null) winPanel.SetActive(true);
                yield break;
            }
        }
        else
        {
            yield return new WaitForSeconds(flipBackDelay);
            a.FlipCard(false);
            b.FlipCard(false);
            // canFlip stays false until both cards are face down again, so no new card can be
            // turned during the turn back.
            yield return new WaitUntil(() => !a.isFlipped && !b.isFlipped);
        }
        canFlip = true;
    }

    private void UpdateUI()
    {
        if (movesText != null) movesText.text = "步数: " + moves;
        // The pair total is the number of sprites, one pair each.
        if (pairsText != null) pairsText.text = "配对: " + matchedPairs + "/" + cardSprites.Length;
    }
}
