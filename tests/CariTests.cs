// Jobs 7-9: customer save, customer statement, customer aging.
using System;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[Collection("sunucu")]
public class CariTests
{
    readonly Sunucu s;
    public CariTests(Sunucu s) { this.s = s; }

    [Fact]
    public async Task Customer_save_writes_card_address_identity_once_and_seller_link()
    {
        // tb_param maps user 8 to seller 44. The first save sends kno 8, so the new customer gets
        // a tb_cari_satici row for seller 44.
        s.Sql("insert into tb_param (kullanicino, saticino) values (8, 44)");
        var cari = new { cari_unvani = "ayse kaya", tc_kimlikno = "10000000146", adres1 = "cumhuriyet cad", cep_telefon = "5550001", il = "ANKARA", ilno = 6 };
        var ilk = await s.Json("vallavex-m/add-cari", kno: "8", govde: cari);
        Assert.True(ilk.Ok(), ilk.Mesaj());
        int carino = ilk.Data().GetProperty("carino").GetInt32();
        // The name comes back upper-cased, as does the stored address below, and the new customer
        // code starts with CR.
        Assert.Equal("AYSE KAYA", ilk.Data().GetProperty("cari_unvani").GetString());
        Assert.StartsWith("CR", ilk.Data().GetProperty("cari_kodu").GetString());
        Assert.Equal("CUMHURIYET CAD", s.Deger($"select adres1 from tb_adres where tablo = 101 and refno = {carino}"));
        Assert.Equal(44L, s.Deger($"select saticino from tb_cari_satici where carino = {carino}"));

        // The second save repeats the same identity number but sends no kno. It must create a
        // separate customer, keep a single tb_kimlik row for that number, and add no seller link.
        var ikinci = await s.Json("vallavex-m/add-cari", govde: cari);
        Assert.True(ikinci.Ok(), ikinci.Mesaj());
        Assert.NotEqual(carino, ikinci.Data().GetProperty("carino").GetInt32());
        Assert.Equal(1L, s.Deger("select count(*) from tb_kimlik where tc_kimlikno = '10000000146'"));
        Assert.Equal(0L, s.Deger($"select count(*) from tb_cari_satici where carino = {ikinci.Data().GetProperty("carino").GetInt32()}"));
    }

    [Fact]
    public async Task Statement_pages_by_date_and_lists_a_documents_lines()
    {
        // Rows for 801 are inserted out of date order, and one row belongs to 802. Paging must
        // therefore both sort by date and filter by carino.
        s.Sql(@"insert into vr_cari_ekstre_detay (carino, tarih, tipi, fisno, fis_aciklama, borc, alacak, bakiye) values
                (801, '2026-03-01 00:00:00', 542, 3, 'ucuncu', 30, 0, 60), (801, '2026-01-01 00:00:00', 542, 1, 'birinci', 10, 0, 10),
                (801, '2026-02-01 00:00:00', 542, 2, 'ikinci', 20, 0, 30), (802, '2026-01-15 00:00:00', 542, 9, 'baskasi', 5, 0, 5)");
        // Page 1 with pageSize 2 gives the two earliest rows, and page 2 gives the one remaining
        // row.
        var ilk = (await s.Json("vallavex-m/get-cari-ekstre-liste?carino=801&page=1&pageSize=2")).Data();
        Assert.Equal(new[] { "birinci", "ikinci" }, ilk.EnumerateArray().Select(r => r.GetProperty("fis_aciklama").GetString()));
        var ikinci = (await s.Json("vallavex-m/get-cari-ekstre-liste?carino=801&page=2&pageSize=2")).Data();
        Assert.Equal("ucuncu", ikinci.EnumerateArray().Single().GetProperty("fis_aciklama").GetString());

        // The lines of document 542/81 are inserted with sirano 2 before sirano 1. The detail list
        // must return them in sirano order and leave out document 82.
        s.Sql("insert into vr_stok_ekstre_detay (tipi, fisno, sirano, aciklama, miktar) values (542, 81, 2, 'ikinci satir', 1), (542, 81, 1, 'ilk satir', 2), (542, 82, 1, 'baska fis', 3)");
        var satirlar = (await s.Json("vallavex-m/get-cari-ekstre-detay-liste?tipi=542&fisno=81")).Data();
        Assert.Equal(new[] { "ilk satir", "ikinci satir" }, satirlar.EnumerateArray().Select(r => r.GetProperty("aciklama").GetString()));
    }

    [Fact]
    public async Task Aging_spreads_the_open_debit_over_the_newest_documents()
    {
        // The ledger rows give customer 901 an open debit of 220 - 70 = 150. Three documents share
        // one date and differ only in vade_tarih: fisno 2 (100, latest due), fisno 3 (80) and
        // fisno 1 (40, earliest due).
        s.Sql(@"insert into vr_cari_ekstre_detay (carino, cari_kodu, tarih, borc, alacak, bakiye) values
                (901, 'C901', '2026-01-01 00:00:00', 220, 0, 220), (901, 'C901', '2026-01-02 00:00:00', 0, 70, -70);
                insert into tb_fis_tip (tipi, uzun) values (542, 'Satis Faturasi');
                insert into vr_cari_ekstre_hizli (carino, tipi, fisno, tarih, vade_tarih, borc, alacak) values
                (901, 542, 1, '2026-01-01 00:00:00', '2026-01-10 00:00:00', 40, 0), (901, 542, 2, '2026-01-01 00:00:00', '2026-03-10 00:00:00', 100, 0),
                (901, 542, 3, '2026-01-01 00:00:00', '2026-02-10 00:00:00', 80, 0)");
        var j = await s.Json("vallavex-m/get-cari-yaslandirma?carino=901");
        Assert.True(j.Ok(), j.Mesaj());
        var detay = j.Data().GetProperty("Detay");
        // Taking due dates newest first, fisno 2 absorbs 100 and fisno 3 the remaining 50. Fisno 1
        // gets nothing, so only two rows appear and adet is the string 2.
        Assert.Equal(new[] { 100.0, 50.0 }, detay.EnumerateArray().Select(r => r.Sayi("borc")));
        Assert.Equal(new[] { 2, 3 }, detay.EnumerateArray().Select(r => r.GetProperty("fisno").GetInt32()));
        Assert.Equal("2", j.Data().GetProperty("adet").GetString());

        // Customer 902 has equal debit and credit, so its balance is 0 and aging returns the
        // no-data message.
        s.Sql("insert into vr_cari_ekstre_detay (carino, tarih, borc, alacak, bakiye) values (902, '2026-01-01 00:00:00', 10, 10, 0)");
        var yok = await s.Json("vallavex-m/get-cari-yaslandirma?carino=902");
        Assert.False(yok.Ok());
        Assert.Equal("Cariye ait yaşlandırma bilgisi bulunmamaktadır.", yok.Mesaj());
    }
}
