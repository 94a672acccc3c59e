// Stand-in for the ERP kernel's (PetekKernel) table classes: DataTables filled from the company
// database with parameterized queries, written from the back end's callers only.
using System;
using System.Data;
using System.Data.SqlClient;

namespace PetekKernel
{
    public class DataTableM : DataTable
    {
        protected readonly Sirket sirket;
        public string cmdSQL;

        public DataTableM(Sirket sirket)
        {
            this.sirket = sirket;
        }

        public bool KayitVar => Rows.Count > 0;

        // nameValuePairs: "@name", value, "@name2", value2, ...
        public DataTableM Getir(params object[] nameValuePairs)
        {
            Clear();
            using (SqlCommand cmd = new SqlCommand(cmdSQL, sirket.cmd.Connection))
            using (SqlDataAdapter dap = new SqlDataAdapter(cmd))
            {
                for (int i = 0; i + 1 < nameValuePairs.Length; i += 2)
                    cmd.Parameters.AddWithValue((string)nameValuePairs[i], nameValuePairs[i + 1] ?? DBNull.Value);
                dap.Fill(this);
            }
            return this;
        }
    }

    public class StokFisRw
    {
        public readonly DataRow Row;
        public StokFisRw(DataRow row) { Row = row; }
    }

    public class BankaFisRw
    {
        public readonly DataRow Row;
        public BankaFisRw(DataRow row) { Row = row; }
    }

    public class KasaFisRw
    {
        public readonly DataRow Row;
        public KasaFisRw(DataRow row) { Row = row; }
    }

    // Invoice header (tb_stok_fis).
    public class FaturaTb : DataTableM
    {
        public FaturaTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_stok_fis WHERE tipi = @tipi AND fisno = @fisno";
        }

        public FaturaTb Getir(FisTip tipi, int fisno)
        {
            base.Getir("@tipi", (short)tipi, "@fisno", fisno);
            return this;
        }
    }

    // Invoice lines (tb_stok_fisdetay).
    public class FaturaDetayTb : DataTableM
    {
        public FaturaDetayTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_stok_fisdetay WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
        }

        public FaturaDetayTb Getir(FisTip tipi, int fisno)
        {
            base.Getir("@tipi", (short)tipi, "@fisno", fisno);
            return this;
        }
    }

    // Dispatch note header (tb_stok_fis).
    public class IrsaliyeTb : DataTableM
    {
        public IrsaliyeTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_stok_fis WHERE tipi = @tipi AND fisno = @fisno";
        }

        public StokFisRw Getir(FisKey k)
        {
            base.Getir("@tipi", (short)k.tipi, "@fisno", k.fisno);
            return KayitVar ? new StokFisRw(Rows[0]) : null;
        }
    }

    // Dispatch note lines (tb_stok_fisdetay); the key names the document, Getir reads it.
    public class IrsaliyeDetayTb : DataTableM
    {
        public IrsaliyeDetayTb(Sirket sirket, FisKey k) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_stok_fisdetay WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
        }

        public IrsaliyeDetayTb Getir(FisTip tipi, int fisno)
        {
            base.Getir("@tipi", (short)tipi, "@fisno", fisno);
            return this;
        }
    }

    // Bank document rows (tb_banka_fis).
    public class BankaFisTb : DataTableM
    {
        public BankaFisTb(Sirket sirket, FisKey k) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_banka_fis WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
        }

        public BankaFisRw Getir(FisKey k)
        {
            base.Getir("@tipi", (short)k.tipi, "@fisno", k.fisno);
            return KayitVar ? new BankaFisRw(Rows[0]) : null;
        }
    }

    // Cash document rows (tb_kasa_fis).
    public class KasaFisTb : DataTableM
    {
        public KasaFisTb(Sirket sirket, FisKey k) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_kasa_fis WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
        }

        public KasaFisRw Getir(FisKey k)
        {
            base.Getir("@tipi", (short)k.tipi, "@fisno", k.fisno);
            return KayitVar ? new KasaFisRw(Rows[0]) : null;
        }
    }

    // Customer card row: e-document settings (nulls read as 0).
    public class CariRw
    {
        public readonly int EFatura, SenaryoFat, EArsiv, EIrsaliye, SenaryoIrs;

        public CariRw(DataRow r)
        {
            EFatura = Fonksiyon.fn.Sayi(r["e_fatura"]);
            SenaryoFat = Fonksiyon.fn.Sayi(r["senaryo_fat"]);
            EArsiv = Fonksiyon.fn.Sayi(r["e_arsiv"]);
            EIrsaliye = Fonksiyon.fn.Sayi(r["e_irsaliye"]);
            SenaryoIrs = Fonksiyon.fn.Sayi(r["senaryo_irs"]);
        }
    }

    // Customer card (tb_cari).
    public class CariTb : DataTableM
    {
        public CariTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_cari WHERE carino = @carino";
        }

        public CariTb Getir(int carino)
        {
            base.Getir("@carino", carino);
            return this;
        }

        public CariRw this[int i] => new CariRw(Rows[i]);
    }

    // Customer's vehicle plate (tb_cari_plaka).
    public class CariPlakaTb : DataTableM
    {
        public CariPlakaTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_cari_plaka WHERE plaka = @plaka AND carino = @carino";
        }

        public CariPlakaTb Getir(string plaka, int carino)
        {
            base.Getir("@plaka", plaka, "@carino", carino);
            return this;
        }
    }

    // Document notes (tb_aciklama).
    public class AciklamaTb : DataTableM
    {
        public AciklamaTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_aciklama WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
        }

        public AciklamaTb Getir(short tipi, int fisno)
        {
            base.Getir("@tipi", tipi, "@fisno", fisno);
            return this;
        }
    }

    // Document archive files (tb_arsiv); a new (unsaved) document has none, so only the columns come.
    public class ArsivTb : DataTableM
    {
        public ArsivTb(Sirket sirket) : base(sirket)
        {
            cmdSQL = "SELECT * FROM tb_arsiv WHERE tipi = @tipi AND fisno = @fisno AND @yeni = 0";
        }

        public ArsivTb Getir(short tipi, int fisno, bool yeni)
        {
            base.Getir("@tipi", tipi, "@fisno", fisno, "@yeni", yeni ? 1 : 0);
            return this;
        }
    }
}
