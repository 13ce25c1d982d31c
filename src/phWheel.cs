/// <summary>
/// 车轮（ph）：后轮和前轮，对应车上的 BackWheel 和 ForwardWheel
/// </summary>
public enum phWheel
{
    Back,
    Forward
}
