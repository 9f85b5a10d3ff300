// Stand-in for Skywave.Threading.CancellationToken (the maker's library): a cancel flag that a worker polls.
namespace Skywave.Threading
{
    public class CancellationToken
    {
        private volatile bool _IsCanceled;
        public bool IsCanceled { get { return _IsCanceled; } set { _IsCanceled = value; } }
    }
}
