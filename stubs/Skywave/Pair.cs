// Stand-in for Skywave.DataStructure.Pair (the maker's library): a mutable pair, JSON-serializable.
namespace Skywave.DataStructure
{
    public class Pair<T1, T2>
    {
        public Pair() { }
        public Pair(T1 data1, T2 data2) { Data1 = data1; Data2 = data2; }

        public T1 Data1 { get; set; }
        public T2 Data2 { get; set; }
    }
}
