internal sealed class StringHasher
{
    internal static uint ComputeStringHash(string s)
    {
        uint hash=0;
        if( s!=null)
        {
            // FNV-1a over UTF-16 code units, 32-bit, with multiplication wrapping on overflow;
            // null gives 0.
            hash = 2166136261u;
            for (int i = 0; i < s.Length; i++)
            {
                hash = (s[i] ^ hash) * 16777619u;
            }
        }

        return hash;
    }
}
