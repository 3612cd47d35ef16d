// Stands in for the app's backend (part of stubs/Server): makes the small files the backend serves -
// lesson files (PDF, ZIP with index.html, MP4, MP3, WebVTT captions, HTML pages), images and
// certificates - from the titles and names it is given.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace ValdaRen.Server
{
    /// <summary>One file the server serves: its bytes and content type.</summary>
    public sealed class ServedFile
    {
        public ServedFile(byte[] data, string contentType)
        {
            Data = data;
            ContentType = contentType;
        }

        public byte[] Data { get; }

        public string ContentType { get; }
    }

    /// <summary>Makes the files from text.</summary>
    public static class Files
    {
        /// <summary>Makes a file for a lesson by its extension, with the title and description in it.</summary>
        public static ServedFile ForLesson(string path, string title, string description)
        {
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".pdf": return new ServedFile(Pdf(title, description), "application/pdf");
                case ".zip": return new ServedFile(Zip(title, description), "application/zip");
                case ".mp4": return new ServedFile(Mp4(title), "video/mp4");
                case ".mp3": return new ServedFile(Mp3(title), "audio/mpeg");
                case ".vtt": return new ServedFile(Encoding.UTF8.GetBytes("WEBVTT\n\n00:00:00.000 --> 00:00:05.000\n" + title + "\n"), "text/vtt");
                case ".html": return new ServedFile(Encoding.UTF8.GetBytes(Html(title, description)), "text/html; charset=utf-8");
                default: return new ServedFile(Encoding.UTF8.GetBytes(title + "\n" + description + "\n"), "application/octet-stream");
            }
        }

        /// <summary>A plain HTML page.</summary>
        public static string Html(string title, string body)
        {
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(title) + "</h1><p>" + WebUtility.HtmlEncode(body) + "</p></body></html>";
        }

        /// <summary>A one-page PDF with each line of text in Helvetica.</summary>
        public static byte[] Pdf(params string[] lines)
        {
            var text = new StringBuilder("BT /F1 18 Tf 60 780 Td");
            foreach (var line in lines)
            {
                var escaped = (line ?? string.Empty).Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)");
                text.Append(" (").Append(escaped).Append(") Tj 0 -30 Td");
            }
            text.Append(" ET");
            var objects = new[]
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + Encoding.Latin1.GetByteCount(text.ToString()) + " >>\nstream\n" + text + "\nendstream"
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new int[objects.Length];
            for (int i = 0; i < objects.Length; i++)
            {
                offsets[i] = Encoding.Latin1.GetByteCount(pdf.ToString());
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = Encoding.Latin1.GetByteCount(pdf.ToString());
            pdf.Append("xref\n0 ").Append(objects.Length + 1).Append("\n0000000000 65535 f \n");
            foreach (var offset in offsets)
            {
                pdf.Append(offset.ToString("D10", CultureInfo.InvariantCulture)).Append(" 00000 n \n");
            }
            pdf.Append("trailer\n<< /Size ").Append(objects.Length + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.Latin1.GetBytes(pdf.ToString());
        }

        /// <summary>A ZIP lesson: index.html with the title and description.</summary>
        public static byte[] Zip(string title, string description)
        {
            using (var stream = new MemoryStream())
            {
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                {
                    var entry = archive.CreateEntry("index.html");
                    using (var writer = new StreamWriter(entry.Open(), new UTF8Encoding(false)))
                    {
                        writer.Write(Html(title, description));
                    }
                }
                return stream.ToArray();
            }
        }

        /// <summary>An MP4 container: an ftyp box, then a free box holding the title.</summary>
        public static byte[] Mp4(string title)
        {
            using (var stream = new MemoryStream())
            {
                WriteBox(stream, "ftyp", Encoding.ASCII.GetBytes("isom\0\0\u0002\0isomiso2mp41"));
                WriteBox(stream, "free", Encoding.UTF8.GetBytes(title));
                return stream.ToArray();
            }
        }

        /// <summary>An MP3: an ID3v2 tag with the title, then a few silent MPEG-1 layer III frames.</summary>
        public static byte[] Mp3(string title)
        {
            using (var stream = new MemoryStream())
            {
                var frameText = new byte[] { 3 }; // UTF-8
                var titleBytes = Encoding.UTF8.GetBytes(title);
                int frameSize = frameText.Length + titleBytes.Length;
                int tagSize = 10 + frameSize;
                stream.Write(Encoding.ASCII.GetBytes("ID3"));
                stream.Write(new byte[] { 4, 0, 0, (byte)((tagSize >> 21) & 0x7f), (byte)((tagSize >> 14) & 0x7f), (byte)((tagSize >> 7) & 0x7f), (byte)(tagSize & 0x7f) });
                stream.Write(Encoding.ASCII.GetBytes("TIT2"));
                stream.Write(new byte[] { (byte)((frameSize >> 21) & 0x7f), (byte)((frameSize >> 14) & 0x7f), (byte)((frameSize >> 7) & 0x7f), (byte)(frameSize & 0x7f), 0, 0 });
                stream.Write(frameText);
                stream.Write(titleBytes);
                for (int i = 0; i < 4; i++)
                {
                    var frame = new byte[417]; // 128 kbit/s, 44.1 kHz
                    frame[0] = 0xFF; frame[1] = 0xFB; frame[2] = 0x90; frame[3] = 0x64;
                    stream.Write(frame);
                }
                return stream.ToArray();
            }
        }

        /// <summary>An 8x8 PNG of one colour taken from the name.</summary>
        public static byte[] Png(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }
            byte r = (byte)(64 + (hash & 0x7f)), g = (byte)(64 + ((hash >> 8) & 0x7f)), b = (byte)(64 + ((hash >> 16) & 0x7f));
            const int size = 8;
            var raw = new MemoryStream();
            for (int y = 0; y < size; y++)
            {
                raw.WriteByte(0);
                for (int x = 0; x < size; x++)
                {
                    raw.WriteByte(r); raw.WriteByte(g); raw.WriteByte(b);
                }
            }
            var compressed = new MemoryStream();
            using (var zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                zlib.Write(raw.ToArray());
            }
            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
                WriteChunk(png, "IHDR", new byte[] { 0, 0, 0, size, 0, 0, 0, size, 8, 2, 0, 0, 0 });
                WriteChunk(png, "IDAT", compressed.ToArray());
                WriteChunk(png, "IEND", new byte[0]);
                return png.ToArray();
            }
        }

        private static void WriteBox(Stream stream, string type, byte[] payload)
        {
            WriteBigEndian(stream, (uint)(8 + payload.Length));
            stream.Write(Encoding.ASCII.GetBytes(type));
            stream.Write(payload);
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var typeBytes = Encoding.ASCII.GetBytes(type);
            WriteBigEndian(stream, (uint)data.Length);
            stream.Write(typeBytes);
            stream.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (var part in new[] { typeBytes, data })
            {
                foreach (byte value in part)
                {
                    crc ^= value;
                    for (int k = 0; k < 8; k++)
                    {
                        crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                    }
                }
            }
            WriteBigEndian(stream, crc ^ 0xFFFFFFFF);
        }

        private static void WriteBigEndian(Stream stream, uint value)
        {
            stream.Write(new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value });
        }
    }
}
