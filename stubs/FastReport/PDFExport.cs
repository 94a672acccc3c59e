// Stand-in for FastReport's PDF export (no FastReport package is served here): writes the prepared
// pages of a Report as a plain PDF: A4 pages, Helvetica text at the text objects' places (96 dpi pixels
// turned into points), WinAnsi encoding with the Turkish letters ğ Ğ ı İ ş Ş put in by /Differences,
// content streams FlateDecode-compressed when Compressed is set.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

namespace FastReport.Export.Pdf
{
    public class PDFExport
    {
        /// <summary>
        /// ShowProgress is never read in this stub, so no progress window appears, whereas
        /// FastReport shows one during the export when it is set.
        /// </summary>
        public bool ShowProgress { get; set; }
        public bool Compressed { get; set; }
        public bool AllowPrint { get; set; } = true;
        /// <summary>
        /// EmbeddingFonts is never read here: every text is set in standard Helvetica or
        /// Helvetica-Bold without embedding, whereas FastReport embeds the report's own fonts when
        /// it is set.
        /// </summary>
        public bool EmbeddingFonts { get; set; }

        private const float Pt = 0.75f, SayfaYuk = 841.89f;

        internal byte[] Yaz(List<List<Yazi>> sayfalar)
        {
            var ms = new MemoryStream();
            var yerler = new List<long>();
            void Ekle(string s) { byte[] b = Bayt(s); ms.Write(b, 0, b.Length); }
            void Nesne(string govde, byte[] akis = null)
            {
                yerler.Add(ms.Position);
                Ekle(yerler.Count + " 0 obj\n" + govde);
                if (akis != null)
                {
                    Ekle("\nstream\n");
                    ms.Write(akis, 0, akis.Length);
                    Ekle("\nendstream");
                }
                Ekle("\nendobj\n");
            }

            Ekle("%PDF-1.4\n%\u00e2\u00e3\u00cf\u00d3\n");
            Nesne("<< /Type /Catalog /Pages 2 0 R >>");
            Nesne("<< /Type /Pages /Count " + sayfalar.Count + " /Kids [" + string.Join(" ", sayfalar.Select((s, i) => (6 + 2 * i) + " 0 R")) + "] >>");
            Nesne("<< /Type /Encoding /BaseEncoding /WinAnsiEncoding /Differences [208 /Gbreve 221 /Idotaccent 222 /Scedilla 240 /gbreve 253 /dotlessi 254 /scedilla] >>");
            Nesne("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding 3 0 R >>");
            Nesne("<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica-Bold /Encoding 3 0 R >>");
            foreach (List<Yazi> sayfa in sayfalar)
            {
                // Every page gets a fixed A4 MediaBox, whatever the report page's paper size,
                // unlike FastReport, which sizes each PDF page from its report page.
                Nesne("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595.28 841.89] /Resources << /Font << /F1 4 0 R /F2 5 0 R >> >> /Contents " + (yerler.Count + 2) + " 0 R >>");
                var sb = new StringBuilder();
                foreach (Yazi y in sayfa)
                {
                    TextObject o = y.Nesne;
                    string[] satirlar = y.Metin.Replace("\r", "").Split('\n');
                    for (int i = 0; i < satirlar.Length; i++)
                    {
                        string s = new string(satirlar[i].Select(Kod).ToArray());
                        float x = y.X * Pt + (o.Width * Pt - Genislik(s) * o.Size) * o.Hiza / 2;
                        float yy = SayfaYuk - y.Y * Pt - o.Size * (1 + 1.15f * i);
                        sb.Append("BT /F" + (o.Bold ? 2 : 1) + " " + S(o.Size) + " Tf " + S(x) + " " + S(yy) + " Td (");
                        foreach (char c in s)
                            sb.Append(c == '(' || c == ')' || c == '\\' ? "\\" + c : c.ToString());
                        sb.Append(") Tj ET\n");
                    }
                }
                byte[] icerik = Bayt(sb.ToString());
                if (Compressed)
                    icerik = Sikistir(icerik);
                Nesne("<< /Length " + icerik.Length + (Compressed ? " /Filter /FlateDecode" : "") + " >>", icerik);
            }
            long xref = ms.Position;
            Ekle("xref\n0 " + (yerler.Count + 1) + "\n0000000000 65535 f \n");
            foreach (long yer in yerler)
                Ekle(yer.ToString("D10") + " 00000 n \n");
            Ekle("trailer\n<< /Size " + (yerler.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return ms.ToArray();
        }

        private static string S(float f)
        {
            return f.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // Character to its byte in the font's encoding (cp1254 places for the Turkish letters), as a char.
        private static char Kod(char c)
        {
            int i = "ĞİŞğış│\t".IndexOf(c);
            if (i >= 0)
                return "\u00d0\u00dd\u00de\u00f0\u00fd\u00fe| "[i];
            return c >= 32 && c < 256 && (c < 127 || c > 159) ? c : '?';
        }

        // Approximate Helvetica width of a text in em (for centred and right-aligned objects).
        private static float Genislik(string s)
        {
            return s.Sum(c => c == ' ' || c == '.' || c == ',' || c == ':' || c == 'ý' ? 0.278f : char.IsUpper(c) ? 0.667f : 0.556f);
        }

        private static byte[] Bayt(string s)
        {
            return s.Select(c => (byte)c).ToArray();
        }

        // zlib stream: header, raw deflate, Adler-32 of the data.
        private static byte[] Sikistir(byte[] veri)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78);
            ms.WriteByte(0x9C);
            using (var d = new DeflateStream(ms, CompressionMode.Compress, true))
                d.Write(veri, 0, veri.Length);
            uint a = 1, b = 0;
            foreach (byte x in veri)
            {
                a = (a + x) % 65521;
                b = (b + a) % 65521;
            }
            ms.Write(new[] { (byte)(b >> 8), (byte)b, (byte)(a >> 8), (byte)a }, 0, 4);
            return ms.ToArray();
        }
    }
}
