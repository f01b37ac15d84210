// Stand-in for LZF.NET (Lzf.LZF Compress/Decompress): own implementation of the LZF block format, written from its callers.
namespace Lzf
{
    public sealed class LZF
    {
        private const int HLOG = 14;
        private const int MaxLit = 32;              // literal run of ctrl+1 bytes, ctrl < 32
        private const int MaxOff = 1 << 13;          // 13-bit offset (distance - 1)
        private const int MaxRef = (1 << 8) + (1 << 3); // 264: (7 + 255) + 2

        private readonly int[] htab = new int[1 << HLOG];

        // Returns the compressed length, or 0 if output is too small (or input is empty).
        public int Compress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            System.Array.Clear(htab, 0, htab.Length); // stores position + 1; 0 = empty
            int ip = 0, op = 0, litStart = -1, lit = 0;
            while (ip < inputLength)
            {
                if (ip + 2 < inputLength)
                {
                    int h = Hash(input, ip);
                    int r = htab[h] - 1;
                    htab[h] = ip + 1;
                    int off = ip - r - 1;
                    if (r >= 0 && off < MaxOff && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
                    {
                        int max = System.Math.Min(MaxRef, inputLength - ip);
                        int len = 3;
                        while (len < max && input[r + len] == input[ip + len]) len++;
                        if (litStart >= 0) { output[litStart] = (byte)(lit - 1); litStart = -1; lit = 0; }
                        int code = len - 2;
                        if (op + (code < 7 ? 2 : 3) > outputLength) return 0;
                        if (code < 7) output[op++] = (byte)((code << 5) | (off >> 8));
                        else { output[op++] = (byte)((7 << 5) | (off >> 8)); output[op++] = (byte)(code - 7); }
                        output[op++] = (byte)off;
                        for (int k = ip + 1; k < ip + len && k + 2 < inputLength; k++) htab[Hash(input, k)] = k + 1;
                        ip += len;
                        continue;
                    }
                }
                // literal byte
                if (litStart < 0)
                {
                    if (op + 2 > outputLength) return 0;
                    litStart = op++;
                }
                else if (op + 1 > outputLength) return 0;
                output[op++] = input[ip++];
                if (++lit == MaxLit) { output[litStart] = (byte)(lit - 1); litStart = -1; lit = 0; }
            }
            if (litStart >= 0) output[litStart] = (byte)(lit - 1);
            return op;
        }

        // Returns the decompressed length, or 0 if output is too small or the data is corrupt.
        public int Decompress(byte[] input, int inputLength, byte[] output, int outputLength)
        {
            int ip = 0, op = 0;
            while (ip < inputLength)
            {
                int ctrl = input[ip++];
                if (ctrl < 32)
                {
                    int n = ctrl + 1;
                    if (op + n > outputLength || ip + n > inputLength) return 0;
                    System.Buffer.BlockCopy(input, ip, output, op, n);
                    ip += n; op += n;
                }
                else
                {
                    int len = ctrl >> 5;
                    if (len == 7) { if (ip >= inputLength) return 0; len += input[ip++]; }
                    len += 2;
                    if (ip >= inputLength) return 0;
                    int r = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
                    if (r < 0 || op + len > outputLength) return 0;
                    for (int k = 0; k < len; k++) output[op++] = output[r++]; // may overlap
                }
            }
            return op;
        }

        private static int Hash(byte[] b, int i)
        {
            uint v = (uint)(b[i] << 16 | b[i + 1] << 8 | b[i + 2]);
            return (int)((v * 2654435761u) >> (32 - HLOG));
        }
    }
}
