// Stand-in for Steamworks.Callback<T> (Steamworks.NET): keeps the handler; with no client nothing is dispatched.
namespace Steamworks
{
    public sealed class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate m_Func;

        private Callback(DispatchDelegate func) { m_Func = func; }

        public static Callback<T> Create(DispatchDelegate func) => new Callback<T>(func);
    }
}
