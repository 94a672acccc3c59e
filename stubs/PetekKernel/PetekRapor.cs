// Stand-in for the ERP kernel's (PetekKernel) report helpers: filter conditions, table prefixes of
// the other accounting program, sort lists of designs. Written from the back end's callers only.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace PetekKernel.PetekRapor
{
    public enum DegerIsle { Esit }

    public enum DegerTip { Metin }

    public enum DegerYon { Sonuna }

    // The only condition the callers build: a text value, equal (the kinds are kept for their signature).
    public class Kosul
    {
        public object deger;

        public Kosul(object deger, DegerIsle isle, DegerTip tip, DegerYon yon)
        {
            this.deger = deger;
        }
    }

    // One report filter: the form field ad (e.g. txtCari) and its condition, as SQL text and parameter.
    public class GetKosul
    {
        private static readonly Dictionary<string, string> Alanlar = new Dictionary<string, string>
        {
            { "txtCari", "cari_kodu" }
        };

        private readonly string ad;
        private readonly string alan;
        public List<SqlParameter> KosulParams = new List<SqlParameter>();

        public GetKosul(string ad, Kosul k)
        {
            if (!Alanlar.TryGetValue(ad, out alan))
                throw new ArgumentException("Bilinmeyen koşul: " + ad);
            this.ad = ad;
            KosulParams.Add(new SqlParameter("@" + ad, Convert.ToString(k.deger)));
        }

        // Extra column for the report's main row: which column is filtered (no user value).
        public string GetAna()
        {
            return ",('" + alan + "')kosul";
        }

        // sade: plain column names; false: columns of the statement's alias c.
        public string GetWhere(bool sade)
        {
            return GetWhere(sade, ad);
        }

        public string GetWhere(bool sade, string ad)
        {
            if (ad != this.ad)
                return "";
            return " AND " + (sade ? "" : "c.") + alan + " = @" + ad;
        }
    }

    public static class sen
    {
        // Table prefix of the company in the other accounting program: LG_<firmano>_ and, with donem, period 01_.
        public static string Lg(bool donem)
        {
            return "LG_" + P.FirmaNo.ToString("000") + "_" + (donem ? "01_" : "");
        }
    }

    public class MSira
    {
        public string alan;
        public int sec;
    }

    // Sort list kept beside a design (.txt): first line "page;band", then "alan;sec" lines
    // (sec 0 = not sorted, 1 = ascending, 2 = descending).
    public class MSiraList : List<MSira>
    {
        public string page;
        public string band;

        // secili: only the fields that are sorted (sec > 0). A missing file gives an empty list.
        public MSiraList GetList(string path, bool secili)
        {
            Clear();
            if (!File.Exists(path))
                return this;
            string[] satirlar = File.ReadAllLines(path);
            for (int i = 0; i < satirlar.Length; i++)
            {
                string[] p = satirlar[i].Trim().Split(';');
                if (p.Length < 2)
                    continue;
                if (i == 0)
                {
                    page = p[0];
                    band = p[1];
                    continue;
                }
                int sec;
                int.TryParse(p[1], out sec);
                if (!secili || sec > 0)
                    Add(new MSira { alan = p[0], sec = sec });
            }
            return this;
        }
    }
}
