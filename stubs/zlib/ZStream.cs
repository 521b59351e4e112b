// Stand-in for the zlib.net ZStream and zlibConst: zlib-format deflate and inflate done by System.IO.Compression.
using System;
using System.IO;
using System.IO.Compression;

namespace zlib
{
    public static class zlibConst
    {
        public const int Z_NO_FLUSH = 0;
        public const int Z_FINISH = 4;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_STREAM_ERROR = -2;
    }

    public class ZStream
    {
        private const int Z_DATA_ERROR = -3;

        private readonly MemoryStream input = new MemoryStream();
        private CompressionLevel? level;
        private bool inflating;
        private byte[] output;
        private int outputPosition;

        public byte[] next_in;
        public int avail_in;
        public byte[] next_out;
        public int next_out_index;
        public int avail_out;

        public int deflateInit(int level)
        {
            // Unlike zlib, which keeps levels 0 to 9 distinct, treats -1 as level 6 and refuses
            // other values with Z_STREAM_ERROR, this stub accepts any level and folds it into four
            // settings: -1 gives Fastest and 12 gives SmallestSize.
            this.level = level == 0 ? CompressionLevel.NoCompression : level < 6 ? CompressionLevel.Fastest : level > 6 ? CompressionLevel.SmallestSize : CompressionLevel.Optimal;
            return zlibConst.Z_OK;
        }

        public int inflateInit()
        {
            inflating = true;
            return zlibConst.Z_OK;
        }

        // The whole output is made once the input is complete (Z_FINISH), then handed out a buffer at a time.
        public int deflate(int flush)
        {
            if (level == null)
            {
                return zlibConst.Z_STREAM_ERROR;
            }

            TakeInput();
            if (output == null && flush == zlibConst.Z_FINISH)
            {
                using (var result = new MemoryStream())
                {
                    using (var zlib = new ZLibStream(result, level.Value))
                    {
                        input.Position = 0;
                        input.CopyTo(zlib);
                    }

                    output = result.ToArray();
                }
            }

            return GiveOutput();
        }

        // The input is taken to be the whole zlib stream, as the app hands it over.
        public int inflate(int flush)
        {
            if (!inflating)
            {
                return zlibConst.Z_STREAM_ERROR;
            }

            TakeInput();
            // Unlike zlib, which inflates as input arrives, this stub decompresses all buffered
            // input on the first call, and input added after that is never decoded.
            if (output == null)
            {
                try
                {
                    using (var result = new MemoryStream())
                    {
                        input.Position = 0;
                        using (var zlib = new ZLibStream(input, CompressionMode.Decompress, true))
                        {
                            zlib.CopyTo(result);
                        }

                        output = result.ToArray();
                    }
                }
                catch (InvalidDataException)
                {
                    return Z_DATA_ERROR;
                }
            }

            return GiveOutput();
        }

        private void TakeInput()
        {
            if (next_in != null && avail_in > 0)
            {
                input.Position = input.Length;
                input.Write(next_in, 0, avail_in);
                avail_in = 0;
            }
        }

        private int GiveOutput()
        {
            if (output == null)
            {
                return zlibConst.Z_OK;
            }

            var count = Math.Min(avail_out, output.Length - outputPosition);
            Array.Copy(output, outputPosition, next_out, next_out_index, count);
            outputPosition += count;
            next_out_index += count;
            avail_out -= count;
            return outputPosition == output.Length ? zlibConst.Z_STREAM_END : zlibConst.Z_OK;
        }
    }
}
