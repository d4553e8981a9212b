// Stand-in for HslCommunication (not served by NuGet here): only what CyleRa calls.
namespace HslCommunication
{
    /// <summary>
    /// 操作结果：是否成功，失败时的原因
    /// </summary>
    public class OperateResult
    {
        public bool IsSuccess { get; set; }

        public string Message { get; set; }

        internal static OperateResult From(System.Action action)
        {
            try
            {
                action();
                return new OperateResult { IsSuccess = true, Message = "成功" };
            }
            catch (System.Exception ex)
            {
                return new OperateResult { IsSuccess = false, Message = ex.Message };
            }
        }
    }
}
