// Stand-in for SQL Server: TDS tokens. TdsYazici writes the answers (login acknowledgement,
// environment changes, column metadata, rows, DONE, errors, return values); TdsOkuyucu reads
// the typed parameter values of an RPC request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Text;

enum Tur { Int1, Int2, Int4, Int8, Bit, Ondalik, Tarih, Metin, MetinMax }

class TdsYazici
{
    public readonly MemoryStream ms = new MemoryStream();
    public static readonly byte[] Harmanlama = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS
    static readonly DateTime taban = new DateTime(1900, 1, 1);
    static readonly string[] bicimler = { "yyyy-MM-dd HH:mm:ss.FFFFFFF", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm",
        "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss.FFFFFFF", "yyyy-MM-ddTHH:mm:ss" };
    int uzunlukYeri;

    public void B(int b) => ms.WriteByte((byte)b);
    public void U16(int v) { B(v); B(v >> 8); }
    public void I32(int v) { U16(v); U16(v >> 16); }
    public void I64(long v) { I32((int)v); I32((int)(v >> 32)); }
    public void Byt(byte[] b) => ms.Write(b, 0, b.Length);
    void BVar(string s) { B(s.Length); Byt(Encoding.Unicode.GetBytes(s)); }

    // A token with a 2-byte length: Bas writes the token and room for the length, Bitir fills it.
    void Bas(int token) { B(token); uzunlukYeri = (int)ms.Position; U16(0); }
    void Bitir()
    {
        long son = ms.Position;
        ms.Position = uzunlukYeri;
        U16((int)(son - uzunlukYeri - 2));
        ms.Position = son;
    }

    public void EnvChange(int tip, string yeni, string eski) { Bas(0xE3); B(tip); BVar(yeni); BVar(eski); Bitir(); }
    public void EnvChange(int tip, byte[] yeni, byte[] eski) { Bas(0xE3); B(tip); B(yeni.Length); Byt(yeni); B(eski.Length); Byt(eski); Bitir(); }

    public void LoginAck()
    {
        Bas(0xAD);
        B(1);
        Byt(new byte[] { 0x74, 0, 0, 4 }); // TDS 7.4
        BVar("Microsoft SQL Server");
        Byt(new byte[] { 11, 0, 0x0C, 0x38 });
        Bitir();
    }

    public void Hata(int no, int sinif, string mesaj)
    {
        if (mesaj.Length > 4000)
            mesaj = mesaj.Substring(0, 4000);
        // The state and line number are always 1, the server name is fixed and the procedure name
        // is empty, unlike SQL Server, which reports the real state, server, procedure and line of
        // each error.
        Bas(0xAA);
        I32(no);
        B(1);
        B(sinif);
        U16(mesaj.Length);
        Byt(Encoding.Unicode.GetBytes(mesaj));
        BVar("sqlserver");
        BVar("");
        I32(1);
        Bitir();
    }

    // token: 0xFD DONE, 0xFE DONEPROC, 0xFF DONEINPROC; durum: 1 more, 2 error, 0x10 count, 0x20 attention.
    public void Done(int token, int durum, int komut, long adet) { B(token); U16(durum); U16(komut); I64(Math.Max(adet, 0)); }
    public void DonusDurumu(int v) { B(0x79); I32(v); }

    public void DonusDegeri(int sira, string ad, Tur tur, object deger)
    {
        B(0xAC);
        U16(sira);
        BVar(ad);
        B(1);
        I32(0);
        U16(1);
        TurBilgisi(tur);
        Deger(tur, deger);
    }

    public void Kolonlar(string[] adlar, Tur[] turler)
    {
        B(0x81);
        U16(adlar.Length);
        for (int i = 0; i < adlar.Length; i++)
        {
            // Every column is sent with user type 0 and flags 1, which marks it nullable, unlike
            // SQL Server, which reports each column's real nullability and other flags.
            I32(0);
            U16(1);
            TurBilgisi(turler[i]);
            BVar(adlar[i].Length > 128 ? adlar[i].Substring(0, 128) : adlar[i]);
        }
    }

    public void Satir(Tur[] turler, object[] degerler)
    {
        B(0xD1);
        for (int i = 0; i < turler.Length; i++)
            Deger(turler[i], degerler[i]);
    }

    void TurBilgisi(Tur t)
    {
        switch (t)
        {
            case Tur.Int1: B(0x26); B(1); break;
            case Tur.Int2: B(0x26); B(2); break;
            case Tur.Int4: B(0x26); B(4); break;
            case Tur.Int8: B(0x26); B(8); break;
            case Tur.Bit: B(0x68); B(1); break;
            // Decimal, numeric and money columns all go out as 8-byte floats, unlike SQL Server,
            // which sends them as DECIMALN, NUMERICN or MONEYN with exact values.
            case Tur.Ondalik: B(0x6D); B(8); break;
            // Date, datetime2 and smalldatetime columns all go out as 8-byte DATETIME, unlike SQL
            // Server, which sends DATEN, DATETIME2N or a 4-byte DATETIMN for them.
            case Tur.Tarih: B(0x6F); B(8); break;
            // Every text column, char and varchar included, is sent as NVARCHAR with this one
            // collation, unlike SQL Server, which keeps each column's declared type and collation.
            default: B(0xE7); U16(t == Tur.MetinMax ? 0xFFFF : 8000); Byt(Harmanlama); break;
        }
    }

    void Deger(Tur t, object v)
    {
        long? n = t <= Tur.Bit ? Tamsayi(v) : null;
        double? d = t == Tur.Ondalik ? Reel(v) : null;
        DateTime? z = t == Tur.Tarih ? Tarih(v) : null;
        string s = t >= Tur.Metin ? Metin(v) : null;
        switch (t)
        {
            case Tur.Int1: case Tur.Bit: if (n == null) B(0); else { B(1); B(t == Tur.Bit && n != 0 ? 1 : (int)n.Value); } break;
            case Tur.Int2: if (n == null) B(0); else { B(2); U16((int)n.Value); } break;
            case Tur.Int4: if (n == null) B(0); else { B(4); I32((int)n.Value); } break;
            case Tur.Int8: if (n == null) B(0); else { B(8); I64(n.Value); } break;
            case Tur.Ondalik: if (d == null) B(0); else { B(8); I64(BitConverter.DoubleToInt64Bits(d.Value)); } break;
            case Tur.Tarih:
                if (z == null)
                    B(0);
                else
                {
                    int gun = (z.Value.Date - taban).Days;
                    long tik = (long)Math.Round(z.Value.TimeOfDay.Ticks * 300.0 / TimeSpan.TicksPerSecond);
                    if (tik >= 300L * 86400) { gun++; tik = 0; }
                    B(8); I32(gun); I32((int)tik);
                }
                break;
            case Tur.Metin:
                if (s == null) U16(0xFFFF); else { U16(s.Length * 2); Byt(Encoding.Unicode.GetBytes(s)); }
                break;
            default:
                if (s == null)
                    I64(-1);
                else
                {
                    I64(s.Length * 2L);
                    if (s.Length > 0) { I32(s.Length * 2); Byt(Encoding.Unicode.GetBytes(s)); }
                    I32(0);
                }
                break;
        }
    }

    public static long? Tamsayi(object v) => v switch
    {
        long l => l,
        double d => (long)d,
        string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) => (long)d,
        _ => null
    };

    public static double? Reel(object v) => v switch
    {
        long l => l,
        double d => d,
        string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) => d,
        _ => null
    };

    public static DateTime? Tarih(object v) =>
        v is string s && DateTime.TryParseExact(s.Trim(), bicimler, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
            && d.Year >= 1753 ? d : null;

    public static string Metin(object v) => v switch
    {
        null or DBNull => null,
        byte[] b => Convert.ToHexString(b),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => v.ToString()
    };

    // The type of a result column: from SQLite's declared type, or (expressions, whose "type" is the
    // storage class of a value) from the values of all rows.
    public static Tur TurSec(string bildirilen, List<object[]> satirlar, int k)
    {
        string t = bildirilen.ToLowerInvariant();
        if (t.IndexOf('(') >= 0)
            t = t.Substring(0, t.IndexOf('('));
        switch (t.Trim())
        {
            case "tinyint": return Tur.Int1;
            case "smallint": return Tur.Int2;
            case "int": return Tur.Int4;
            case "bigint": return Tur.Int8;
            case "bit": return Tur.Bit;
            case "float": case "money": case "smallmoney": case "decimal": case "numeric": case "double": return Tur.Ondalik;
            case "datetime": case "date": case "datetime2": case "smalldatetime": return Tur.Tarih;
            case "integer": case "real": case "text": case "blob": break;
            default: return Uzun(satirlar, k) ? Tur.MetinMax : Tur.Metin;
        }
        bool bos = true, metin = false, tarih = true, reel = false, buyuk = false;
        foreach (var r in satirlar)
        {
            object v = r[k];
            if (v == null || v is DBNull)
                continue;
            bos = false;
            if (v is string s)
                tarih &= Tarih(s) != null;
            else
                tarih = false;
            metin |= v is string || v is byte[];
            reel |= v is double;
            buyuk |= v is long l && (l < int.MinValue || l > int.MaxValue);
        }
        if (bos || metin)
            return !bos && tarih ? Tur.Tarih : Uzun(satirlar, k) ? Tur.MetinMax : Tur.Metin;
        return reel ? Tur.Ondalik : buyuk ? Tur.Int8 : Tur.Int4;
    }

    static bool Uzun(List<object[]> satirlar, int k)
    {
        foreach (var r in satirlar)
            if ((Metin(r[k])?.Length ?? 0) > 4000)
                return true;
        return false;
    }
}

class TdsOkuyucu
{
    readonly byte[] b;
    int p;
    static readonly DateTime taban = new DateTime(1900, 1, 1);

    public TdsOkuyucu(byte[] b, int p) { this.b = b; this.p = p; }

    public bool Son => p >= b.Length || b[p] == 0x80 || b[p] == 0xFF; // end, or the next RPC of a batch
    public int U8() => b[p++];
    public int U16() { p += 2; return b[p - 2] | b[p - 1] << 8; }
    public int I32() { p += 4; return BitConverter.ToInt32(b, p - 4); }
    long I64() { p += 8; return BitConverter.ToInt64(b, p - 8); }
    byte[] Al(int n) { var r = new byte[n]; Array.Copy(b, p, r, 0, n); p += n; return r; }
    public string Unicode(int karakter) => Encoding.Unicode.GetString(Al(karakter * 2));
    public string BVar() => Unicode(U8());

    ulong Uzun(int n)
    {
        ulong v = 0;
        for (int i = 0; i < n; i++)
            v |= (ulong)b[p + i] << (8 * i);
        p += n;
        return v;
    }

    // TYPE_INFO then the value: null, long, double, string, DateTime or byte[].
    public object Deger()
    {
        int tip = U8(), n;
        switch (tip)
        {
            case 0x26: case 0x68: // INTN, BITN
                U8();
                n = U8();
                return n == 0 ? null : n == 1 ? U8() : n == 2 ? (short)U16() : n == 4 ? I32() : I64();
            case 0x6D: // FLTN
                U8();
                n = U8();
                return n == 0 ? null : n == 4 ? BitConverter.Int32BitsToSingle(I32()) : BitConverter.Int64BitsToDouble(I64());
            case 0x6A: case 0x6C: // DECIMALN, NUMERICN
                U8(); U8();
                int olcek = U8();
                n = U8();
                if (n == 0)
                    return null;
                int isaret = U8();
                // DECIMALN and NUMERICN parameters are turned into a double, unlike SQL Server,
                // which keeps them as exact decimals.
                double d = (double)new BigInteger(Al(n - 1), isUnsigned: true) / Math.Pow(10, olcek);
                return isaret == 1 ? d : -d;
            case 0x6F: // DATETIMN
                U8();
                n = U8();
                if (n == 0)
                    return null;
                if (n == 4)
                    return taban.AddDays(U16()).AddMinutes(U16());
                int gun = I32();
                return taban.AddDays(gun).AddTicks((long)Math.Round((uint)I32() * (double)TimeSpan.TicksPerSecond / 300));
            case 0x28: // DATEN
                return U8() == 0 ? null : DateTime.MinValue.AddDays(Uzun(3));
            case 0x2A: // DATETIME2N
                int olcek2 = U8();
                n = U8();
                if (n == 0)
                    return null;
                long zaman = (long)Uzun(n - 3) * (long)Math.Pow(10, 7 - olcek2);
                return DateTime.MinValue.AddDays(Uzun(3)).AddTicks(zaman);
            case 0xE7: case 0xA7: case 0xEF: case 0xAF: // NVARCHAR, VARCHAR, NCHAR, CHAR
                int enCok = U16();
                Al(5);
                byte[] veri = enCok == 0xFFFF ? Plp() : (n = U16()) == 0xFFFF ? null : Al(n);
                return veri == null ? null : (tip & 0x40) != 0 ? Encoding.Unicode.GetString(veri) : Encoding.Latin1.GetString(veri);
            case 0x63: case 0x23: // NTEXT, TEXT
                I32();
                Al(5);
                n = I32();
                return n == -1 ? null : tip == 0x63 ? Encoding.Unicode.GetString(Al(n)) : Encoding.Latin1.GetString(Al(n));
            case 0xA5: case 0xAD: // VARBINARY, BINARY
                return U16() == 0xFFFF ? Plp() : (n = U16()) == 0xFFFF ? null : Al(n);
            case 0x24: // GUID
                U8();
                return U8() == 0 ? null : new Guid(Al(16)).ToString();
            default:
                // Other parameter types, such as TIME, DATETIMEOFFSET or MONEYN, are refused here,
                // while SQL Server accepts them.
                throw new NotSupportedException($"parameter type 0x{tip:X2} is not supported");
        }
    }

    byte[] Plp()
    {
        if (I64() == -1)
            return null;
        var ms = new MemoryStream();
        for (int n = I32(); n != 0; n = I32())
            ms.Write(Al(n), 0, n);
        return ms.ToArray();
    }
}
