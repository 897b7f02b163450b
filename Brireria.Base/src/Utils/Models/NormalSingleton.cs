namespace Brireria.Base.Utils.Models
{
    /// <summary>
    /// One shared instance of T, made on first use; safe from any thread.
    /// </summary>
    public static class NormalSingleton<T> where T : class, new()
    {
        private static readonly Lazy<T> _instance = new(() => new T());

        public static T Instance => _instance.Value;
    }
}
