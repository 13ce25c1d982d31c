namespace TrProject.Utils
{
    /// <summary>
    /// 错误类型，供 TrErrorHandler.LogError 的兼容重载使用（调用方尚未使用任何取值）
    /// </summary>
    public enum ErrorType
    {
    }
}
