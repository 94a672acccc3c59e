// Jobs 14-17: integration check, customer statement PDF, document PDFs, downloads.
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

[Collection("sunucu")]
public class BelgeTests
{
    readonly Sunucu s;
    public BelgeTests(Sunucu s) { this.s = s; }

    /// <summary>
    /// Inserts one te_fis_detay row keyed by ettn. A null bagTipi or bagFisno is written as the SQL
    /// literal null, which is how these tests set up a row with no linked ERP document. All values
    /// are spliced into the SQL text, so ettn must not contain a quote.
    /// </summary>
    void MobilFis(string ettn, int tipi, int? bagTipi, int? bagFisno) =>
        s.Sql($"insert into te_fis_detay (tipi, ettn_no, bag_tipi, bag_fisno) values ({tipi}, '{ettn}', {bagTipi?.ToString() ?? "null"}, {bagFisno?.ToString() ?? "null"})");

    /// <summary>
    /// Returns the text layer of a generated PDF by running pdftotext on the path built for ad. The
    /// output argument "-" makes pdftotext write to standard output instead of to a file.
    /// </summary>
    string PdfMetni(string ad)
    {
        var p = Process.Start(new ProcessStartInfo("pdftotext", new[] { s.Pdf(ad), "-" }) { RedirectStandardOutput = true });
        // Standard output is read to the end before waiting for exit. This keeps a large text from
        // filling the pipe and blocking the child while this process waits for it.
        string metin = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // A nonzero exit code, such as for a missing or unreadable file, fails the test here.
        // Otherwise empty text would reach a later Contains check and be misreported.
        Assert.Equal(0, p.ExitCode);
        return metin;
    }

    [Fact]
    public async Task Invoice_check_follows_transfer_integration_and_the_erp_document()
    {
        // Only ERP document 542/1401 exists, so of the rows below only k-tamam links to a real
        // record.
        s.Sql("insert into tb_stok_fis (tipi, fisno, carino) values (542, 1401, 1)");
        // Four cases are covered. k-yok has no row at all, k-bekle has a row without a link,
        // k-tamam links to 542/1401, and k-kayip links to 542/1402, which is never inserted.
        MobilFis("k-bekle", 141, null, null);
        MobilFis("k-tamam", 141, 542, 1401);
        MobilFis("k-kayip", 141, 542, 1402);
        var yok = await s.Json("vallavex-m/kontrol/fatura-kontrol?tipi=141&ettn=k-yok");
        Assert.False(yok.Ok());
        Assert.Contains("sunucuya aktarılmadı", yok.Mesaj());
        var bekle = await s.Json("vallavex-m/kontrol/fatura-kontrol?tipi=141&ettn=k-bekle");
        Assert.False(bekle.Ok());
        Assert.Contains("entegre edilmedi", bekle.Mesaj());
        Assert.True((await s.Json("vallavex-m/kontrol/fatura-kontrol?tipi=141&ettn=k-tamam")).Ok());
        // A link to an ERP number that does not exist gives a fixed not-found message, not the
        // not-integrated one.
        Assert.Equal("Fatura kaydı bulunamadı.", (await s.Json("vallavex-m/kontrol/fatura-kontrol?tipi=141&ettn=k-kayip")).Mesaj());
    }

    [Fact]
    public async Task Dispatch_bank_and_cash_checks_find_their_erp_documents()
    {
        // Each of the three checks gets a record in its own table: tb_stok_fis, tb_banka_fis and
        // tb_kasa_fis. The rows below link to the numbers inserted here.
        s.Sql(@"insert into tb_stok_fis (tipi, fisno, carino) values (502, 1411, 1);
                insert into tb_banka_fis (tipi, fisno, carino) values (266, 1412, 1);
                insert into tb_kasa_fis (tipi, fisno, carino) values (224, 1413, 1)");
        MobilFis("k-irs", 502, 502, 1411);
        MobilFis("k-banka", 266, 266, 1412);
        MobilFis("k-kasa", 224, 224, 1413);
        // k-kasa-yok links to cash number 1419, which has no tb_kasa_fis row, so it gives the
        // not-found case for the cash route.
        MobilFis("k-kasa-yok", 224, 224, 1419);
        Assert.True((await s.Json("vallavex-m/kontrol/irsaliye-kontrol?tipi=502&ettn=k-irs")).Ok());
        Assert.True((await s.Json("vallavex-m/kontrol/banka-kontrol?tipi=266&ettn=k-banka")).Ok());
        Assert.True((await s.Json("vallavex-m/kontrol/kasa-kontrol?tipi=224&ettn=k-kasa")).Ok());
        Assert.Equal("Kasa fiş kaydı bulunamadı.", (await s.Json("vallavex-m/kontrol/kasa-kontrol?tipi=224&ettn=k-kasa-yok")).Mesaj());
    }

    [Fact]
    public async Task Statement_pdf_prints_the_customers_rows()
    {
        // The statement is built from the vr_cari_ekstre_detay rows of customer 1501. Its document
        // number BLG1501 is the text searched for in the PDF.
        s.Sql(@"insert into tb_cari (carino, cari_kodu, cari_unvani) values (1501, 'EKS1501', 'EKSTRE CARISI');
                insert into vr_cari_ekstre_detay (carino, cari_kodu, cari_unvani, tarih, tipi, fisno, belge_no, fis_aciklama, borc, alacak, bakiye)
                values (1501, 'EKS1501', 'EKSTRE CARISI', '2026-02-01 00:00:00', 542, 15, 'BLG1501', 'Satis', 1234.5, 0, 1234.5)");
        // pdfAdi is sent without an extension. The reply names the file with .pdf appended, and
        // that name is what PdfMetni opens.
        var j = await s.Json("vallavex-m/pdf/cari-ekstre?cariKodu=EKS1501&tasarimTip=1&pdfAdi=ekstre1501");
        Assert.True(j.Ok(), j.Mesaj());
        Assert.Equal("ekstre1501.pdf", j.Data().GetProperty("pdf").GetString());
        Assert.Contains("BLG1501", PdfMetni("ekstre1501.pdf"));

        // An unknown customer code must fail with null data and must leave no ekstre1502.pdf on
        // disk.
        var yok = await s.Json("vallavex-m/pdf/cari-ekstre?cariKodu=YOK1501&tasarimTip=1&pdfAdi=ekstre1502");
        Assert.False(yok.Ok());
        Assert.Equal(System.Text.Json.JsonValueKind.Null, yok.Data().ValueKind);
        Assert.False(File.Exists(s.Pdf("ekstre1502.pdf")));
    }

    [Fact]
    public async Task Invoice_pdf_prints_vat_totals_and_dispatch_numbers()
    {
        // Invoice 542/1601 has three lines. Two are at rate 20 with net 200 and 100 and VAT 40 and
        // 20, and one is at rate 10 with net 70 and VAT 7. Dispatch 502/1602 points back to the
        // invoice through bag_tipi and bag_fisno.
        s.Sql(@"insert into tb_cari (carino, cari_kodu, cari_unvani) values (1601, 'FAT1601', 'FATURA CARISI');
                insert into tb_stok_fis (tipi, fisno, carino, kdv_tip, tarih) values (542, 1601, 1601, 0, '2026-02-01 00:00:00');
                insert into tb_stok_fis (tipi, fisno, carino, bag_tipi, bag_fisno, belge_no, tarih) values (502, 1602, 1601, 542, 1601, 'IRS1602', '2026-01-31 00:00:00');
                insert into tb_stok_fisdetay (tipi, fisno, sirano, aciklama, kdv_orn, kdv_tutar, net_tutar, ara_tutar, dr_tip) values
                (542, 1601, 1, 'Kalem', 20, 40, 200, 240, 0), (542, 1601, 2, 'Silgi', 20, 20, 100, 120, 0), (542, 1601, 3, 'Ekmek', 10, 7, 70, 77, 0)");
        MobilFis("p-fat", 141, 542, 1601);
        var j = await s.Json("vallavex-m/pdf/fatura-pdf-olustur?tipi=141&ettn=p-fat");
        Assert.True(j.Ok(), j.Mesaj());
        // The file is named after the ettn. The rate 20 lines total net 200+100 = 300 and VAT
        // 40+20 = 60, while the rate 10 line keeps its own 70 and 7. The linked dispatch's
        // belge_no IRS1602 must also print.
        string metin = PdfMetni("p-fat.pdf");
        Assert.Contains("300", metin);
        Assert.Contains("60", metin);
        Assert.Contains("IRS1602", metin);
    }

    [Fact]
    public async Task Invoice_design_follows_the_e_invoice_and_e_archive_settings()
    {
        // Customer 1701 is flagged e_fatura with senaryo_fat 1, and customer 1702 is flagged
        // e_arsiv. Each gets a one-line invoice.
        s.Sql(@"insert into tb_cari (carino, cari_kodu, e_fatura, senaryo_fat, e_arsiv) values (1701, 'EF1701', 1, 1, 0), (1702, 'EA1702', 0, 0, 1);
                insert into tb_stok_fis (tipi, fisno, carino) values (542, 1701, 1701), (542, 1702, 1702);
                insert into tb_stok_fisdetay (tipi, fisno, sirano, kdv_orn, dr_tip) values (542, 1701, 1, 20, 0), (542, 1702, 1, 20, 0)");
        MobilFis("p-ef", 141, 542, 1701);
        MobilFis("p-ea", 141, 542, 1702);
        // The company row's e_arsiv flag is switched on for this test only. The finally block sets
        // it back so later tests in the shared collection do not see it.
        s.Sql("update tb_firma set e_arsiv = 1 where kodu = 'ornek'", "sistem");
        try
        {
            Assert.True((await s.Json("vallavex-m/pdf/fatura-pdf-olustur?tipi=141&ettn=p-ef")).Ok());
            Assert.Contains("e-Fatura", PdfMetni("p-ef.pdf"));
            // With both the company and customer 1702 flagged, this invoice must fail, and its
            // message must name EARSIVFATURA.
            var ea = await s.Json("vallavex-m/pdf/fatura-pdf-olustur?tipi=141&ettn=p-ea");
            Assert.False(ea.Ok());
            Assert.Contains("EARSIVFATURA", ea.Mesaj());
        }
        finally
        {
            s.Sql("update tb_firma set e_arsiv = 0 where kodu = 'ornek'", "sistem");
        }
    }

    [Fact]
    public async Task Dispatch_bank_and_cash_pdfs_are_written()
    {
        // One customer owns a dispatch with one line, a bank record and a cash record. Each has
        // its own belge_no, which the matching PDF must contain.
        s.Sql(@"insert into tb_cari (carino, cari_kodu, cari_unvani) values (1801, 'IRS1801', 'IRSALIYE CARISI');
                insert into tb_stok_fis (tipi, fisno, carino, belge_no) values (502, 1801, 1801, 'IRB1801');
                insert into tb_stok_fisdetay (tipi, fisno, sirano, aciklama, miktar) values (502, 1801, 1, 'Un', 5);
                insert into tb_banka_fis (tipi, fisno, carino, belge_no, borc) values (266, 1802, 1801, 'BNK1802', 75);
                insert into tb_kasa_fis (tipi, fisno, carino, belge_no, borc) values (225, 1803, 1801, 'KAS1803', 25)");
        MobilFis("p-irs", 502, 502, 1801);
        MobilFis("p-bnk", 266, 266, 1802);
        MobilFis("p-kas", 225, 225, 1803);
        // Each tuple gives the route prefix, the type, the ettn the row was saved under, and the
        // text expected in the PDF. The PDF file is named after the ettn.
        foreach (var (yol, tipi, ettn, metin) in new[] { ("irsaliye", 502, "p-irs", "IRB1801"), ("banka", 266, "p-bnk", "BNK1802"), ("kasa", 225, "p-kas", "KAS1803") })
        {
            var j = await s.Json($"vallavex-m/pdf/{yol}-pdf-olustur?tipi={tipi}&ettn={ettn}");
            // The route name is put in front of the message, so a failure shows which of the three
            // documents broke.
            Assert.True(j.Ok(), yol + ": " + j.Mesaj());
            Assert.Contains(metin, PdfMetni(ettn + ".pdf"));
        }
    }

    [Fact]
    public async Task Downloads_return_the_file_or_404()
    {
        // The folder is taken from the path built for x and created first, because WriteAllText
        // does not create missing directories.
        Directory.CreateDirectory(Path.GetDirectoryName(s.Pdf("x")));
        // The content only needs a few bytes, since the download is checked for its headers and is
        // not parsed as a PDF.
        File.WriteAllText(s.Pdf("indir.pdf"), "%PDF-1.4 indir");
        var pdf = await s.Istek("vallavex-m/pdf/pdf-goruntule?pdfAdi=indir.pdf");
        Assert.Equal("application/pdf", pdf.Content.Headers.ContentType.MediaType);
        Assert.Equal("indir.pdf", pdf.Content.Headers.ContentDisposition.FileName);
        // A name with no file behind it returns 404 rather than an empty body.
        Assert.Equal(HttpStatusCode.NotFound, (await s.Istek("vallavex-m/pdf/pdf-goruntule?pdfAdi=yok.pdf")).StatusCode);

        // Design files are read from the ornek folder under src/bin/tasarim beneath Sunucu.Kok, so
        // the test writes one there before asking for it.
        string tasarim = Path.Combine(Sunucu.Kok, "src", "bin", "tasarim", "ornek");
        Directory.CreateDirectory(tasarim);
        File.WriteAllText(Path.Combine(tasarim, "indir.frx"), "<Report/>");
        // The body comes back exactly as written, with no transformation of the file.
        Assert.Equal("<Report/>", await (await s.Istek("vallavex-m/pdf/tasarim-goruntule?tasarimAdi=indir.frx")).Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, (await s.Istek("vallavex-m/pdf/tasarim-goruntule?tasarimAdi=yok.frx")).StatusCode);
    }
}
