namespace Utility.Singleton
{
    /// <summary>
    /// 一般單例：第一次取 Inst 時建立。子類以 Derived.Inst 或 Singleton&lt;Derived&gt;.Inst 取得同一個實例。
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        private static T _inst;

        public static T Inst
        {
            get
            {
                if (_inst == null)
                {
                    _inst = new T();
                }
                return _inst;
            }
        }
    }
}
