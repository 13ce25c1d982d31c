/*
 * Sends error and warning text to Unity's console with a bracketed tag in front. It also lets
 * callers run delegates whose exceptions are logged and turned into a success flag or a fallback
 * value instead of being thrown. Initialize subscribes a handler to
 * Application.logMessageReceived, which sends entries of type Exception back through LogError with
 * their stack trace added. Cleanup removes that subscription. The static isInitialized flag is
 * shared by both methods, so the handler is attached at most once at any time.
 */
using System;
using UnityEngine;

namespace TrProject.Utils
{
    /// <summary>
    /// 统一的错误处理工具类
    /// 提供异常捕获和错误日志记录功能
    /// </summary>
    public static class TrErrorHandler
    {
        /// <summary>
        /// This is set only after the subscription succeeds, so a failed Initialize leaves it false
        /// and a later call tries again.
        /// </summary>
        private static bool isInitialized = false;
        
        /// <summary>
        /// 初始化错误处理器
        /// </summary>
        public static void Initialize()
        {
            // Returning early stops OnLogMessageReceived from being added a second time, which
            // would relay each exception twice.
            if (isInitialized)
                return;
                
            try
            {
                // 注册全局异常处理
                Application.logMessageReceived += OnLogMessageReceived;
                isInitialized = true;
            }
            catch (Exception)
            {
                // 静默处理初始化失败，避免在记录日志时产生更多异常
            }
        }
        
        /// <summary>
        /// 处理Unity日志消息，捕获未处理的异常
        /// </summary>
        private static void OnLogMessageReceived(string logString, string stackTrace, LogType type)
        {
            // Only LogType.Exception entries are relayed. The relayed copy is written with
            // Debug.LogError, so it arrives as LogType.Error and is not picked up again.
            if (type == LogType.Exception)
            {
                LogError("Unity异常", logString + "\n" + stackTrace);
            }
        }
        
        /// <summary>
        /// 记录错误信息
        /// </summary>
        /// <param name="context">错误上下文</param>
        /// <param name="message">错误消息</param>
        public static void LogError(string context, string message)
        {
            // The output looks like "[context] message": for example, context "Save" with message
            // "disk full" gives "[Save] disk full".
            Debug.LogError($"[{context}] {message}");
        }
        
        /// <summary>
        /// 记录错误信息（兼容原有调用方式）
        /// </summary>
        /// <param name="errorType">错误类型</param>
        /// <param name="message">错误消息</param>
        public static void LogError(ErrorType errorType, string message)
        {
            Debug.LogError($"[{errorType}] {message}");
        }
        
        /// <summary>
        /// 记录错误信息及异常（兼容原有调用方式）
        /// </summary>
        /// <param name="errorType">错误类型</param>
        /// <param name="message">错误消息</param>
        /// <param name="exception">异常对象</param>
        public static void LogError(ErrorType errorType, string message, Exception exception)
        {
            // The exception is appended on a new line through its ToString, which includes its
            // type, message and stack trace.
            Debug.LogError($"[{errorType}] {message}\n异常详情: {exception}");
        }
        
        /// <summary>
        /// 记录警告信息
        /// </summary>
        /// <param name="context">警告上下文</param>
        /// <param name="message">警告消息</param>
        public static void LogWarning(string context, string message)
        {
            Debug.LogWarning($"[{context}] {message}");
        }
        
        /// <summary>
        /// 安全执行操作，捕获并记录任何异常
        /// </summary>
        /// <param name="action">要执行的操作</param>
        /// <param name="context">操作上下文</param>
        /// <returns>操作是否成功执行</returns>
        public static bool SafeExecute(Action action, string context = "未知操作")
        {
            try
            {
                // A null action is skipped and still counts as success.
                action?.Invoke();
                return true;
            }
            catch (Exception ex)
            {
                // Only ex.Message is logged, without the stack trace, and the exception is not
                // rethrown.
                LogError(context, $"操作执行失败: {ex.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// 安全执行操作并返回结果，捕获并记录任何异常
        /// </summary>
        /// <typeparam name="T">返回值类型</typeparam>
        /// <param name="func">要执行的函数</param>
        /// <param name="defaultValue">默认返回值（发生异常时）</param>
        /// <param name="context">操作上下文</param>
        /// <returns>函数执行结果或默认值</returns>
        public static T SafeExecute<T>(Func<T> func, T defaultValue = default, string context = "未知操作")
        {
            try
            {
                // A null func returns defaultValue without logging, so the return value alone
                // cannot tell it apart from a failure.
                return func != null ? func() : defaultValue;
            }
            catch (Exception ex)
            {
                LogError(context, $"操作执行失败: {ex.Message}");
                return defaultValue;
            }
        }
        
        /// <summary>
        /// 在不需要时清理错误处理器
        /// </summary>
        public static void Cleanup()
        {
            if (isInitialized)
            {
                // Detaching before clearing the flag lets a later Initialize subscribe again.
                Application.logMessageReceived -= OnLogMessageReceived;
                isInitialized = false;
            }
        }
    }
}
