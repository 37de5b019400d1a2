using System.IO;
using Xamarin.Forms;

namespace HejSvenska4.Host
{
    /// <summary>
    /// The picture's real size in pixels, read from the header of its PNG or JPEG file.
    /// </summary>
    public class ImageResource : Utils.IImageResource
    {
        public Size GetSize(string fileName)
        {
            using var reader = new BinaryReader(File.OpenRead(fileName));
            var head = reader.ReadBytes(2);
            if (head[0] == 0x89 && head[1] == 'P')
            {
                reader.ReadBytes(14);
                return new Size(BigEndian(reader, 4), BigEndian(reader, 4));
            }
            // A JPEG: walk the segments to the frame header, which holds height and width.
            while (true)
            {
                while (reader.ReadByte() != 0xFF) { }
                byte marker = reader.ReadByte();
                if (marker == 0xFF || marker == 0xD8 || (marker >= 0xD0 && marker <= 0xD7)) continue;
                int length = BigEndian(reader, 2);
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    reader.ReadByte();
                    int height = BigEndian(reader, 2);
                    return new Size(BigEndian(reader, 2), height);
                }
                reader.ReadBytes(length - 2);
            }
        }

        static int BigEndian(BinaryReader reader, int bytes)
        {
            int value = 0;
            for (int i = 0; i < bytes; i++) value = value << 8 | reader.ReadByte();
            return value;
        }
    }
}
