// Stand-in for Railo's CFMXCompat (ColdFusion CFMX_COMPAT XOR stream cipher): own implementation from its description.
namespace RailoUtil
{
    public class RailoCFMXCompat
    {
        private const uint StartA = 0x13579bdf, StartB = 0x2468ace0, StartC = 0xfdb97531;
        private const uint MaskA = 0x80000062, MaskB = 0x40000020, MaskC = 0x10000002;
        private const uint Rot0A = 0x7fffffff, Rot0B = 0x3fffffff, Rot0C = 0x0fffffff;
        private const uint Rot1A = 0x80000000, Rot1B = 0xc0000000, Rot1C = 0xf0000000;

        private uint a, b, c;

        // Encrypts or decrypts (same operation): XORs each byte with 8 key-stream bits.
        public byte[] transformString(string key, byte[] inBytes)
        {
            SetKey(key);
            byte[] outBytes = new byte[inBytes.Length];
            for (int i = 0; i < inBytes.Length; i++)
            {
                int crypt = 0;
                uint outB = b & 1, outC = c & 1; // a register not stepped in a round keeps its last bit
                for (int j = 0; j < 8; j++)
                {
                    if ((a & 1) != 0)
                    {
                        a = ((a ^ MaskA) >> 1) | Rot1A;
                        if ((b & 1) != 0) { b = ((b ^ MaskB) >> 1) | Rot1B; outB = 1; }
                        else { b = (b >> 1) & Rot0B; outB = 0; }
                    }
                    else
                    {
                        a = (a >> 1) & Rot0A;
                        if ((c & 1) != 0) { c = ((c ^ MaskC) >> 1) | Rot1C; outC = 1; }
                        else { c = (c >> 1) & Rot0C; outC = 0; }
                    }
                    crypt = (crypt << 1) | (int)(outB ^ outC);
                }
                outBytes[i] = (byte)(inBytes[i] ^ crypt);
            }
            return outBytes;
        }

        private void SetKey(string key)
        {
            if (string.IsNullOrEmpty(key)) key = "Default Seed";
            char[] seed = new char[key.Length >= 12 ? key.Length : 12];
            key.CopyTo(0, seed, 0, key.Length);
            for (int i = key.Length; i < seed.Length; i++) seed[i] = seed[i - key.Length]; // repeat the key
            a = StartA; b = StartB; c = StartC;
            for (int i = 4; i < 8; i++)
            {
                a = (a << 8) | seed[i];
                b = (b << 8) | seed[i];
                c = (c << 8) | seed[i];
            }
            if (a == 0) a = StartA;
            if (b == 0) b = StartB;
            if (c == 0) c = StartC;
        }
    }
}
