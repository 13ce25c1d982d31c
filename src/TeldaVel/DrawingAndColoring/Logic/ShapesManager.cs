using System;
using System.Collections.Generic;
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 形状列表（相册里选的形状带到游戏场景，跨场景保留）
    /// The list of shapes (the one chosen in the album is carried into the game scene; kept across scenes)
    /// </summary>
    public class ShapesManager : MonoBehaviour
    {
        public static ShapesManager instance;

        public List<ShapeItem> shapes = new List<ShapeItem>();

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// 一个形状：在游戏场景里生成的预制体 / One shape: the prefab made in the game scene
        /// </summary>
        [Serializable]
        public class ShapeItem
        {
            public GameObject gamePrefab;
        }
    }
}
