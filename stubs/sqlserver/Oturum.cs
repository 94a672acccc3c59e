// Stand-in for SQL Server: one client connection. Reads TDS messages (PRELOGIN, LOGIN7, SQL batch,
// RPC, transaction manager request, attention), runs the SQL on the catalog's SQLite file (with
// sistem.db attached as "sistem") and answers with TDS tokens. The procedures sp_sonkod and
// sp_sonfisno run here on the counter tables of the company database.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

class Oturum
{
    static long islemSayaci;
    readonly TcpClient istemci;
    readonly NetworkStream ag;
    int paketBoyu = 4096;
    SqliteConnection db;
    string katalog;
    long islemNo;

    public Oturum(TcpClient istemci)
    {
        this.istemci = istemci;
        ag = istemci.GetStream();
    }

    public void Calis()
    {
        try
        {
            while (Oku(out byte tip, out byte durum, out byte[] veri) && Isle(tip, durum, veri))
            {
            }
        }
        catch (Exception e)
        {
            Program.Log("connection error: " + e.Message);
        }
        db?.Dispose();
        istemci.Close();
    }

    bool Isle(byte tip, byte durum, byte[] veri)
    {
        var w = new TdsYazici();
        if (tip == 0x12)
            PreLogin(w);
        else if (tip == 0x10)
            return Giris(veri, w);
        else if (tip == 6)
            w.Done(0xFD, 0x20, 0, 0);
        else
        {
            if ((durum & 0x08) != 0 && IslemVar()) // RESETCONNECTION of a pooled connection
                Sql("ROLLBACK");
            int bas = BitConverter.ToInt32(veri, 0); // ALL_HEADERS (transaction descriptor) skipped
            if (tip == 1)
                Toplu(Encoding.Unicode.GetString(veri, bas, veri.Length - bas), w);
            else if (tip == 3)
                Rpc(new TdsOkuyucu(veri, bas), w);
            else if (tip == 14)
                Islem(new TdsOkuyucu(veri, bas), w);
            else
            {
                w.Hata(50000, 16, "unsupported TDS message type " + tip);
                w.Done(0xFD, 2, 0, 0);
            }
        }
        Gonder(w);
        return true;
    }

    bool Oku(out byte tip, out byte durum, out byte[] veri)
    {
        var ms = new MemoryStream();
        var h = new byte[8];
        tip = durum = 0;
        veri = null;
        for (bool ilk = true; ; ilk = false)
        {
            if (!Tam(h))
                return false;
            var p = new byte[(h[2] << 8 | h[3]) - 8];
            if (!Tam(p))
                return false;
            if (ilk)
            {
                tip = h[0];
                durum = h[1];
            }
            ms.Write(p, 0, p.Length);
            if ((h[1] & 1) != 0)
                break;
        }
        veri = ms.ToArray();
        return true;
    }

    bool Tam(byte[] b)
    {
        for (int i = 0, n; i < b.Length; i += n)
            if ((n = ag.Read(b, i, b.Length - i)) <= 0)
                return false;
        return true;
    }

    // Answer packets (type 4, tabular result) of at most the agreed packet size.
    void Gonder(TdsYazici w)
    {
        byte[] v = w.ms.ToArray();
        var cikti = new MemoryStream();
        int i = 0, no = 1;
        do
        {
            int n = Math.Min(paketBoyu - 8, v.Length - i);
            // Every packet header carries SPID 51, whereas SQL Server puts the session's own
            // process id there.
            cikti.Write(new byte[] { 4, (byte)(i + n >= v.Length ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 51, (byte)no++, 0 });
            cikti.Write(v, i, n);
            i += n;
        } while (i < v.Length);
        ag.Write(cikti.ToArray());
    }

    static void PreLogin(TdsYazici w)
    {
        // VERSION, ENCRYPTION = 2 (not supported: no TLS), INSTOPT, MARS = 0
        int[] uzunluk = { 6, 1, 1, 1 };
        int yer = 4 * 5 + 1;
        for (int k = 0; k < 4; k++)
        {
            w.Byt(new byte[] { (byte)(k == 3 ? 4 : k), (byte)(yer >> 8), (byte)yer, 0, (byte)uzunluk[k] });
            yer += uzunluk[k];
        }
        w.B(0xFF);
        w.Byt(new byte[] { 11, 0, 0x0C, 0x38, 0, 0, 2, 0, 0 });
    }

    bool Giris(byte[] v, TdsYazici w)
    {
        string Alan(int yer) => Encoding.Unicode.GetString(v, BitConverter.ToUInt16(v, yer), BitConverter.ToUInt16(v, yer + 2) * 2);
        // No user name or password is checked, so a login fails only when the catalog's file is
        // missing, whereas SQL Server authenticates each login.
        katalog = Alan(68);
        if (katalog == "")
            katalog = "master";
        string yol = Path.Combine(Program.Dizin, katalog + ".db"), sistem = Path.Combine(Program.Dizin, "sistem.db");
        Program.Log("login " + katalog);
        if (!File.Exists(yol))
        {
            w.Hata(4060, 11, $"Cannot open database \"{katalog}\" requested by the login. The login failed.");
            w.Hata(18456, 14, $"Login failed for user '{Alan(40)}'.");
            w.Done(0xFD, 2, 0, 0);
            Gonder(w);
            return false;
        }
        db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = yol, Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
        db.Open();
        if (katalog != "sistem" && File.Exists(sistem))
            Sql("ATTACH DATABASE @yol AS sistem", ("@yol", sistem));
        int istenen = BitConverter.ToInt32(v, 8);
        paketBoyu = istenen >= 512 && istenen <= 32767 ? istenen : 4096;
        w.EnvChange(1, katalog, "master");
        w.EnvChange(7, TdsYazici.Harmanlama, new byte[0]);
        w.LoginAck();
        w.EnvChange(4, paketBoyu.ToString(), "4096");
        w.Done(0xFD, 0, 0, 0);
        Gonder(w);
        return true;
    }

    void Toplu(string sql, TdsYazici w)
    {
        Program.Log(sql);
        bool tamam = Calistir(sql, null, w, 0xFD, out long adet);
        w.Done(0xFD, (tamam ? 0 : 2) | (adet >= 0 ? 0x10 : 0), adet >= 0 ? 0xC3 : 0, adet);
    }

    // Runs the SQL and writes its result sets (each closed by a DONE of the given token with the row
    // count). adet: rows changed by INSERT/UPDATE/DELETE (-1: none). False after an error.
    bool Calistir(string sql, List<SqliteParameter> prm, TdsYazici w, int token, out long adet)
    {
        adet = -1;
        try
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = TSql.Cevir(sql, katalog);
            if (string.IsNullOrWhiteSpace(cmd.CommandText))
                return true;
            if (prm != null)
                cmd.Parameters.AddRange(prm);
            using var r = cmd.ExecuteReader();
            do
            {
                if (r.FieldCount == 0)
                    continue;
                var adlar = new string[r.FieldCount];
                var bildirilen = new string[r.FieldCount];
                for (int i = 0; i < adlar.Length; i++)
                {
                    adlar[i] = r.GetName(i);
                    bildirilen[i] = r.GetDataTypeName(i);
                }
                var satirlar = new List<object[]>();
                while (r.Read())
                {
                    var s = new object[adlar.Length];
                    r.GetValues(s);
                    satirlar.Add(s);
                }
                var turler = Enumerable.Range(0, adlar.Length).Select(i => TdsYazici.TurSec(bildirilen[i], satirlar, i)).ToArray();
                w.Kolonlar(adlar, turler);
                foreach (var s in satirlar)
                    w.Satir(turler, s);
                w.Done(token, 0x11, 0xC1, satirlar.Count);
            } while (r.NextResult());
            adet = r.RecordsAffected;
            return true;
        }
        catch (Exception e)
        {
            Hata(w, e);
            return false;
        }
    }

    void Rpc(TdsOkuyucu o, TdsYazici w)
    {
        int n = o.U16();
        // SQL Server accepts several procedure ids in an RPC, such as sp_cursor, sp_prepare and
        // sp_execute, but only id 10, sp_executesql, is known here; any other id becomes "?" and
        // ends in the could-not-find-procedure error.
        string ad = n == 0xFFFF ? (o.U16() == 10 ? "sp_executesql" : "?") : o.Unicode(n);
        ad = ad.Replace("[", "").Replace("]", "");
        ad = ad.Substring(ad.LastIndexOf('.') + 1).ToLowerInvariant();
        o.U16();
        var prm = new List<(string ad, bool cikti, object deger)>();
        bool tamam = true;
        int donus = 0;
        try
        {
            while (!o.Son)
            {
                string pad = o.BVar();
                int durum = o.U8();
                prm.Add((pad, (durum & 1) != 0, o.Deger()));
            }
        }
        catch (Exception e)
        {
            Hata(w, e);
            w.Done(0xFE, 2, 0xE0, 0);
            return;
        }
        object P(string a) => prm.FirstOrDefault(p => string.Equals(p.ad, a, StringComparison.OrdinalIgnoreCase)).deger;
        string cikan = null;
        if (ad == "sp_executesql" && prm.Count > 0)
        {
            Program.Log(prm[0].deger as string);
            var sp = prm.Skip(2).Select(p => new SqliteParameter(p.ad, Baglanir(p.deger))).ToList();
            tamam = Calistir(prm[0].deger as string ?? "", sp, w, 0xFF, out long adet);
            if (tamam && adet >= 0)
                w.Done(0xFF, 0x11, 0xC3, adet);
        }
        else
        {
            Program.Log("exec " + ad + " " + string.Join(", ", prm.Select(p => p.ad + "=" + TdsYazici.Metin(p.deger))));
            try
            {
                if (ad == "sp_sonkod")
                    cikan = SonKod(TdsYazici.Tamsayi(P("@tipi")), TdsYazici.Tamsayi(P("@guncelle")) == 1);
                else if (ad == "sp_sonfisno")
                    donus = SonFisNo(TdsYazici.Tamsayi(P("@posno")), TdsYazici.Tamsayi(P("@tipi")), TdsYazici.Tamsayi(P("@guncelle")) == 1);
                else
                {
                    w.Hata(2812, 16, $"Could not find stored procedure '{ad}'.");
                    tamam = false;
                }
            }
            catch (Exception e)
            {
                Hata(w, e);
                tamam = false;
            }
        }
        if (tamam)
        {
            w.DonusDurumu(donus);
            // All output parameters go back typed as text, whereas SQL Server returns each one in
            // its declared type.
            for (int i = 0; i < prm.Count; i++)
                if (prm[i].cikti)
                    w.DonusDegeri(i, prm[i].ad, Tur.Metin, string.Equals(prm[i].ad, "@sonkod", StringComparison.OrdinalIgnoreCase) ? cikan : prm[i].deger);
        }
        w.Done(0xFE, tamam ? 0 : 2, 0xE0, 0);
    }

    // sp_sonkod: the next card code of a card type (trailing number + 1, same width and prefix).
    string SonKod(long? tipi, bool guncelle)
    {
        string kod = Deger("select sonkod from tb_sonkod where tipi=@tipi", ("@tipi", tipi)) as string ?? "00000";
        int i = kod.Length;
        while (i > 0 && kod[i - 1] >= '0' && kod[i - 1] <= '9')
            i--;
        string sayi = kod.Substring(i);
        string yeni = sayi == "" ? kod + "1" : kod.Substring(0, i) + (long.Parse(sayi) + 1).ToString().PadLeft(sayi.Length, '0');
        if (guncelle && Sql("update tb_sonkod set sonkod=@kod where tipi=@tipi", ("@kod", yeni), ("@tipi", tipi)) == 0)
            Sql("insert into tb_sonkod (tipi, sonkod) values (@tipi, @kod)", ("@kod", yeni), ("@tipi", tipi));
        return yeni;
    }

    // sp_sonfisno: the next document number of a POS and document type (returned as status).
    int SonFisNo(long? posno, long? tipi, bool guncelle)
    {
        long fisno = (TdsYazici.Tamsayi(Deger("select fisno from tb_sonfis where posno=@posno and tipi=@tipi", ("@posno", posno), ("@tipi", tipi))) ?? 0) + 1;
        var p = new (string, object)[] { ("@posno", posno), ("@tipi", tipi), ("@fisno", fisno) };
        if (guncelle && Sql("update tb_sonfis set fisno=@fisno where posno=@posno and tipi=@tipi", p) == 0)
            Sql("insert into tb_sonfis (posno, tipi, fisno) values (@posno, @tipi, @fisno)", p);
        return (int)fisno;
    }

    // Transaction manager request: 5 begin, 7 commit, 8 rollback (each may begin a new one).
    void Islem(TdsOkuyucu o, TdsYazici w)
    {
        int istek = o.U16();
        try
        {
            if (istek == 5)
                Basla(w);
            else if (istek == 7 || istek == 8)
            {
                Program.Log(istek == 7 ? "commit" : "rollback");
                o.BVar();
                bool yeniden = !o.Son && o.U8() == 1;
                if (istek == 7 || IslemVar())
                    Sql(istek == 7 ? "COMMIT" : "ROLLBACK");
                w.EnvChange(istek == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(islemNo));
                if (yeniden)
                    Basla(w);
            }
            w.Done(0xFD, 0, 0, 0);
        }
        catch (Exception e)
        {
            Hata(w, e);
            w.Done(0xFD, 2, 0, 0);
        }
    }

    void Basla(TdsYazici w)
    {
        Program.Log("begin transaction");
        // BEGIN IMMEDIATE takes SQLite's write lock on the whole database file, so write
        // transactions of two connections cannot overlap, unlike SQL Server's row and page
        // locking.
        Sql("BEGIN IMMEDIATE");
        islemNo = Interlocked.Increment(ref islemSayaci);
        w.EnvChange(8, BitConverter.GetBytes(islemNo), new byte[0]);
    }

    // A failed statement: logged, and sent as a TDS error so that SqlClient throws SqlException.
    static void Hata(TdsYazici w, Exception e)
    {
        Program.Log("error: " + e.Message);
        // Every failure carries number 50000 and severity 16, while SQL Server reports the real
        // error number of each failure.
        w.Hata(50000, 16, e.Message);
    }

    bool IslemVar() => SQLitePCL.raw.sqlite3_get_autocommit(db.Handle) == 0;

    static object Baglanir(object v) => v switch
    {
        null => DBNull.Value,
        DateTime d => d.ToString(d.Millisecond == 0 ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd HH:mm:ss.fff"),
        _ => v
    };

    SqliteCommand Komut(string sql, (string, object)[] p)
    {
        var cmd = db.CreateCommand();
        cmd.CommandText = sql;
        foreach (var (ad, deger) in p)
            cmd.Parameters.AddWithValue(ad, deger ?? DBNull.Value);
        return cmd;
    }

    int Sql(string sql, params (string, object)[] p)
    {
        using var cmd = Komut(sql, p);
        return cmd.ExecuteNonQuery();
    }

    object Deger(string sql, params (string, object)[] p)
    {
        using var cmd = Komut(sql, p);
        return cmd.ExecuteScalar();
    }
}
