// Stand-in for FastReport (no FastReport package is served here): a plain report renderer written from
// the back end's callers. Report.Load reads a .frx design (ScriptText, Dictionary parameters and totals,
// report pages with their bands and text objects); RegisterData takes the tables of a DataSet; Prepare
// lays the bands out on A4 pages, filling [table.column], [parameter] and [total] expressions (a data
// band once per row of its data source, in its sort order; a group header when its condition changes);
// Export writes those pages as a PDF (PDFExport.cs).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.Export.Pdf;

namespace FastReport
{
    public class Report
    {
        /// <summary>
        /// The script text is only stored and never compiled or run, whereas FastReport compiles
        /// the report script before it prepares the report.
        /// </summary>
        public string ScriptText { get; set; } = "";
        public string Name { get; set; } = "";
        public List<ReportPage> Pages { get; } = new List<ReportPage>();
        public Dictionary Dictionary { get; } = new Dictionary();

        private readonly List<List<Yazi>> hazir = new List<List<Yazi>>();
        private ReportPage sayfa;
        private float y;

        public void SetName(string name)
        {
            Name = name;
        }

        public void Load(string path)
        {
            // File.ReadAllText, not a URI loader: under Mono with MONO_IOMAP the backslash paths are mapped here.
            XElement kok = XDocument.Parse(File.ReadAllText(path)).Root;
            Pages.Clear();
            Dictionary.Parameters.Clear();
            Dictionary.Totals.Clear();
            ScriptText = (string)kok.Element("ScriptText") ?? "";
            XElement sozluk = kok.Element("Dictionary");
            if (sozluk != null)
            {
                foreach (XElement p in sozluk.Elements("Parameter"))
                    Dictionary.Parameters.Add(new Parameter((string)p.Attribute("Name")) { DataType = Type.GetType((string)p.Attribute("DataType") ?? "") });
                foreach (XElement t in sozluk.Elements("Total"))
                    Dictionary.Totals.Add(new Total { Name = (string)t.Attribute("Name"), Expression = (string)t.Attribute("Expression") ?? "", Evaluator = (string)t.Attribute("Evaluator") });
            }
            foreach (XElement s in kok.Elements("ReportPage"))
                Pages.Add(new ReportPage(s));
        }

        public void SetParameterValue(string complexName, object value)
        {
            Parameter p = Dictionary.Parameters.Find(x => x.Name == complexName);
            if (p == null)
                Dictionary.Parameters.Add(p = new Parameter(complexName));
            p.Value = value;
        }

        public void RegisterData(DataSet data)
        {
            foreach (DataTable t in data.Tables)
            {
                Dictionary.Tablolar.RemoveAll(x => x.TableName == t.TableName);
                Dictionary.Tablolar.Add(t);
            }
        }

        public bool Prepare()
        {
            return Prepare(false);
        }

        public bool Prepare(bool append)
        {
            if (!append)
                hazir.Clear();
            foreach (Total t in Dictionary.Totals)
                t.Value = 0;
            var bos = new Dictionary<string, DataRow>();
            foreach (ReportPage p in Pages)
            {
                sayfa = p;
                YeniSayfa(true);
                foreach (BandBase b in p.Bands)
                    VeriBas(b);
                foreach (BandBase b in p.Altlar)
                    Bas(b, bos);
            }
            return true;
        }

        public void Export(PDFExport export, string fileName)
        {
            if (hazir.Count == 0)
                Prepare();
            if (hazir.Count == 0)
                hazir.Add(new List<Yazi>());
            File.WriteAllBytes(fileName, export.Yaz(hazir));
        }

        private void YeniSayfa(bool ilk)
        {
            hazir.Add(new List<Yazi>());
            y = 0;
            var bos = new Dictionary<string, DataRow>();
            foreach (BandBase b in sayfa.Ustler)
                if (ilk || b.Tur == "PageHeaderBand")
                    Bas(b, bos);
        }

        private void Bas(BandBase b, Dictionary<string, DataRow> satir)
        {
            if (y > 0 && y + b.Height > sayfa.Yukseklik)
                YeniSayfa(false);
            foreach (TextObject o in b.Objects)
                hazir[hazir.Count - 1].Add(new Yazi { X = sayfa.Sol + o.Left, Y = sayfa.Ust + y + o.Top, Nesne = o, Metin = Degerle(o.Text, satir) });
            y += b.Height;
        }

        private void VeriBas(BandBase b)
        {
            var gruplar = new List<GroupHeaderBand>();
            for (GroupHeaderBand g = b as GroupHeaderBand; g != null; g = g.NestedGroup)
                gruplar.Add(g);
            DataBand d = gruplar.Count > 0 ? gruplar[gruplar.Count - 1].Data : b as DataBand;
            DataTable t = d == null ? null : Dictionary.Tablolar.Find(x => x.TableName == d.DataSource.Name);
            if (t == null)
                return;
            var sira = new List<string>();
            foreach (string ifade in gruplar.Select(g => g.Condition).Concat(d.Sort.Select(s => s.Expression + (s.Descending ? " DESC" : ""))))
            {
                // Only a plain [source.column] expression that names a column of the table goes
                // into the sort order, and any other group or sort expression is left out of it,
                // whereas FastReport evaluates any expression for sorting and grouping.
                Match m = Regex.Match(ifade ?? "", @"^\[[^.\]]+\.([^\]]+)\]( DESC)?$");
                if (m.Success && t.Columns.Contains(m.Groups[1].Value))
                    sira.Add("[" + m.Groups[1].Value + "]" + m.Groups[2].Value);
            }
            var onceki = new string[gruplar.Count];
            foreach (DataRowView rv in new DataView(t) { Sort = string.Join(",", sira) })
            {
                var satir = new Dictionary<string, DataRow> { [d.DataSource.Name] = rv.Row };
                bool degisti = false;
                for (int i = 0; i < gruplar.Count; i++)
                {
                    string v = Degerle(gruplar[i].Condition, satir);
                    if (degisti || v != onceki[i])
                    {
                        degisti = true;
                        onceki[i] = v;
                        Bas(gruplar[i], satir);
                    }
                }
                // Every total here is a running sum of its expression over the evaluator band's
                // rows; the total type that FastReport reads (count, average, minimum, maximum) is
                // ignored.
                foreach (Total tt in Dictionary.Totals.Where(x => x.Evaluator == d.Name))
                {
                    object v = Deger(tt.Expression.Trim('[', ']'), satir);
                    if (v != null && !(v is DBNull))
                        tt.Value += Convert.ToDouble(v, CultureInfo.InvariantCulture);
                }
                Bas(d, satir);
            }
        }

        private object Deger(string ad, Dictionary<string, DataRow> satir)
        {
            Parameter p = Dictionary.Parameters.Find(x => x.Name == ad);
            if (p != null)
                return p.Value;
            Total tt = Dictionary.Totals.Find(x => x.Name == ad);
            if (tt != null)
                return tt.Value;
            int n = ad.IndexOf('.');
            if (n < 1)
                return null;
            string tablo = ad.Substring(0, n), kolon = ad.Substring(n + 1);
            DataTable t = Dictionary.Tablolar.Find(x => x.TableName == tablo);
            if (!satir.TryGetValue(tablo, out DataRow r))
                r = t != null && t.Rows.Count > 0 ? t.Rows[0] : null;
            return r != null && r.Table.Columns.Contains(kolon) ? r[kolon] : null;
        }

        private string Degerle(string metin, Dictionary<string, DataRow> satir)
        {
            // A bracket resolves only a parameter, total or table.column name, and any other
            // content turns into empty text, while FastReport evaluates a full expression. Numbers
            // always get two decimals and dates the day.month.year form, where FastReport applies
            // the object's own Format.
            return Regex.Replace(metin ?? "", @"\[([^\[\]]+)\]", m =>
            {
                object v = Deger(m.Groups[1].Value.Trim(), satir);
                if (v is double || v is float || v is decimal)
                    return Convert.ToDouble(v).ToString("0.00", CultureInfo.InvariantCulture);
                if (v is DateTime dt)
                    return dt.ToString(dt.TimeOfDay.Ticks == 0 ? "dd.MM.yyyy" : "dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture);
                return Convert.ToString(v, CultureInfo.InvariantCulture) ?? "";
            });
        }
    }

    public class ReportPage
    {
        public string Name { get; set; }
        public List<BandBase> Bands { get; } = new List<BandBase>();   // data and group bands only
        internal List<BandBase> Ustler = new List<BandBase>(), Altlar = new List<BandBase>();
        internal float Sol, Ust, Yukseklik;   // pixels (96 dpi) on an A4 page

        internal ReportPage(XElement e)
        {
            Name = (string)e.Attribute("Name");
            const float mm = 96f / 25.4f;
            Sol = (BandBase.Sayi(e, "LeftMargin") ?? 10) * mm;
            Ust = (BandBase.Sayi(e, "TopMargin") ?? 10) * mm;
            // The page is always A4 in height; the PaperHeight that FastReport reads from the page
            // is ignored.
            Yukseklik = 297 * mm - Ust - (BandBase.Sayi(e, "BottomMargin") ?? 10) * mm;
            foreach (XElement x in e.Elements())
            {
                string tur = x.Name.LocalName;
                if (tur == "DataBand" || tur == "GroupHeaderBand")
                    Bands.Add(tur == "DataBand" ? new DataBand(x) : new GroupHeaderBand(x));
                else if (tur == "ReportSummaryBand" || tur == "PageFooterBand" || tur == "ColumnFooterBand")
                    Altlar.Add(new BandBase(x));
                else if (tur.EndsWith("Band"))
                    Ustler.Add(new BandBase(x));
            }
        }
    }

    public class BandBase
    {
        public string Name { get; set; }
        internal string Tur;
        internal float Height;
        internal List<TextObject> Objects = new List<TextObject>();

        internal BandBase(XElement e)
        {
            Name = (string)e.Attribute("Name");
            Tur = e.Name.LocalName;
            Height = Sayi(e, "Height") ?? 0;
            // Only TextObject children are kept, so pictures, lines and the other report objects
            // that FastReport draws are left out here.
            foreach (XElement t in e.Elements("TextObject"))
                Objects.Add(new TextObject(t));
        }

        internal static float? Sayi(XElement e, string ad)
        {
            string s = (string)e.Attribute(ad);
            return s == null ? (float?)null : float.Parse(s, CultureInfo.InvariantCulture);
        }
    }

    public class DataBand : BandBase
    {
        public List<Sort> Sort { get; } = new List<Sort>();
        public DataSourceBase DataSource { get; set; }

        internal DataBand(XElement e) : base(e)
        {
            DataSource = new DataSourceBase { Name = (string)e.Attribute("DataSource") ?? "" };
            foreach (XElement s in e.Elements("Sort").Elements("Sort"))
                Sort.Add(new FastReport.Sort((string)s.Attribute("Expression")) { Descending = (string)s.Attribute("Descending") == "true" });
        }
    }

    public class GroupHeaderBand : BandBase
    {
        public GroupHeaderBand NestedGroup { get; set; }
        public DataBand Data { get; set; }
        internal string Condition;

        internal GroupHeaderBand(XElement e) : base(e)
        {
            Condition = (string)e.Attribute("Condition") ?? "";
            XElement g = e.Element("GroupHeaderBand"), d = e.Element("DataBand");
            NestedGroup = g == null ? null : new GroupHeaderBand(g);
            Data = d == null ? null : new DataBand(d);
        }
    }

    public class Sort
    {
        public Sort(string expression)
        {
            Expression = expression;
        }

        public string Expression { get; set; }
        public bool Descending { get; set; }
    }

    internal class TextObject
    {
        internal float Left, Top, Width, Size = 10;
        internal int Hiza;   // 0 left, 1 center, 2 right
        internal bool Bold;
        internal string Text;

        internal TextObject(XElement e)
        {
            Left = BandBase.Sayi(e, "Left") ?? 0;
            Top = BandBase.Sayi(e, "Top") ?? 0;
            Width = BandBase.Sayi(e, "Width") ?? 0;
            Text = (string)e.Attribute("Text") ?? "";
            string font = (string)e.Attribute("Font") ?? "";
            Match m = Regex.Match(font, @"([\d.]+)pt");
            if (m.Success)
                Size = float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
            Bold = font.Contains("Bold");
            string h = (string)e.Attribute("HorzAlign");
            Hiza = h == "Center" ? 1 : h == "Right" ? 2 : 0;
        }
    }

    internal class Yazi
    {
        internal float X, Y;   // pixels from the page's top left corner
        internal string Metin;
        internal TextObject Nesne;
    }
}

namespace FastReport.Data
{
    public class Parameter
    {
        public Parameter(string name)
        {
            Name = name;
        }

        public string Name { get; set; }
        public Type DataType { get; set; }
        public object Value { get; set; }
    }

    public class DataSourceBase
    {
        public string Name { get; set; }
    }

    internal class Total
    {
        internal string Name, Expression, Evaluator;
        internal double Value;
    }

    public class Dictionary
    {
        public List<Parameter> Parameters { get; } = new List<Parameter>();
        internal List<Total> Totals = new List<Total>();
        internal List<DataTable> Tablolar = new List<DataTable>();

        public void Clear()
        {
            Parameters.Clear();
            Totals.Clear();
            Tablolar.Clear();
        }

        public void ClearRegisteredData()
        {
            Tablolar.Clear();
        }

        public object FindByName(string name)
        {
            return (object)Parameters.Find(p => p.Name == name) ?? (object)Totals.Find(t => t.Name == name) ?? Tablolar.Find(t => t.TableName == name);
        }
    }
}
