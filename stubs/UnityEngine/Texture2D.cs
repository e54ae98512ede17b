// Stand-in for Unity's Texture2D: a real pixel buffer, read and written by pixel or block,
// resized, and encoded as a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        Color[] pixels;

        public Texture2D(int _width, int _height)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
        }

        public Color GetPixel(int _x, int _y)
        {
            // Out-of-range coordinates are always clamped to the edge here; Unity clamps or
            // repeats them depending on the texture's wrap mode.
            _x = Mathf.Clamp(_x, 0, width - 1);
            _y = Mathf.Clamp(_y, 0, height - 1);
            return pixels[_y * width + _x];
        }

        public void SetPixel(int _x, int _y, Color _color)
        {
            if (_x >= 0 && _y >= 0 && _x < width && _y < height)
            {
                pixels[_y * width + _x] = _color;
            }
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }

        public Color[] GetPixels(int _x, int _y, int _blockWidth, int _blockHeight)
        {
            Color[] block = new Color[_blockWidth * _blockHeight];
            for (int y = 0; y < _blockHeight; y++)
            {
                for (int x = 0; x < _blockWidth; x++)
                {
                    block[y * _blockWidth + x] = GetPixel(_x + x, _y + y);
                }
            }
            return block;
        }

        public void SetPixels(Color[] _colors)
        {
            Array.Copy(_colors, pixels, Math.Min(_colors.Length, pixels.Length));
        }

        public void SetPixels(int _x, int _y, int _blockWidth, int _blockHeight, Color[] _colors)
        {
            for (int y = 0; y < _blockHeight; y++)
            {
                for (int x = 0; x < _blockWidth; x++)
                {
                    SetPixel(_x + x, _y + y, _colors[y * _blockWidth + x]);
                }
            }
        }

        public bool Resize(int _width, int _height)
        {
            width = _width;
            height = _height;
            pixels = new Color[_width * _height];
            return true;
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            byte[] raw = new byte[height * (width * 4 + 1)];
            int i = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[i++] = 0;
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[y * width + x];
                    raw[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.r) * 255);
                    raw[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.g) * 255);
                    raw[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.b) * 255);
                    raw[i++] = (byte)Mathf.RoundToInt(Mathf.Clamp01(c.a) * 255);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(png, "IHDR", header);
            MemoryStream compressed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
            {
                z.Write(raw, 0, raw.Length);
            }
            WriteChunk(png, "IDAT", compressed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void WriteInt(byte[] _buffer, int _offset, int _value)
        {
            _buffer[_offset] = (byte)(_value >> 24);
            _buffer[_offset + 1] = (byte)(_value >> 16);
            _buffer[_offset + 2] = (byte)(_value >> 8);
            _buffer[_offset + 3] = (byte)_value;
        }

        static void WriteChunk(Stream _png, string _type, byte[] _data)
        {
            byte[] length = new byte[4];
            WriteInt(length, 0, _data.Length);
            _png.Write(length, 0, 4);
            byte[] body = new byte[4 + _data.Length];
            for (int i = 0; i < 4; i++)
            {
                body[i] = (byte)_type[i];
            }
            Array.Copy(_data, 0, body, 4, _data.Length);
            _png.Write(body, 0, body.Length);
            byte[] crc = new byte[4];
            WriteInt(crc, 0, (int)Crc(body));
            _png.Write(crc, 0, 4);
        }

        static uint Crc(byte[] _data)
        {
            uint c = 0xffffffff;
            foreach (byte b in _data)
            {
                c ^= b;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xedb88320 ^ (c >> 1) : c >> 1;
                }
            }
            return c ^ 0xffffffff;
        }
    }
}
