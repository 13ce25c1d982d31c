/*
 * Generic reply envelope: the base carries success, message and error, and the generic subclass
 * adds a typed data payload.
 */
using System;

namespace TrProject.Network
{
    /// <summary>
    /// 通用API响应基类
    /// </summary>
    [Serializable]
    public class ApiResponse
    {
        public bool success;
        public string message;
        public string error;
    }

    /// <summary>
    /// 带数据的通用API响应
    /// </summary>
    [Serializable]
    public class ApiResponse<T> : ApiResponse
    {
        public T data;
    }
}
