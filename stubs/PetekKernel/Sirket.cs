// Stand-in for the ERP kernel's (PetekKernel) company connection, session settings and codes,
// written from the back end's callers only.
using System;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace PetekKernel
{
    public enum BaglanY { Uygulama }

    public enum EH { Hayir = 0, Evet = 1 }

    // Values of sistem..tb_firma.e_yazilim.
    public enum EYazilim { Yok = 0, Wings = 1, WingsDeneme = 2 }

    // Document codes as the database stores them (tipi).
    public enum FisTip
    {
        CariDevirMik = 101,
        KasaTahsilatFisi = 224,
        KasaOdemeFisi = 225,
        BankaTahsilatFisi = 266,
        BankaKKartiOdemeFis = 267,
        AlisIrsaliyesi = 501,
        SatisIrsaliyesi = 502,
        AlisIadeIrsaliyesi = 503,
        SatisIadeIrsaliyesi = 504,
        AlisFaturasi = 541,
        SatisFaturasi = 542,
        AlisIadeFaturasi = 544,
        SatisIadeFaturasi = 545
    }

    // Devir = 1: tipi of the opening (carried-over) row in vr_cari_ekstre_detay; its belge_no holds the number.
    public enum TarihForm { Devir = 1 }

    public class FisKey
    {
        public FisTip tipi;
        public bool yeni;
        public int fisno;
    }

    public class Sirket
    {
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
            string key, string def, StringBuilder retVal,
            int size, string filePath);

        private readonly string firma_kodu;
        public string AnaDizin;
        public string TMakbuz = "\\Tasarim\\frxMakbuz\\";
        public SqlCommand cmd;
        public SqlDataAdapter dap;

        // Only the application connection kind exists here.
        public Sirket(BaglanY baglan, string firma_kodu)
        {
            this.firma_kodu = firma_kodu;
        }

        // Connects to the company database named firma_kodu on the server of the back end's INI (bin/raviyol.txt).
        public void Baglan()
        {
            string ini = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "raviyol.txt"));
            AnaDizin = ini.Substring(0, Math.Max(0, ini.LastIndexOfAny(new[] { '/', '\\' })));
            StringBuilder temp = new StringBuilder(1024);
            GetPrivateProfileString("connect", "baglanti", "", temp, temp.Capacity, ini);
            SqlConnectionStringBuilder csb = new SqlConnectionStringBuilder(temp.ToString());
            csb.InitialCatalog = firma_kodu;
            SqlConnection con = new SqlConnection(csb.ConnectionString);
            con.Open();
            con.Close();
            cmd = new SqlCommand("", con);
            dap = new SqlDataAdapter(cmd);
        }
    }

    // Session settings of the active company and user.
    public class P
    {
        public static string VallavexFirma;
        public static string VallavexKullanici;
        public static int AktifSube;
        public static string FirmaTanim;
        public static EYazilim EFirma;
        public static EH EArsivVar;
        internal static int FirmaNo;

        private readonly Sirket sirket;

        public P(Sirket sirket)
        {
            this.sirket = sirket;
        }

        public void Getir(string kullanici)
        {
            DataTableM tb = new DataTableM(sirket);
            tb.cmdSQL = "SELECT subeno FROM sistem..tb_kullanici WHERE kullanici_adi = @kullanici_adi";
            tb.Getir("@kullanici_adi", kullanici);
            AktifSube = tb.KayitVar ? Fonksiyon.fn.Sayi(tb.Rows[0]["subeno"]) : 0;

            tb = new DataTableM(sirket);
            tb.cmdSQL = "SELECT firmano, tanim, e_yazilim, e_arsiv FROM sistem..tb_firma WHERE kodu = @kodu";
            tb.Getir("@kodu", VallavexFirma);
            bool bulundu = tb.KayitVar;
            FirmaNo = bulundu ? Fonksiyon.fn.Sayi(tb.Rows[0]["firmano"]) : 0;
            FirmaTanim = bulundu ? tb.Rows[0]["tanim"].ToString() : null;
            EFirma = bulundu ? (EYazilim)Fonksiyon.fn.Sayi(tb.Rows[0]["e_yazilim"]) : EYazilim.Yok;
            EArsivVar = bulundu ? (EH)Fonksiyon.fn.Sayi(tb.Rows[0]["e_arsiv"]) : EH.Hayir;
        }
    }
}
