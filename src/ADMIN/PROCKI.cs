using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ADMIN
{
    public static class PROCKI
    {
        /// <summary>
        /// The program's folder, ending in a directory separator.
        /// </summary>
        public static readonly string exePathB = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

        /// <summary>
        /// Marks an escaped character in the file form of a text: '^' and two hex digits.
        /// </summary>
        const char ESC = '^';

        public static string ObjectToXML(Type t, object o)
        {
            StringWriter sw = new StringWriter();
            using (XmlWriter xw = XmlWriter.Create(sw, new XmlWriterSettings { OmitXmlDeclaration = true, Indent = true }))
                new XmlSerializer(t).Serialize(xw, o);
            return sw.ToString();
        }
        public static object XmlToObject(Type t, string xml)
        {
            return new XmlSerializer(t).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Writes every control character, and the escape character itself, as '^' and two hex
        /// digits, so that XML keeps the text as it is.
        /// </summary>
        public static string StringFromNonPrintingChars(string s)
        {
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                if (char.IsControl(c) || c == ESC)
                    sb.Append(ESC).Append(((int)c).ToString("X2"));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
        /// <summary>
        /// The exact inverse of StringFromNonPrintingChars.
        /// </summary>
        public static string StringToNonPrintingChars(string s)
        {
            if (s == null)
                return null;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < s.Length; i++)
            {
                if (s[i] == ESC && i + 2 < s.Length)
                {
                    sb.Append((char)Convert.ToInt32(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                    sb.Append(s[i]);
            }
            return sb.ToString();
        }

        public static Image ImageFromFile(string fileName)
        {
            return Image.FromFile(fileName);
        }
        /// <summary>
        /// A new Bitmap of the same size in the given pixel format with the image drawn on it;
        /// disposeSource disposes the given image afterwards, which releases its file.
        /// </summary>
        public static Image ImageTo32Bit(Image img, PixelFormat format, bool disposeSource)
        {
            Bitmap b = new Bitmap(img.Width, img.Height, format);
            using (Graphics g = Graphics.FromImage(b))
                g.DrawImage(img, 0, 0, img.Width, img.Height);
            if (disposeSource)
                img.Dispose();
            return b;
        }

        /// <summary>
        /// The code hides its watermark text behind this call. No decoder is written here: the
        /// argument is handed back as it is.
        /// </summary>
        public static string decode(string s)
        {
            return s;
        }
    }
}
