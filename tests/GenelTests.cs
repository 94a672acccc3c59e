// Jobs 1-3: updater launch, connection check, definition lists.
using System.Linq;
using System.Threading.Tasks;
using Xunit;

[Collection("sunucu")]
public class GenelTests
{
    readonly Sunucu s;
    public GenelTests(Sunucu s) { this.s = s; }

    [Fact]
    public async Task Update_without_updater_says_not_found()
    {
        // With no updater file present, the reply still passes the Ok check and carries the
        // not-found message.
        var j = await s.Json("update");
        Assert.True(j.Ok());
        Assert.Equal("Güncelleme Dosyası Bulunamadı.", j.Mesaj());
    }

    [Fact]
    public async Task Control_succeeds_for_the_company_and_a_missing_or_pos_database_fails()
    {
        // User 7 gets a tb_param row so the control calls below can send kno 7.
        s.Sql("insert into tb_param (kullanicino, saticino) values (7, 3)");
        // Both routes are checked the same way. The default company passes, an unknown company
        // name in data fails with that name in the message, and data sistem fails.
        foreach (var yol in new[] { "vallavex-m/control", "yonetici/control" })
        {
            Assert.True((await s.Json(yol, kno: "7")).Ok());
            var hata = await s.Json(yol, data: "yok_firma", kno: "7");
            Assert.False(hata.Ok());
            Assert.Contains("yok_firma", hata.Mesaj());
            Assert.False((await s.Json(yol, data: "sistem")).Ok());
        }
        // Pos 61 gets a connection string to a catalog named pos_yok. get-banka with posno 61 must
        // fail and name that catalog in its message.
        s.Sql("insert into tb_pos (posno, baglanti) values (61, 'Data Source=127.0.0.1,14330;Initial Catalog=pos_yok;User ID=sa;Password=x;')");
        var pos = await s.Json("vallavex-m/get-banka", posno: "61");
        Assert.False(pos.Ok());
        Assert.Contains("pos_yok", pos.Mesaj());
    }

    [Fact]
    public async Task Definition_lists_return_the_rows_of_their_tables()
    {
        // Each tuple names a list route, an insert that puts the marker tanim_testi into that
        // route's table, and a db value. The db value is sistem for users and ornek for every
        // other list.
        var tablolar = new (string yol, string sql, string db)[]
        {
            ("get-kullanici", "insert into tb_kullanici (kullanicino, kullanici_adi) values (31, 'tanim_testi')", "sistem"),
            ("get-possonbelge", "insert into tb_sonbelge (posno, tipi, belge_seri, belge_no) values (1, 761, 'tanim_testi', '5')", "ornek"),
            ("get-posseri", "insert into tb_pos_seri (posno, tipi, seri_kodu) values (1, 761, 'tanim_testi')", "ornek"),
            ("get-banka", "insert into tb_banka (bankano, banka_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-adres", "insert into te_adres_g (tipi, refno, adi) values (21, 31, 'tanim_testi')", "ornek"),
            ("get-birim", "insert into tb_birim (birimno, birim_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-depo", "insert into tb_depo (depono, depo_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-kasa", "insert into tb_kasa (kasano, kasa_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-parametre", "insert into tb_parametre (parametre, deger) values ('p31', 'tanim_testi')", "ornek"),
            ("get-param", "insert into tb_param (kullanicino, islem_kod) values (31, 'tanim_testi')", "ornek"),
            ("get-pos", "insert into tb_pos (posno, pos_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-fiyat", "insert into tb_fiyat (fiyatno, fiyat_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-satici", "insert into tb_satici (saticino, satici_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-satici-grup", "insert into tb_satici_grup (grupno, grup_adi) values (31, 'tanim_testi')", "ornek"),
            ("get-tanim", "insert into tb_tanim (reftip, refkodu, tanim) values (31, 'T31', 'tanim_testi')", "ornek"),
            ("get-kisim", "insert into tb_kisim (kisimno, kisim_adi) values (31, 'tanim_testi')", "ornek"),
        };
        // The marker only has to appear somewhere in the returned data, so rows left by other
        // tests do not affect the check.
        foreach (var t in tablolar)
        {
            s.Sql(t.sql, t.db);
            var j = await s.Json("vallavex-m/" + t.yol);
            Assert.True(j.Ok(), t.yol);
            Assert.Contains("tanim_testi", j.Data().GetRawText());
        }
    }

    [Fact]
    public async Task Definition_filters_keep_only_the_rows_the_code_names()
    {
        // Only mno 100 may show. mno 101 is visible but still excluded by the route, mno 460 has
        // goster 0, and mno 540 belongs to firmano 2.
        s.Sql("insert into tb_menu (firmano, mno, menu_adi, goster) values (1, 100, 'gorunen', 1), (1, 101, 'listede_yok', 1), (1, 460, 'gizli', 0), (2, 540, 'baska_firma', 1)", "sistem");
        var menu = (await s.Json("vallavex-m/get-kullanici-menu")).Data().GetRawText();
        Assert.Contains("gorunen", menu);
        Assert.DoesNotContain("listede_yok", menu);
        Assert.DoesNotContain("gizli", menu);
        Assert.DoesNotContain("baska_firma", menu);

        s.Sql("insert into tb_tanim (reftip, refkodu, tanim) values (41, 'A', 'tip41'), (42, 'B', 'tip42'), (43, 'C', 'tip43')");
        // tipi is a comma list. The non-numeric x yields nothing and 42 is not asked for, so only
        // reftip 41 and 43 come back.
        var tanim = (await s.Json("vallavex-m/get-tanim?tipi=41,x,43")).Data();
        var tipler = tanim.EnumerateArray().Select(r => r.GetProperty("reftip").GetInt32()).Distinct().OrderBy(x => x);
        Assert.Equal(new[] { 41, 43 }, tipler);
    }
}
