/*
 * Compresses and expands byte blocks in the LZF format, and one instance reuses its hash table
 * across CompressBytes calls. CompressBytes looks up each 3-byte prefix in that table to find an
 * earlier occurrence fewer than 8192 bytes back. It emits either literal runs or back-references,
 * filling in each run's control byte once the run ends. DecompressBytes reads the control bytes
 * back, copying literals or replaying back-references from its own growing output.
 */
using System;

namespace QuabeRex.Utils
{
    /// <summary>
    /// LZF compression (the liblzf block format): a control byte below 32 starts a run of
    /// control+1 literal bytes; otherwise its top 3 bits are the match length - 2 (7: one more
    /// length byte follows) and its low 5 bits with the next byte the back offset - 1.
    /// </summary>
    public class LZF
    {
        /// <summary>
        /// MAX_OFF caps the stored offset at 13 bits. MAX_REF 264 is the longest match, since 264 -
        /// 2 - 7 = 255 still fits the extra length byte.
        /// </summary>
        private const int HLOG = 14, HSIZE = 1 << HLOG, MAX_LIT = 32, MAX_OFF = 1 << 13, MAX_REF = (1 << 8) + (1 << 3);
        /// <summary>
        /// Holds position + 1, so a 0 left by Array.Clear means an empty slot.
        /// </summary>
        private readonly int[] _htab = new int[HSIZE];

        public byte[] CompressBytes(byte[] input, int length)
        {
            // Sized for the all-literal case of one control byte per 32 literals, plus slack.
            // Example: 64 input bytes get room for 70 and need 66.
            byte[] output = new byte[length + length / MAX_LIT + 4];
            Array.Clear(_htab, 0, HSIZE);
            // op starts at 1, leaving slot 0 for the first literal run's control byte.
            int ip = 0, op = 1, lit = 0;
            while (ip < length)
            {
                if (ip + 2 < length)
                {
                    int hval = (input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2];
                    // Mixes the next three bytes into a HLOG-bit (14-bit) table index.
                    int h = ((hval >> 9) ^ (hval * 5)) & (HSIZE - 1);
                    int reference = _htab[h] - 1;
                    _htab[h] = ip + 1;
                    int off = ip - reference - 1;
                    if (reference >= 0 && off < MAX_OFF && input[reference] == input[ip]
                        && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2])
                    {
                        int len = 3;
                        while (ip + len < length && len < MAX_REF && input[reference + len] == input[ip + len]) len++;
                        // With no pending literals the reserved control slot goes unused, so op
                        // steps back onto it and the match bytes take its place.
                        if (lit > 0) output[op - lit - 1] = (byte)(lit - 1); else op--;
                        int l = len - 2;
                        if (l < 7)
                        {
                            // Example: a 5-byte match 11 bytes back gives off 10 and l 3, so the
                            // bytes written are 96 and 10.
                            output[op++] = (byte)((off >> 8) + (l << 5));
                        }
                        else
                        {
                            output[op++] = (byte)((off >> 8) + (7 << 5));
                            output[op++] = (byte)(l - 7);
                        }
                        output[op++] = (byte)off;
                        lit = 0;
                        // Reserves the control slot for the next literal run.
                        op++;
                        ip += len;
                        continue;
                    }
                }
                output[op++] = input[ip++];
                if (++lit == MAX_LIT)
                {
                    output[op - lit - 1] = (byte)(lit - 1);
                    lit = 0;
                    op++;
                }
            }
            // For empty input op goes from 1 to 0, and the result is an empty array.
            if (lit > 0) output[op - lit - 1] = (byte)(lit - 1); else op--;
            Array.Resize(ref output, op);
            return output;
        }

        public byte[] DecompressBytes(byte[] input, int length)
        {
            // Starts at four times the input length, at least 64 bytes. Ensure doubles the buffer
            // when needed, and the end trims it to op.
            byte[] output = new byte[Math.Max(64, length * 4)];
            int ip = 0, op = 0;
            while (ip < length)
            {
                int ctrl = input[ip++];
                if (ctrl < 32)
                {
                    ctrl++;
                    if (ip + ctrl > length) throw new FormatException("LZF: literal run past the end");
                    Ensure(ref output, op + ctrl);
                    Buffer.BlockCopy(input, ip, output, op, ctrl);
                    ip += ctrl;
                    op += ctrl;
                }
                else
                {
                    int len = ctrl >> 5;
                    // Decoding 96 then 10 at op 100 gives len 3 + 2 = 5 and reference 100 - 0 - 1
                    // - 10 = 89.
                    int reference = op - ((ctrl & 0x1f) << 8) - 1;
                    if (len == 7) len += input[ip++];
                    reference -= input[ip++];
                    len += 2;
                    if (reference < 0) throw new FormatException("LZF: back reference before the start");
                    // The copy runs byte by byte, so an overlapping match repeats data: distance 1
                    // and length 5 write the previous byte five times.
                    Ensure(ref output, op + len);
                    while (len-- > 0) output[op++] = output[reference++];
                }
            }
            Array.Resize(ref output, op);
            return output;
        }

        private static void Ensure(ref byte[] buffer, int size)
        {
            if (size > buffer.Length) Array.Resize(ref buffer, Math.Max(size, buffer.Length * 2));
        }
    }
}
