// Stand-in for DirectShow's AVI file source and AVI mux, which are part of Windows and can't be
// had here. Both handle uncompressed 24-bit AVI files only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace DirectShowLib
{
    /// <summary>Plays the frames of the first stream of an uncompressed 24-bit AVI file.</summary>
    internal class AviSource : SourceFilter
    {
        private readonly string file;
        private readonly List<long> frameOffsets = new List<long>();
        private bool topDown;
        private int bitCount = -1;
        private int compression = -1;

        /// <summary>Throws InvalidDataException for a file that is not an uncompressed 24-bit AVI.</summary>
        public AviSource(string file)
        {
            this.file = file;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(file)))
            {
                if (Fourcc(reader) != "RIFF" || reader.ReadInt32() < 4 || Fourcc(reader) != "AVI ")
                {
                    throw new InvalidDataException("Not an AVI file.");
                }
                ReadChunks(reader, reader.BaseStream.Length);
            }
            if (bitCount != 24 || compression != 0 || Width <= 0 || Height <= 0 || frameOffsets.Count == 0)
            {
                throw new InvalidDataException("Not an uncompressed 24-bit AVI file.");
            }
            Duration = frameOffsets.Count * FrameTime;
        }

        private static string Fourcc(BinaryReader reader)
        {
            return Encoding.ASCII.GetString(reader.ReadBytes(4));
        }

        /// <summary>Walks the chunks up to end, descending into lists; the first strh and strf are stream 0's.</summary>
        private void ReadChunks(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 8 <= end)
            {
                string id = Fourcc(reader);
                long size = reader.ReadUInt32();
                long next = reader.BaseStream.Position + size + (size & 1);
                if (id == "LIST" || id == "RIFF")
                {
                    Fourcc(reader);
                    ReadChunks(reader, Math.Min(next, end));
                }
                else if (id == "strh" && bitCount < 0)
                {
                    if (Fourcc(reader) != "vids")
                    {
                        throw new InvalidDataException("The first stream is not video.");
                    }
                    reader.ReadBytes(16);
                    int scale = reader.ReadInt32();
                    int rate = reader.ReadInt32();
                    FrameTime = (double)scale / rate;
                }
                else if (id == "strf" && bitCount < 0)
                {
                    reader.ReadInt32();
                    Width = reader.ReadInt32();
                    int height = reader.ReadInt32();
                    reader.ReadInt16();
                    bitCount = reader.ReadInt16();
                    compression = reader.ReadInt32();
                    // A negative height marks rows stored top-down.
                    topDown = height < 0;
                    Height = Math.Abs(height);
                }
                else if ((id == "00db" || id == "00dc") && size > 0)
                {
                    frameOffsets.Add(reader.BaseStream.Position);
                }
                reader.BaseStream.Position = next;
            }
        }

        public override void ReadFrame(double time, IntPtr buffer)
        {
            int index = Math.Min((int)Math.Floor(time / FrameTime + 1e-6), frameOffsets.Count - 1);
            byte[] frame = new byte[FrameLength];
            using (FileStream stream = File.OpenRead(file))
            {
                stream.Position = frameOffsets[index];
                stream.Read(frame, 0, frame.Length);
            }
            for (int y = 0; y < Height; y++)
            {
                Marshal.Copy(frame, y * Stride, buffer + (topDown ? Height - 1 - y : y) * Stride, Stride);
            }
        }
    }

    /// <summary>
    /// Writes the frames it receives to an uncompressed 24-bit AVI file, bottom-up as received,
    /// and finishes the file when the graph stops. Running the graph again writes the file anew.
    /// </summary>
    internal class AviMux : IBaseFilter, IFileSinkFilter, IFrameFilter
    {
        // RIFF header, hdrl list (avih, strl list with strh and strf) and the movi list's header.
        private const int MoviData = 224;

        private readonly string file;
        private readonly List<int> frameOffsets = new List<int>();
        private SourceFilter format;
        private BinaryWriter writer;

        public AviMux(string file)
        {
            this.file = file;
        }

        public void Connect(SourceFilter source)
        {
            format = source;
        }

        public void Receive(IntPtr buffer, int length, double time)
        {
            if (writer == null)
            {
                writer = new BinaryWriter(File.Create(file));
                frameOffsets.Clear();
                // The sizes are written when the file is finished.
                WriteHeaders(0, 4);
            }
            byte[] frame = new byte[length];
            Marshal.Copy(buffer, frame, 0, length);
            // Index offsets count from the movi list's type, four bytes before its data.
            frameOffsets.Add((int)writer.BaseStream.Position - MoviData + 4);
            Chunk("00db", length);
            writer.Write(frame);
        }

        public void Stop()
        {
            if (writer == null)
            {
                return;
            }
            int moviEnd = (int)writer.BaseStream.Position;
            Chunk("idx1", frameOffsets.Count * 16);
            foreach (int offset in frameOffsets)
            {
                Fourcc("00db");
                Ints(0x10, offset, format.FrameLength);
            }
            int fileEnd = (int)writer.BaseStream.Position;
            writer.Seek(0, SeekOrigin.Begin);
            WriteHeaders(fileEnd - 8, moviEnd - MoviData + 4);
            writer.Close();
            writer = null;
        }

        private void WriteHeaders(int riffSize, int moviSize)
        {
            int microSeconds = (int)Math.Round(format.FrameTime * 1000000);
            int frames = frameOffsets.Count;
            int length = format.FrameLength;
            Chunk("RIFF", riffSize);
            Fourcc("AVI ");
            Chunk("LIST", 192);
            Fourcc("hdrl");
            Chunk("avih", 56);
            Ints(microSeconds, (int)(length / format.FrameTime), 0, 0x10, frames, 0, 1, length, format.Width, format.Height, 0, 0, 0, 0);
            Chunk("LIST", 116);
            Fourcc("strl");
            Chunk("strh", 56);
            Fourcc("vids");
            Fourcc("DIB ");
            Ints(0, 0, 0, microSeconds, 1000000, 0, frames, length, -1, 0, 0, format.Width | format.Height << 16);
            Chunk("strf", 40);
            Ints(40, format.Width, format.Height, 1 | 24 << 16, 0, length, 0, 0, 0, 0);
            Chunk("LIST", moviSize);
            Fourcc("movi");
        }

        private void Chunk(string id, int size)
        {
            Fourcc(id);
            writer.Write(size);
        }

        private void Fourcc(string id)
        {
            writer.Write(Encoding.ASCII.GetBytes(id));
        }

        private void Ints(params int[] values)
        {
            foreach (int value in values)
            {
                writer.Write(value);
            }
        }
    }
}
