// Jobs 4-6: paged sync lists and counts, stock card by barcode, stock card save.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[Collection("sunucu")]
public class StokTests
{
    readonly Sunucu s;
    public StokTests(Sunucu s) { this.s = s; }

    [Fact]
    public async Task Paged_lists_give_the_inclusive_row_range_and_counts_match_them()
    {
        // Stocks 401 to 404 each get a barcode, unit, price, customer, seller link and balance
        // row. Every list checked below therefore has at least four rows.
        for (int i = 1; i <= 4; i++)
            s.Sql($"insert into tb_stok (stokno, stok_adi) values ({400 + i}, 'sayfa'); insert into tb_barkod (barkodu, refno) values ('40{i}', {400 + i}); insert into tb_stok_birim (stokno, birimno) values ({400 + i}, 1); insert into tb_stok_fiyat (stokno, fiyatno) values ({400 + i}, 1); insert into tb_cari (carino, cari_kodu) values ({400 + i}, 'C40{i}'); insert into tb_cari_satici (carino, saticino) values ({400 + i}, 1); insert into vw_cari_t (carino, borc) values ({400 + i}, 1)");
        // Page 2 of size 2 covers RowNum (2-1)*2+1 = 3 through 2*2 = 4, both ends included.
        var sayfa = (await s.Json("vallavex-m/get-stok-liste?page=2&pageSize=2")).Data();
        Assert.Equal(new long[] { 3, 4 }, sayfa.EnumerateArray().Select(r => r.GetProperty("RowNum").GetInt64()));

        // For each list, the count endpoint must equal the length of one page of 100000 rows, a
        // size large enough to hold the whole list.
        foreach (var ad in new[] { "stok", "stok-birim", "stok-fiyat", "stok-barkod", "cari", "cari-satici", "cari-bakiye", "stok-miktar" })
        {
            var adet = (await s.Json($"vallavex-m/get-{ad}-count")).Data().GetInt32();
            var liste = (await s.Json($"vallavex-m/get-{ad}-liste?page=1&pageSize=100000")).Data();
            Assert.Equal(adet, liste.GetArrayLength());
        }
    }

    [Fact]
    public async Task Stock_quantity_is_incoming_minus_outgoing_without_cancelled_or_invoiced_dispatches()
    {
        // Stock 777 has four movements. 901 brings in 10, 902 brings in 100 but is cancelled, 903
        // sends out 3, and 904 sends out 50 but is linked to type 542 through bag_tipi. Every line
        // has net_fiyat 2.
        s.Sql(@"insert into tb_stok_fis (subeno, tipi, fisno, iptal) values (1, 466, 901, 0), (1, 466, 902, 1), (1, 502, 903, 0), (1, 502, 904, 0);
                update tb_stok_fis set bag_tipi = 542 where fisno = 904;
                insert into tb_stok_fisdetay (subeno, tipi, fisno, stokno, gmiktar, cmiktar, net_fiyat) values
                (1, 466, 901, 777, 10, 0, 2), (1, 466, 902, 777, 100, 0, 2), (1, 502, 903, 777, 0, 3, 2), (1, 502, 904, 777, 0, 50, 2)");
        var liste = (await s.Json("vallavex-m/get-stok-miktar-liste?page=1&pageSize=100000")).Data();
        var satir = liste.EnumerateArray().Single(r => r.GetProperty("stokno").GetInt32() == 777);
        // Only 901 and 903 count, giving 10 - 3 = 7 units, and at price 2 the amount is 14.
        Assert.Equal(7, satir.Sayi("kmiktar"));
        Assert.Equal(14, satir.Sayi("ktutar"));
    }

    [Fact]
    public async Task Stock_card_by_barcode_brings_category_barcodes_prices_and_units()
    {
        // Stock 5001 reaches kisim 5 through aktif_kisim and tb_tanim reftip 462 through
        // grup_koduS G5. It also has two barcodes, one price and one unit.
        s.Sql(@"insert into tb_stok (stokno, stok_adi, grup_koduS, aktif_kisim) values (5001, 'KALEM', 'G5', 5);
                insert into tb_kisim (kisimno, kisim_adi) values (5, 'Kirtasiye');
                insert into tb_tanim (reftip, refkodu, tanim) values (462, 'G5', 'Yazi Gerecleri');
                insert into tb_barkod (barkodu, refno) values ('8690005001', 5001), ('8690005002', 5001);
                insert into tb_fiyat (fiyatno, fiyat_adi) values (51, 'Perakende');
                insert into tb_stok_fiyat (stokno, fiyatno, fiyat) values (5001, 51, 12.5);
                insert into tb_birim (birimno, birim_adi) values (52, 'Adet');
                insert into tb_stok_birim (stokno, birimno) values (5001, 52)");
        // The reply nests several parts. It holds the card, the kisim as _altkategori and the
        // tb_tanim row as _kategori. It also holds both barcodes, plus prices and units with their
        // names joined in.
        var d = (await s.Json("vallavex-m/get-stok?barkod=8690005001")).Data();
        Assert.Equal("KALEM", d.GetProperty("_tb_stok").GetProperty("stok_adi").GetString());
        Assert.Equal("Kirtasiye", d.GetProperty("_altkategori").GetProperty("kisim_adi").GetString());
        Assert.Equal("Yazi Gerecleri", d.GetProperty("_kategori").GetProperty("tanim").GetString());
        Assert.Equal(2, d.GetProperty("_tb_barkod2").GetArrayLength());
        Assert.Equal("Perakende", d.GetProperty("_tb_stok_fiyat")[0].GetProperty("fiyat_adi").GetString());
        Assert.Equal("Adet", d.GetProperty("_tb_stok_birim")[0].GetProperty("birim_adi").GetString());
    }

    [Fact]
    public async Task Stock_card_without_group_has_no_category_and_unknown_barcode_is_not_found()
    {
        // A card with no grup_koduS still loads, and its _kategori is present as null.
        s.Sql("insert into tb_stok (stokno, stok_adi) values (5101, 'SILGI'); insert into tb_barkod (barkodu, refno) values ('8690005101', 5101)");
        var d = (await s.Json("vallavex-m/get-stok?barkod=8690005101")).Data();
        Assert.Equal(System.Text.Json.JsonValueKind.Null, d.GetProperty("_kategori").ValueKind);

        // An unknown barcode fails with a fixed message instead of returning an empty card.
        var yok = await s.Json("vallavex-m/get-stok?barkod=yok-boyle-barkod");
        Assert.False(yok.Ok());
        Assert.Equal("Barkoda ait stok bilgisi bulunamadı.", yok.Mesaj());
    }

    [Fact]
    public async Task Stock_save_creates_then_updates_the_card()
    {
        // A body without stokno creates a card. The name is upper-cased and the code starts with
        // ST. The barcode gets the type 1 price's fiyatno 62, and tb_sonref for tablo 461 ends up
        // holding the new stokno.
        var yeni = await s.Json("vallavex-m/add-stok", govde: new
        {
            Barkod = "8690006001",
            Stok = new { stok_adi = "defter", aktif_birim = 61, satis_kdv = 10.0 },
            StokFiyatListe = new[] { new { fiyatno = 62, fiyat = 30.0, fiyat_tip = 1 } }
        });
        Assert.True(yeni.Ok(), yeni.Mesaj());
        var stok = yeni.Data().GetProperty("stok");
        int stokno = stok.GetProperty("stokno").GetInt32();
        string kod = stok.GetProperty("stok_kodu").GetString();
        Assert.Equal("DEFTER", stok.GetProperty("stok_adi").GetString());
        Assert.StartsWith("ST", kod);
        Assert.Equal(62, yeni.Data().GetProperty("barkod").GetProperty("fiyatno").GetInt32());
        Assert.Equal(stokno, Convert.ToInt32(s.Deger("select refno from tb_sonref where tablo = 461")));

        // Sending the stokno and stok_kodu back updates the same card. The name changes, both
        // prices are returned, and the single unit stays. The new barcode is added beside the
        // first, leaving two rows.
        var guncel = await s.Json("vallavex-m/add-stok", govde: new
        {
            Barkod = "8690006002",
            Stok = new { stokno, stok_kodu = kod, stok_adi = "DEFTER A4", aktif_birim = 61, satis_kdv = 20.0 },
            StokFiyatListe = new[] { new { stokno, fiyatno = 62, fiyat = 35.0, fiyat_tip = 1 }, new { stokno, fiyatno = 63, fiyat = 33.0, fiyat_tip = 2 } }
        });
        Assert.True(guncel.Ok(), guncel.Mesaj());
        Assert.Equal("DEFTER A4", guncel.Data().GetProperty("stok").GetProperty("stok_adi").GetString());
        Assert.Equal(2, guncel.Data().GetProperty("fiyatlar").GetArrayLength());
        Assert.Equal(1, guncel.Data().GetProperty("birimler").GetArrayLength());
        Assert.Equal(2L, s.Deger($"select count(*) from tb_barkod where refno = {stokno}"));
    }

    [Fact]
    public async Task Stock_save_refuses_a_taken_or_missing_barcode_and_a_card_without_a_type_1_price()
    {
        // The barcode is already held by refno 6101, so the save must fail and write no tb_stok
        // row.
        s.Sql("insert into tb_barkod (barkodu, refno) values ('8690006101', 6101)");
        var alinmis = await s.Json("vallavex-m/add-stok", govde: new
        {
            Barkod = "8690006101",
            Stok = new { stok_adi = "kopya", aktif_birim = 1 },
            StokFiyatListe = new[] { new { fiyatno = 1, fiyat = 1.0, fiyat_tip = 1 } }
        });
        Assert.False(alinmis.Ok());
        Assert.Contains("zaten kayıtlı", alinmis.Mesaj());
        Assert.Equal(0L, s.Deger("select count(*) from tb_stok where stok_adi = 'KOPYA'"));

        // An empty barcode is refused with its own message.
        var eksik = await s.Json("vallavex-m/add-stok", govde: new { Barkod = "", Stok = new { stok_adi = "barkodsuz" } });
        Assert.False(eksik.Ok());
        Assert.Contains("barkod girmeniz", eksik.Mesaj());

        // The counter is read before this save, whose only price is type 2. The check afterwards
        // shows the refused card does not use up a number.
        var sayac = s.Deger("select refno from tb_sonref where tablo = 461");
        var fiyatsiz = await s.Json("vallavex-m/add-stok", govde: new
        {
            Barkod = "8690006102",
            Stok = new { stok_adi = "fiyatsiz", aktif_birim = 1 },
            StokFiyatListe = new[] { new { fiyatno = 1, fiyat = 1.0, fiyat_tip = 2 } }
        });
        Assert.False(fiyatsiz.Ok());
        Assert.Contains("fiyat tipi 1", fiyatsiz.Mesaj());
        Assert.Equal(sayac, s.Deger("select refno from tb_sonref where tablo = 461"));
    }
}
