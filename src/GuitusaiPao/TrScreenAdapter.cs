using UnityEngine;

namespace GuitusaiPao
{
    /// <summary>
    /// 龟兔赛跑的屏幕适配器（场景单例）
    /// 按屏幕宽高比换算障碍物的生成位置和回收边界，三条跑道的高度保持不变
    /// Not the app's static TrScreenAdapter: this one is a component that TrGameManager adds in
    /// Awake, and only this game's scripts read it.
    /// </summary>
    public class TrScreenAdapter : MonoBehaviour
    {
        public static TrScreenAdapter Instance { get; private set; }

        [SerializeField] private float[] baseLanePositions = { -2f, 1f, 3.6f }; // 基准跑道高度（由下到上）
        [SerializeField] private float baseSpawnX = 10f;          // 基准生成位置X
        [SerializeField] private float baseBoundaryLeft = -12f;   // 基准回收边界X
        [SerializeField] private float baseAspect = 16f / 9f;     // 基准宽高比
        [SerializeField] private float worldCanvasScale = 0.01f;  // 世界空间Canvas的缩放

        public float[] AdaptedLanePositions { get; private set; }
        public float AdaptedSpawnX { get; private set; }
        public float AdaptedBoundaryLeft { get; private set; }

        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                RecalculateAdaptation();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// 重新计算适配参数
        /// The view's width grows with the aspect ratio, so the spawn and recycle x scale with it;
        /// at 16:9 they stay 10 and -12.
        /// </summary>
        public void RecalculateAdaptation()
        {
            float aspect = Camera.main != null ? Camera.main.aspect : (float)Screen.width / Screen.height;
            float factor = aspect / baseAspect;
            AdaptedSpawnX = baseSpawnX * factor;
            AdaptedBoundaryLeft = baseBoundaryLeft * factor;
            AdaptedLanePositions = (float[])baseLanePositions.Clone();
        }

        /// <summary>
        /// 获取跑道高度，越界的序号取最近的跑道
        /// </summary>
        public float GetAdaptedLanePosition(int laneIndex)
        {
            return AdaptedLanePositions[Mathf.Clamp(laneIndex, 0, AdaptedLanePositions.Length - 1)];
        }

        /// <summary>
        /// 让世界空间Canvas（得分、警告文字）以主相机渲染并缩放到世界单位
        /// </summary>
        public void AdaptWorldSpaceCanvas(Canvas canvas)
        {
            if (canvas == null) return;
            canvas.renderMode = RenderMode.WorldSpace;
            canvas.worldCamera = Camera.main;
            canvas.transform.localScale = Vector3.one * worldCanvasScale;
        }
    }
}
