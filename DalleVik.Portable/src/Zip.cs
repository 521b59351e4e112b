namespace DalleVik.Portable
{
    using System;
    using System.IO;
    using zlib;

    /// <summary>
    /// Extension methods that turn a whole byte array into zlib-format data and back in one call,
    /// writing output through a fixed 256KB buffer.
    /// </summary>
    public static class Zip
    {
        // Level of compression
        const int Level = 6;

        // Chunk size (4 * 64KB)
        const int Chunk = 262144;

        /// <summary>
        /// Returns the deflated data using the chunk size specified
        /// </summary>
        public static byte[] Deflate(this byte[] data)
        {
            // Buffer
            byte[] buffer = new byte[Chunk];

            // Initialize ZLIB Stream
            ZStream stream = new ZStream();
            using (MemoryStream memory = new MemoryStream())
            {
                // Input is cleared before initialisation, as zlib expects for a fresh stream.
                stream.avail_in = 0;
                stream.next_in = null;

                int result = stream.deflateInit(Level);

                // Check for successful
                if (result != zlibConst.Z_OK)
                {
                    throw new Exception("Could not initiate deflate.");
                }

                // Set the avail_in and next_in
                stream.avail_in = data.Length;
                // The whole input is handed over at once, so Z_FINISH can be requested on the
                // first pass.
                stream.next_in = data;

                // Loop
                do
                {
                    // Set the avail_out to chunk size
                    stream.avail_out = Chunk;
                    // The output pointer is reset on every pass so each round refills the same
                    // buffer from its start.
                    stream.next_out = buffer;
                    stream.next_out_index = 0;

                    // Deflate
                    result = stream.deflate(zlibConst.Z_FINISH);

                    // Fail on a stream error
                    if (result == zlibConst.Z_STREAM_ERROR)
                    {
                        throw new Exception("Could not deflate. Code = " + result);
                    }

                    // Copy the processed bytes to the memory stream
                    int have = Chunk - stream.avail_out;
                    // Only the filled part of the buffer is copied. For example, if 200000 bytes
                    // of space remain, 262144 - 200000 = 62144 bytes are written.
                    memory.Write(buffer, 0, have);
                }
                while (stream.avail_out == 0);

                // ToArray returns only the bytes written, not the stream's spare capacity.
                return memory.ToArray();
            }
        }

        /// <summary>
        /// Returns the data by inflating the data using the chunk size specified (no rolling)
        /// </summary>
        public static byte[] Inflate(this byte[] data)
        {
            // Buffer
            byte[] buffer = new byte[Chunk];

            // Initialize ZLIB Stream
            ZStream stream = new ZStream();
            using (MemoryStream memory = new MemoryStream())
            {
                stream.avail_in = 0;
                stream.next_in = null;

                int result = stream.inflateInit();

                // Check for successful
                if (result != zlibConst.Z_OK)
                {
                    throw new Exception("Could not initiate inflate.");
                }

                // Set the avail_in and next_in
                stream.avail_in = data.Length;
                stream.next_in = data;

                // Loop
                do
                {
                    // Set the avail_out to chunk size
                    stream.avail_out = Chunk;
                    // The buffer is reused from its start each round, and the loop repeats while a
                    // round fills it completely.
                    stream.next_out = buffer;
                    stream.next_out_index = 0;

                    // Inflate
                    result = stream.inflate(zlibConst.Z_NO_FLUSH);

                    // Fail on a stream error
                    if (result == zlibConst.Z_STREAM_ERROR)
                    {
                        throw new Exception("Could not inflate. Code = " + result);
                    }

                    // Copy the processed bytes to the memory stream
                    int have = Chunk - stream.avail_out;
                    // A full buffer (have == Chunk) means more output may be waiting, so the loop
                    // runs again.
                    memory.Write(buffer, 0, have);
                }
                while (stream.avail_out == 0 && result != zlibConst.Z_STREAM_END);

                if (result != zlibConst.Z_STREAM_END)
                {
                    throw new Exception("Could not inflate. Code = " + result);
                }

                return memory.ToArray();
            }
        }
    }
}
