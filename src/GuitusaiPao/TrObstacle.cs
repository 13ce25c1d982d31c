/*
 * Moves a pooled obstacle left each frame while it is active, scores once when an obstacle spawned
 * above y 0 passes the turtle, and hands itself back to the manager's pool after crossing the left
 * boundary. ActivateObstacle readies it for reuse, and OnEnable and OnDisable keep isActive in
 * step with the GameObject's active state.
 */
using UnityEngine;

namespace GuitusaiPao
{
    public class TrObstacle : MonoBehaviour
    {
        [SerializeField] private float moveSpeed = 5f;
        private bool hasScored = false;
        private bool isTopObstacle = false;
        private bool isActive = false;

        private Collider2D obstacleCollider;

        private void Awake()
        {
            obstacleCollider = GetComponent<Collider2D>();
        }

        private void Start()
        {
            // CleanupGameObjects finds obstacles by this tag; set in Start, it applies from the
            // object's first active frame.
            gameObject.tag = "zhangai";
        }

        public void ActivateObstacle(Vector3 position)
        {
            transform.position = position;
            hasScored = false;
            isActive = true;
            // Only obstacles placed above y 0 can score; with the spawner's fallback lanes those
            // are the ones at y 1 and 3.6, not -2.
            isTopObstacle = transform.position.y > 0;
            
            if (obstacleCollider != null)
            {
                obstacleCollider.enabled = true;
            }
            
            gameObject.SetActive(true);
        }

        public void DeactivateObstacle()
        {
            isActive = false;
            hasScored = false;
            gameObject.SetActive(false);
        }

        private void Update()
        {
            if (!isActive) return;

            transform.Translate(Vector3.left * moveSpeed * Time.deltaTime);

            if (isTopObstacle && !hasScored)
            {
                var turtle = GameObject.FindGameObjectWithTag("Player");

                // Scoring happens on the frame the obstacle's x drops below the turtle's;
                // hasScored stops a repeat, and turning the collider off means a passed obstacle
                // can no longer hit the turtle.
                if (turtle != null && transform.position.x < turtle.transform.position.x)
                {
                    hasScored = true;
                    TrGameManager.Instance.AddScore();

                    if (obstacleCollider != null)
                    {
                        obstacleCollider.enabled = false;
                    }
                }
            }

            // Falls back to x -12 when no screen adapter exists.
            float adaptedBoundaryLeft = TrScreenAdapter.Instance?.AdaptedBoundaryLeft ?? -12f;
            if (transform.position.x < adaptedBoundaryLeft)
            {
                ReturnToPool();
            }
        }

        private void ReturnToPool()
        {
            if (TrGameManager.Instance != null)
            {
                TrGameManager.Instance.ReturnObstacleToPool(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnEnable()
        {
            isActive = true;
        }

        private void OnDisable()
        {
            isActive = false;
        }
    }
}
