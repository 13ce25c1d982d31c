/*
 * Chases the turtle during play: it drifts right only while more than 4 units behind, lurches 2
 * units forward over half a second on each StartCatchup call with a short-lived warning label, and
 * ends the game once its x reaches the turtle's. The turtle is found by its Player tag and cached,
 * with the lookup retried at most every 0.1 seconds while the cache is empty. Nothing moves unless
 * the manager's state is Playing.
 */
using UnityEngine;

namespace GuitusaiPao
{
    public class TrRabbit : MonoBehaviour
    {
        [SerializeField] private GameObject warningTextPrefab;
        [SerializeField] private float catchupDistance = 2f;
        [SerializeField] private float baseSpeed = 2f;
        
        private bool isCatchingUp = false;
        private Vector3 startPosition;
        private Vector3 targetPosition;
        private float moveDuration = 0.5f;
        private float moveTimer;
        private GameObject cachedTurtle;
        private float lastTurtleCheckTime;
        private const float TURTLE_CHECK_INTERVAL = 0.1f;
        private const float MAX_DISTANCE = 4f;

        private void Start()
        {
            startPosition = transform.position;
            FindTurtle();
        }

        private void Update()
        {
            if (TrGameManager.Instance == null || TrGameManager.Instance.currentState != TrGameManager.GameState.Playing)
                return;
            
            if (Time.time - lastTurtleCheckTime > TURTLE_CHECK_INTERVAL)
            {
                FindTurtle();
                lastTurtleCheckTime = Time.time;
            }
            
            UpdateMovement();
            CheckGameOverCondition();
        }

        private void FindTurtle()
        {
            if (cachedTurtle == null)
            {
                cachedTurtle = GameObject.FindGameObjectWithTag("Player");
            }
        }

        private void UpdateMovement()
        {
            if (cachedTurtle == null)
                return;
            
            // Example: a turtle at x 0 and a rabbit at -4 give a gap of exactly 4, so the rabbit
            // holds still until the gap exceeds 4.
            if (cachedTurtle.transform.position.x - transform.position.x > MAX_DISTANCE)
            {
                transform.Translate(Vector3.right * baseSpeed * Time.deltaTime);
            }

            // The lerp sets an absolute position after the drift, so during a catch-up any drift
            // made this frame is overwritten.
            if (isCatchingUp)
            {
                UpdateCatchupMovement();
            }
        }

        private void UpdateCatchupMovement()
        {
            moveTimer += Time.deltaTime;
            float t = moveTimer / moveDuration;

            // Example: from x -4 with catchupDistance 2, after 0.25 seconds t is 0.5 and x is -3;
            // once t passes 1 the rabbit is placed at -2 and the catch-up ends.
            if (t <= 1f)
            {
                transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            }
            else
            {
                transform.position = targetPosition;
                isCatchingUp = false;
            }
        }

        private void CheckGameOverCondition()
        {
            // If the turtle stays at its spawn x of 0, two catch-ups from -4 bring the rabbit to 0
            // and the game ends here, before a third hit. After GameOver the state is no longer
            // Playing, so Update stops reaching this.
            if (cachedTurtle != null && transform.position.x >= cachedTurtle.transform.position.x)
            {
                TrGameManager.Instance.GameOver();
            }
        }

        /// <summary>
        /// A hit during a running catch-up is ignored, adding no distance and no warning; the next
        /// lerp starts from wherever the rabbit then is.
        /// </summary>
        public void StartCatchup()
        {
            if (isCatchingUp)
                return;

            isCatchingUp = true;
            startPosition = transform.position;
            targetPosition = transform.position + Vector3.right * catchupDistance;
            moveTimer = 0f;

            ShowWarningText();
        }

        private void ShowWarningText()
        {
            if (warningTextPrefab == null)
                return;

            Vector3 textPosition = transform.position + Vector3.up;
            GameObject warning = Instantiate(warningTextPrefab, textPosition, Quaternion.identity);
            
            SetupWarningCanvas(warning);
            SetupWarningText(warning);

            // The label is removed 2 seconds after it appears.
            Destroy(warning, 2f);
        }

        /// <summary>
        /// A Canvas added here is world-space with sort order 10; an existing Canvas keeps its own
        /// settings. The label is then turned the same way as the camera, as the score popups are.
        /// </summary>
        private void SetupWarningCanvas(GameObject warning)
        {
            Canvas canvas = warning.GetComponent<Canvas>();
            if (canvas == null)
            {
                canvas = warning.AddComponent<Canvas>();
                canvas.renderMode = RenderMode.WorldSpace;
                canvas.sortingOrder = 10;
            }
            
            if (TrScreenAdapter.Instance != null)
            {
                TrScreenAdapter.Instance.AdaptWorldSpaceCanvas(canvas);
            }

            warning.transform.forward = Camera.main.transform.forward;
        }

        private void SetupWarningText(GameObject warning)
        {
            var textMesh = warning.GetComponent<TMPro.TextMeshProUGUI>();
            if (textMesh != null)
            {
                textMesh.text = "我要追上你了！";
                textMesh.color = Color.red;
            }
        }

        /// <summary>
        /// Clears the catch-up state and the cached turtle so the next Update looks the turtle up
        /// again.
        /// </summary>
        public void ResetRabbit()
        {
            isCatchingUp = false;
            moveTimer = 0f;
            cachedTurtle = null;
        }

        private void OnDestroy()
        {
            cachedTurtle = null;
        }
    }
}
