/*
 * Shape of a login reply: a success flag, a message, and the user's data payload.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 登录响应数据
    /// </summary>
    [Serializable]
    public class LoginResponse
    {
        public bool success;
        public string message;
        public UserData data;
    }
}
