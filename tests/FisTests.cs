// Jobs 10-13: document save, stock count save, design list, manager summaries.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[Collection("sunucu")]
public class FisTests
{
    readonly Sunucu s;
    public FisTests(Sunucu s) { this.s = s; }

    /// <summary>
    /// Builds one posted line. Every line carries series MB, belge_no MB0000012 and an old fixed
    /// date, so the tests can see which values the server keeps or replaces.
    /// </summary>
    static object Satir(int posno, int tipi, string ettn, double tutar) =>
        new { posno, tipi, ettn_no = ettn, belge_seri = "MB", belge_no = "MB0000012", stokno = 1, miktar = 1.0, net_tutar = tutar, dr_tip = 10, tarih = "2020-01-01T00:00:00" };

    [Fact]
    public async Task Document_save_gives_one_new_number_to_all_lines_and_advances_the_series()
    {
        // The series row for pos 51 and type 761 starts at MB0000011, one below the number the
        // lines carry.
        s.Sql("insert into tb_sonbelge (posno, tipi, belge_seri, belge_no) values (51, 761, 'MB', 'MB0000011')");
        // Two lines with ettn f1 are sent in one call, and a later call sends f2. Both f1 lines
        // must share one new fisno with kayit 1, f2 must get a different fisno, and the series
        // ends at MB0000012.
        var j = await s.Json("vallavex-m/fis-kayit", govde: new[] { Satir(51, 761, "f1", 10), Satir(51, 761, "f1", 20) });
        Assert.True(j.Ok(), j.Mesaj());
        Assert.True((await s.Json("vallavex-m/fis-kayit", govde: new[] { Satir(51, 761, "f2", 5) })).Ok());
        Assert.Equal(1L, s.Deger("select count(distinct fisno) from te_fis_detay where ettn_no = 'f1'"));
        Assert.Equal(2L, s.Deger("select count(*) from te_fis_detay where ettn_no = 'f1' and kayit = 1"));
        Assert.NotEqual(s.Deger("select fisno from te_fis_detay where ettn_no = 'f1'"), s.Deger("select fisno from te_fis_detay where ettn_no = 'f2'"));
        Assert.Equal("MB0000012", s.Deger("select belge_no from tb_sonbelge where posno = 51"));
    }

    [Fact]
    public async Task Empty_document_lists_fail()
    {
        // Both the document save and the stock count save must refuse an empty array.
        foreach (var yol in new[] { "vallavex-m/fis-kayit", "vallavex-m/yeni-sayim" })
            Assert.False((await s.Json(yol, govde: new object[0])).Ok());
    }

    [Fact]
    public async Task Stock_count_save_numbers_the_lines_and_dates_them_today()
    {
        // The lines go out with Satir's old date. The stored tarih starting with today's date
        // shows the server dates count lines itself.
        var j = await s.Json("vallavex-m/yeni-sayim", govde: new[] { Satir(52, 641, "s1", 1), Satir(52, 641, "s1", 2) });
        Assert.True(j.Ok(), j.Mesaj());
        Assert.Equal(1L, s.Deger("select count(distinct fisno) from te_fis_detay where ettn_no = 's1'"));
        Assert.StartsWith(DateTime.Today.ToString("yyyy-MM-dd"), (string)s.Deger("select min(tarih) from te_fis_detay where ettn_no = 's1'"));
    }

    [Fact]
    public async Task Design_list_gives_the_label_designs()
    {
        // The list for klasorTip 2 must include Raf Etiketi.frx under FrxAd.
        var j = await s.Json("vallavex-m/get-tasarim-liste?klasorTip=2");
        Assert.True(j.Ok(), j.Mesaj());
        Assert.Contains("Raf Etiketi.frx", j.Data().EnumerateArray().Select(r => r.GetProperty("FrxAd").GetString()));
    }

    [Fact]
    public async Task Manager_summaries_total_per_bank_cash_account_and_pos()
    {
        // Bank 71 has borc 100 and 50, totalling 150. Bank 72 has a row but no tb_banka entry, so
        // its adi is null. Cash 73 totals 10+20 = 30.
        s.Sql(@"insert into tb_banka (bankano, banka_adi) values (71, 'Ozet Bankasi');
                insert into vr_banka_ekstre_hizli (bankano, borc, alacak) values (71, 100, 0), (71, 50, 5), (72, 1, 0);
                insert into tb_kasa (kasano, kasa_adi) values (73, 'Ozet Kasasi');
                insert into vr_kasa_ekstre_hizli (kasano, borc, alacak) values (73, 10, 0), (73, 20, 0);
                insert into te_fis_detay (posno, tipi, dr_tip, belge_tip, net_tutar) values (74, 761, 10, 1, 10), (74, 761, 10, 1, 15), (74, 770, 10, 1, 99), (74, 761, 0, 1, 99)");
        var banka = (await s.Json("yonetici/banka-ekstre-hizli")).Data().EnumerateArray().ToList();
        var b71 = banka.Single(r => r.GetProperty("bankano").GetInt32() == 71);
        Assert.Equal("Ozet Bankasi", b71.GetProperty("adi").GetString());
        Assert.Equal(150, b71.Sayi("borc"));
        Assert.Equal(System.Text.Json.JsonValueKind.Null, banka.Single(r => r.GetProperty("bankano").GetInt32() == 72).GetProperty("adi").ValueKind);
        var kasa = (await s.Json("yonetici/kasa-ekstre-hizli")).Data().EnumerateArray().Single(r => r.GetProperty("kasano").GetInt32() == 73);
        Assert.Equal(30, kasa.Sayi("borc"));
        // For pos 74 only the type 761, dr_tip 10 rows count, giving 10+15 = 25. The type 770 row
        // and the dr_tip 0 row, 99 each, must be left out. Single requires exactly one summary row
        // per pos.
        var pos = (await s.Json("yonetici/ravipos-hizli")).Data().EnumerateArray().Where(r => r.GetProperty("posno").GetInt32() == 74).ToList();
        Assert.Equal(25, pos.Single().Sayi("net_tutar"));
    }
}
