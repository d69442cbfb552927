namespace Q.MainExecute.Services
{
    /// <summary>
    /// 单例类接口
    /// </summary>
    public interface ISingletonService
    {
        /// <summary>
        /// 返回单例副本
        /// 一定要通过这个函数来读取单例对象
        /// </summary>
        /// <returns></returns>
        ISingletonService GetServiceClone();

        /// <summary>
        /// 恢复成默认值
        /// </summary>
        void ResetToDefault();

        /// <summary>
        /// 如果设置是可保存的，则保存到文件
        /// </summary>
        bool SaveCloneToService();
    }
}
