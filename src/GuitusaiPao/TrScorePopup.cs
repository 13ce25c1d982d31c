/*
 * Drives a floating +1 label: each active frame it rises at 1 unit per second and fades its yellow
 * text from opaque to clear over one second, then returns itself to the manager's pool, or
 * destroys itself when no manager exists. Awake makes sure a Canvas exists and finds the text on
 * the object or a child. OnEnable resets the timer, so each reuse from the pool starts a fresh
 * fade.
 */
using UnityEngine;
using TMPro;

namespace GuitusaiPao
{
    public class TrScorePopup : MonoBehaviour
    {
        private static readonly Color yellowColor = new Color(1, 1, 0, 1);
        
        private TextMeshProUGUI scoreText;
        private float moveSpeed = 1f;
        private float lifeTime = 1f;
        private float timer;
        private Canvas canvas;
        private bool isActive = false;

        private void Awake()
        {
            canvas = GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = gameObject.AddComponent<Canvas>();
                // Only a Canvas created here gets world-space mode and sort order 10; an existing
                // one keeps its settings.
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.sortingOrder = 10;
            }

            scoreText = GetComponent<TextMeshProUGUI>();
            if (scoreText == null)
            {
                scoreText = GetComponentInChildren<TextMeshProUGUI>();
            }

            gameObject.tag = "Pin";
            
            ApplyScreenAdaptation();
        }

        private void ApplyScreenAdaptation()
        {
            if (TrScreenAdapter.Instance != null)
            {
                TrScreenAdapter.Instance.AdaptWorldSpaceCanvas(canvas);
            }
        }

        /// <summary>
        /// Restarts the timer and sets the text and colour before showing, so a reused popup starts
        /// again at +1, fully opaque.
        /// </summary>
        public void ActivatePopup(Vector3 position)
        {
            transform.position = position;
            timer = 0f;
            isActive = true;
            
            if (scoreText != null)
            {
                scoreText.text = "+1";
                scoreText.color = yellowColor;
            }
            
            gameObject.SetActive(true);
        }

        public void DeactivatePopup()
        {
            isActive = false;
            timer = 0f;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            // Without a text component the popup never moves, fades or returns itself.
            if (!isActive || scoreText == null) return;

            transform.Translate(Vector3.up * moveSpeed * Time.deltaTime);

            timer += Time.deltaTime;
            // Alpha falls linearly with time: at 0.5 seconds it is 0.5, at 1 second 0.
            float alpha = 1 - (timer / lifeTime);
            scoreText.color = new Color(1, 1, 0, alpha);

            // The manager also returns the same popup after 1 second. Whichever runs second
            // finds it inactive and leaves it.
            if (timer >= lifeTime)
            {
                ReturnToPool();
            }
        }

        private void ReturnToPool()
        {
            if (TrGameManager.Instance != null)
            {
                TrGameManager.Instance.ReturnPopupToPool(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnEnable()
        {
            isActive = true;
            timer = 0f;
        }

        private void OnDisable()
        {
            isActive = false;
        }
    }
}
