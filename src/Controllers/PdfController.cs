/*
 * Renders FastReport .frx templates into PDF files under bin\pdf in the application base
 * directory, and serves those PDFs or the raw template files back as downloads. Each generating
 * endpoint calls Load(Request) and connects to the company database named by the request. It then
 * fills a DataSet whose table names the template binds to, registers that DataSet, prepares the
 * report and exports it with the same PDF settings. The invoice, waybill, bank and cash endpoints
 * first resolve a stored document through GetFis and pick a template file name from the document
 * type and the account's flags. They return ettn plus .pdf as the file name, which the client then
 * fetches through pdf-goruntule.
 */
using FastReport;
using PetekKernel;
using PetekKernel.Fonksiyon;
using PetekKernel.PetekRapor;
using ellefen.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using FisTip = PetekKernel.FisTip;

namespace ellefen.Controllers
{
    /// <summary>
    /// Every action route below is appended to this prefix, so the generate and download endpoints
    /// share one base path.
    /// </summary>
    [RoutePrefix("vallavex-m/pdf")]
    public class PdfController : BaseVallavexController
    {
        /// <summary>
        /// Builds an account statement PDF for cariKodu from the template chosen by tasarimTip and
        /// saves it as pdfAdi plus .pdf. On success the result data holds only that file name.
        /// </summary>
        [Route("cari-ekstre"), HttpGet]
        public MobileResult CariEkstreOlustur(string cariKodu, int tasarimTip, string pdfAdi)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                string dataName = GetDataName(Request);
                Sirket sen = WsBaglanFirma(dataName, 1);
                DataTableM tbE = new DataTableM(sen);
                // This parameterized lookup only gates the work below through KayitVar; none of
                // the account row's values are read afterwards.
                tbE.cmdSQL = "SELECT * FROM tb_cari WHERE cari_kodu= @cari_kodu";
                tbE.Getir("@cari_kodu", cariKodu);
                // The relative template path for the design type is prefixed with the company's
                // AnaDizin, so each company resolves its own template copy.
                string frxAdi = ConvertF.GetFrxYol((TasarimTip)tasarimTip);
                frxAdi = sen.AnaDizin + frxAdi;

                // Work proceeds only when the account exists and no segment of pdfAdi, split on
                // either slash, is exactly "..". A null pdfAdi makes the ?. chain yield null, and
                // null != true holds, so it passes. For example "a/../b" is rejected, while "a..b"
                // is a single segment and passes.
                if (!string.IsNullOrEmpty(frxAdi) && tbE.KayitVar && pdfAdi?.Split('\\', '/').Contains("..") != true)
                {
                    FastReport.Report fxRapor = new FastReport.Report();
                    DataSet dRapor = new DataSet();
                    // A single condition named txtCari is built for cariKodu as text with
                    // DegerIsle.Esit. Its GetAna, GetWhere and KosulParams feed every query below,
                    // so they all filter by the same account.
                    GetKosul kosul = new PetekKernel.PetekRapor.GetKosul("txtCari", new Kosul(cariKodu, DegerIsle.Esit, DegerTip.Metin, DegerYon.Sonuna));
                    fxRapor.Load(frxAdi);
                    // dtKadi comes from the loaded template's ScriptText. The value "CariAnaliz"
                    // picks the monthly analysis branch below; any other value falls to the
                    // default statement branch.
                    string dtKadi = fn.BilgiAra(fxRapor.ScriptText, '@');
                    // The header table "sql0_" holds one row with subeno, which is inlined from
                    // P.AktifSube, and firma_tanim, which is passed as a parameter, followed by
                    // the text from kosul.GetAna(). A null FirmaTanim is sent as empty text.
                    sen.cmd.CommandText = "SELECT (" + P.AktifSube.ToString() + ")subeno,(@firma_tanim)firma_tanim" + kosul.GetAna();
                    sen.cmd.Parameters.AddWithValue("@firma_tanim", P.FirmaTanim ?? "");
                    sen.dap.Fill(dRapor, "sql0_");
                    // For the two listed EYazilim values, movements are read straight from the
                    // CLFLINE/CLCARD tables, using the prefixes returned by sen.Lg, instead of
                    // from the vr_cari_ekstre_detay view. The template then only receives a "cari"
                    // table.
                    if (P.EFirma == EYazilim.Wings || P.EFirma == EYazilim.WingsDeneme)
                    {
                        // TRCODE is mapped to a short label through CASE and cut to 20 characters.
                        // SIGN 0 counts AMOUNT as debit, and any other SIGN counts it as credit
                        // with a negated bakiye. For example SIGN 1 with AMOUNT 250 gives borc 0,
                        // alacak 250 and bakiye -250. Rows are ordered by DATE_.
                        sen.cmd.CommandText = "SELECT (CLIENTREF)carino, (CODE)cari_kodu,(DEFINITION_)cari_unvani, \nLEFT(case TRCODE \nwhen 1 then'NAK.TAH.' \nwhen 2 then'NAK.ODM' \nwhen 3 then'BRC.DKNT' \nwhen 4 then'ALC.DKNT' \nwhen 5 then'VRM.ISLM' \nwhen 6 then'KURFARK' \nwhen 12 then'OZL.ISLM' \nwhen 14 then'ACLS.FIS' \nwhen 20 then'GLN.HVL' \nwhen 21 then'GON.HVL' \nwhen 31 then'MAL.ALS' \nwhen 32 then'PER.STS.ID.FAT' \nwhen 33 then'TOP.STS.ID.FAT' \nwhen 34 then'ALN.HIZ.FAT' \nwhen 35 then'ALN.PRF.FAT' \nwhen 36 then'ALN.IAD.FAT' \nwhen 37 then'PER.STS.FAT' \nwhen 38 then'TOP.STS.FAT' \nwhen 39 then'VRL.HIZ.FAT' \nwhen 40 then'VRL.PRF.FAT' \nwhen 41 then'VRL.VDF.FAT' \nwhen 42 then'ALN.VDF.FAT' \nwhen 43 then'ALN.FYF.FAT' \nwhen 44 then'VRL.FYF.FAT' \nwhen 56 then'MUST.MAKB' \nwhen 61 then'CEK.GRS.' \nwhen 62 then'SNT.GRS.' \nwhen 63 then'CEK.CKS.CR.' \nwhen 64 then'SNT.CKS.CR.' \nwhen 70 then'KKART ODM.' END, 20)fis_aciklama,  \n(DATE_)tarih,(TRCODE)tipi,(D.SOURCEFREF)fisno,LEFT(LINEEXP, 50)aciklama,LEFT(dbo.fn_trk(TRANNO), 16)belge_no,(case SIGN when 0 then AMOUNT else 0 end)borc,(case SIGN when 0 then 0 else AMOUNT end)alacak,(case SIGN when 0 then AMOUNT else AMOUNT * (-1)end)bakiye,('')bakiye_tip \nFROM " + PetekKernel.PetekRapor.sen.Lg(true) + "CLFLINE D with(nolock) \nINNER JOIN " + PetekKernel.PetekRapor.sen.Lg(false) + "CLCARD C with(nolock) ON D.CLIENTREF = C.LOGICALREF \nWHERE CODE= @cari_kodu \nORDER BY DATE_";
                        // Parameters are never cleared between the Fill calls on the shared
                        // sen.cmd, so @firma_tanim stays in the collection next to @cari_kodu
                        // until the Clear after the branches.
                        sen.cmd.Parameters.AddWithValue("@cari_kodu", cariKodu);
                        sen.dap.Fill(dRapor, "cari");
                    }
                    else if (dtKadi == "CariAnaliz")
                    {
                        // The where text and its parameters are built once and reused by both
                        // queries in this branch. Adding KosulParams a second time would put
                        // duplicate parameter names on the command.
                        string where = kosul.GetWhere(true, "txtCari");
                        sen.cmd.Parameters.AddRange(kosul.KosulParams.ToArray());
                        // Rows are grouped by account and by month(tarih) only. Movements from the
                        // same month of different years therefore share one ay value and are
                        // summed together.
                        sen.cmd.CommandText = "SELECT carino,cari_kodu,cari_unvani, month(tarih)ay, sum(borc)borc,sum(alacak)alacak,(sum(borc)-sum(alacak))bakiye \nFROM vr_cari_ekstre_detay c WHERE 0=0 " + where + "\nGROUP BY carino,cari_kodu,cari_unvani,month(tarih)";
                        sen.dap.Fill(dRapor, "cari");
                        // The detail rows carry the same ay value, so the template can line them
                        // up under the monthly totals. They are ordered by tarih and then fisno.
                        sen.cmd.CommandText = "SELECT *, month(tarih)ay FROM vr_cari_ekstre_detay WHERE 0=0 " + where + " ORDER BY tarih, fisno";
                        sen.dap.Fill(dRapor, "detay");
                    }
                    else
                    {
                        string where = kosul.GetWhere(true, "txtCari");
                        sen.cmd.Parameters.AddRange(kosul.KosulParams.ToArray());
                        // In the "cari" table, rows whose tipi equals TarihForm.Devir are
                        // relabelled with the FisTip.CariDevirMik code in tipix and use belge_no
                        // as fisnox; every other row keeps tipi and fisno. This query filters with
                        // GetWhere(false), while the stock and cheque queries reuse the where text
                        // built with txtCari.
                        sen.cmd.CommandText = "SELECT *, (0)devir,  convert(smallint, case when tipi=" + ((int)TarihForm.Devir).ToString() + " then " + ((int)FisTip.CariDevirMik).ToString() + " else tipi end)tipix, convert(int, case when tipi=" + ((int)TarihForm.Devir).ToString() + " then belge_no else fisno end)fisnox \nFROM vr_cari_ekstre_detay c WHERE 0=0 " + kosul.GetWhere(false);
                        sen.dap.Fill(dRapor, "cari");
                        // The "stok", "cek" and "parcali" tables reuse the same where text and the
                        // parameters already on the command, so all three are limited to the same
                        // account.
                        sen.cmd.CommandText = "SELECT * FROM vr_stok_ekstre_detay WHERE 0=0 " + where;
                        sen.dap.Fill(dRapor, "stok");
                        sen.cmd.CommandText = "SELECT * FROM vr_ceksnt_fisdetay WHERE 0=0 " + where;
                        sen.dap.Fill(dRapor, "cek");
                        sen.cmd.CommandText = "SELECT * FROM vr_ceksnt_parcali WHERE 0=0 " + where;
                        sen.dap.Fill(dRapor, "parcali");
                    }
                    // The shared command keeps its parameters across calls, so they are cleared
                    // here before the connection object is used again.
                    sen.cmd.Parameters.Clear();
                    // Sort overrides from the .txt file beside the template have to be applied
                    // before RegisterData and Prepare so the prepared pages reflect them.
                    SiraAyarla(fxRapor, frxAdi);
                    fxRapor.RegisterData(dRapor);
                    fxRapor.Prepare();
                    FastReport.Export.Pdf.PDFExport pdfexport = new FastReport.Export.Pdf.PDFExport();
                    pdfexport.ShowProgress = false;
                    pdfexport.Compressed = true;
                    pdfexport.AllowPrint = true;
                    pdfexport.EmbeddingFonts = true;
                    // The output goes under bin\pdf with .pdf appended to pdfAdi. pdf-goruntule
                    // reads the file back from this same folder.
                    string pdfPath = AppDomain.CurrentDomain.BaseDirectory + "bin\\pdf\\" + pdfAdi + ".pdf";
                    fxRapor.Export(pdfexport, pdfPath);

                    MR.IsSuccess = true;
                    MR.Data = new { pdf = pdfAdi + ".pdf" };
                }
                else
                {
                    MR.IsSuccess = false;
                    // When the account exists, the failure is reported as an invalid PDF name;
                    // this message also covers the case where the template path is empty.
                    MR.Message = tbE.KayitVar ? "Geçersiz pdf adı." : "Cari kaydı bulunamadı.";
                }
            }
            catch (Exception x)
            {
                MR.IsSuccess = false;
                // The message is appended with += and carries the exception message followed by
                // its stack trace.
                MR.Message += x.Message + System.Environment.NewLine + x.StackTrace;
            }

            return MR;
        }

        /// <summary>
        /// Returns a file from bin\pdf as an application/pdf attachment. pdfAdi must already
        /// include the .pdf extension, because nothing is appended here, unlike the generating
        /// endpoints. Any ".." path segment or a missing file produces 404.
        /// </summary>
        [Route("pdf-goruntule"), HttpGet]
        public HttpResponseMessage DownloadPdf(string pdfAdi)
        {
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "bin\\pdf\\" + pdfAdi;

            // The path is split on both slash kinds, so a ".." segment written with either
            // separator is rejected before File.Exists runs.
            if (string.IsNullOrEmpty(filePath) || filePath.Split('\\', '/').Contains("..") || !File.Exists(filePath))
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The whole file is read into memory and sent as a single byte array.
            byte[] fileBytes = File.ReadAllBytes(filePath);

            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new ByteArrayContent(fileBytes);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/pdf");
            // The attachment name is the last path segment, so the client sees the bare file name
            // rather than the server folder.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(filePath)
            };

            return response;
        }

        /// <summary>
        /// Serves a raw template file from bin\tasarim\&lt;dataName&gt;\ as an octet-stream
        /// attachment, so each company name in the request selects its own template folder.
        /// </summary>
        [Route("tasarim-goruntule"), HttpGet]
        public HttpResponseMessage DownloadFrx(string tasarimAdi)
        {
            string dataName = GetDataName(Request);
            string filePath = AppDomain.CurrentDomain.BaseDirectory + "bin\\tasarim\\" + dataName + "\\" + tasarimAdi;

            // An empty dataName is rejected with 404 as well, since the path would otherwise point
            // straight at the tasarim folder.
            if (string.IsNullOrEmpty(dataName) || string.IsNullOrEmpty(filePath) || filePath.Split('\\', '/').Contains("..") || !File.Exists(filePath))
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            byte[] fileBytes = File.ReadAllBytes(filePath);

            HttpResponseMessage response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new ByteArrayContent(fileBytes);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(filePath)
            };

            return response;
        }

        /// <summary>
        /// Produces an invoice PDF named ettn.pdf for the stored document found through tipi and
        /// ettn, then returns that name or a failure message.
        /// </summary>
        [Route("fatura-pdf-olustur"), HttpGet]
        public MobileResult FaturaPdfOlustur(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                // GetFis sets MR through ref. Only when it reports success are te_F's bag_tipi and
                // bag_fisno used to locate the linked invoice.
                te_fis_detay te_F = GetFis(ref MR, tipi, ettn, "Fatura");
                if (MR.IsSuccess)
                {
                    string dataName = GetDataName(Request);
                    Sirket sen = WsBaglanFirma(dataName, 1);
                    int fisno = Convert.ToInt32(te_F.bag_fisno);
                    int fTip = Convert.ToInt32(te_F.bag_tipi);
                    // Getir returns the FaturaTb itself, so the header lookup and the KayitVar
                    // check work on the same object.
                    FaturaTb fBaslik = new FaturaTb(sen).Getir((FisTip)fTip, fisno);
                    if (fBaslik.KayitVar)
                    {
                        FisKey fKey = new FisKey { tipi = (FisTip)fTip, yeni = false, fisno = fisno };
                        CariTb CKart = new CariTb(sen);
                        // The account number is taken from the first header row and then used to
                        // load the account card that drives the template choice.
                        int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
                        CKart.Getir(carino);
                        string frxAdi = "";
                        // Templates are picked in tiers. With P.EArsivVar set, an account with
                        // EFatura set and SenaryoFat of at least 1 gets the e-invoice names.
                        // Otherwise an account whose EArsiv is Hayir gets the e-archive names, and
                        // any other account gets an error. Without P.EArsivVar the plain names are
                        // used.
                        if (P.EArsivVar == EH.Evet)
                        {
                            // For example, an account with EFatura set but SenaryoFat 0 fails this
                            // test and is judged by its EArsiv value instead.
                            if (CKart[0].EFatura == (int)EH.Evet && CKart[0].SenaryoFat >= 1)
                            {
                                if (fKey.tipi == FisTip.AlisFaturasi)
                                    frxAdi = "Alış Faturası.frx";
                                else if (fKey.tipi == FisTip.SatisFaturasi)
                                    frxAdi = "Satış Faturası EFatura.frx";
                                else if (fKey.tipi == FisTip.AlisIadeFaturasi)
                                    frxAdi = "Alış İade EFatura.frx";
                                else if (fKey.tipi == FisTip.SatisIadeFaturasi)
                                    frxAdi = "Satış İade Faturası.frx";

                                // MR is passed in and replaced by the returned object, which
                                // FaturaPdf marks successful and gives the PDF name.
                                MR = FaturaPdf(sen, fBaslik, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                            }
                            else if (CKart[0].EArsiv == (short)EH.Hayir)
                            {
                                if (fKey.tipi == FisTip.AlisFaturasi)
                                    frxAdi = "Alış Faturası.frx";
                                else if (fKey.tipi == FisTip.SatisFaturasi)
                                    frxAdi = "Satış Faturası EArşiv.frx";
                                else if (fKey.tipi == FisTip.AlisIadeFaturasi)
                                    frxAdi = "Alış İade EArşiv.frx";
                                else if (fKey.tipi == FisTip.SatisIadeFaturasi)
                                    frxAdi = "Satış İade Faturası.frx";

                                MR = FaturaPdf(sen, fBaslik, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                            }
                            else
                            {
                                // No PDF is written in this case; the message points the user to
                                // the account setting that must be changed before the invoice can
                                // be rendered.
                                MR.IsSuccess = false;
                                MR.Message = "Fatura pdf dosyasını oluşturulabilmesi için Vallavex > Cari > Cari Tanıtımı > EDevlet > " +
                                             "EArsiv Şeklini EARSIVFATURA olarak geçerli cariyi güncelleyiniz";
                            }
                        }
                        else
                        {
                            // Without the archive feature, the plain template for each of the four
                            // invoice types is used, whatever the account's electronic flags are.
                            if (fKey.tipi == FisTip.AlisFaturasi)
                                frxAdi = "Alış Faturası.frx";
                            else if (fKey.tipi == FisTip.SatisFaturasi)
                                frxAdi = "Satış Faturası.frx";
                            else if (fKey.tipi == FisTip.AlisIadeFaturasi)
                                frxAdi = "Alış İade Faturası.frx";
                            else if (fKey.tipi == FisTip.SatisIadeFaturasi)
                                frxAdi = "Satış İade Faturası.frx";

                            MR = FaturaPdf(sen, fBaslik, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                        }
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Fiş kaydı bulunamadı.";
                    }
                }
            }
            catch (Exception ex) { ExFill(ex, MR); }

            return MR;
        }

        /// <summary>
        /// Same flow as the invoice endpoint, applied to waybills. There are only two tiers here,
        /// e-waybill templates or plain ones, and no account setting causes an error.
        /// </summary>
        [Route("irsaliye-pdf-olustur"), HttpGet]
        public MobileResult IrsaliyePdfOlustur(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                te_fis_detay te_F = GetFis(ref MR, tipi, ettn, "İrsaliye");
                if (MR.IsSuccess)
                {
                    string dataName = GetDataName(Request);
                    Sirket sen = WsBaglanFirma(dataName, 1);
                    int fisno = Convert.ToInt32(te_F.bag_fisno);
                    int fTip = Convert.ToInt32(te_F.bag_tipi);
                    // The key is built before the lookup because IrsaliyeTb.Getir and
                    // IrsaliyeDetayTb both take a FisKey, whereas FaturaTb takes the type and
                    // number separately.
                    FisKey fKey = new FisKey { tipi = (FisTip)fTip, yeni = false, fisno = fisno };
                    IrsaliyeTb fBaslik = new IrsaliyeTb(sen);
                    fBaslik.Getir(fKey);
                    if (fBaslik.KayitVar)
                    {
                        CariTb CKart = new CariTb(sen);
                        int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
                        CKart.Getir(carino);
                        string frxAdi = "";
                        if (P.EArsivVar == EH.Evet)
                        {
                            // The e-waybill templates require both EIrsaliye set and SenaryoIrs of
                            // at least 1. Failing either test falls back to the plain templates.
                            if (CKart[0].EIrsaliye == (short)EH.Evet && CKart[0].SenaryoIrs >= 1)
                            {
                                if (fKey.tipi == FisTip.AlisIrsaliyesi)
                                    frxAdi = "Alış İrsaliye.frx";
                                else if (fKey.tipi == FisTip.SatisIrsaliyesi)
                                    frxAdi = "Satış Eİrsaliye.frx";
                                else if (fKey.tipi == FisTip.AlisIadeIrsaliyesi)
                                    frxAdi = "Alış İade Eİrsaliye.frx";
                                else if (fKey.tipi == FisTip.SatisIadeIrsaliyesi)
                                    frxAdi = "Satış İade İrsaliye.frx";

                                MR = IrsaliyePdf(sen, fBaslik, fKey, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                            }
                            else
                            {
                                // This fallback uses the same plain names as the branch without
                                // the archive feature.
                                if (fKey.tipi == FisTip.AlisIrsaliyesi)
                                    frxAdi = "Alış İrsaliye.frx";
                                else if (fKey.tipi == FisTip.SatisIrsaliyesi)
                                    frxAdi = "Satış İrsaliye.frx";
                                else if (fKey.tipi == FisTip.AlisIadeIrsaliyesi)
                                    frxAdi = "Alış İade İrsaliye.frx";
                                else if (fKey.tipi == FisTip.SatisIadeIrsaliyesi)
                                    frxAdi = "Satış İade İrsaliye.frx";

                                MR = IrsaliyePdf(sen, fBaslik, fKey, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                            }
                        }
                        else
                        {
                            if (fKey.tipi == FisTip.AlisIrsaliyesi)
                                frxAdi = "Alış İrsaliye.frx";
                            else if (fKey.tipi == FisTip.SatisIrsaliyesi)
                                frxAdi = "Satış İrsaliye.frx";
                            else if (fKey.tipi == FisTip.AlisIadeIrsaliyesi)
                                frxAdi = "Alış İade İrsaliye.frx";
                            else if (fKey.tipi == FisTip.SatisIadeIrsaliyesi)
                                frxAdi = "Satış İade İrsaliye.frx";

                            MR = IrsaliyePdf(sen, fBaslik, fKey, CKart, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                        }
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "İrsaliye kaydı bulunamadı.";
                    }
                }
            }
            catch (Exception ex) { ExFill(ex, MR); }

            return MR;
        }

        /// <summary>
        /// Produces a bank receipt PDF. Only the tahsilat and credit card payment types have a
        /// template, and no account data reaches the report.
        /// </summary>
        [Route("banka-pdf-olustur"), HttpGet]
        public MobileResult BankaPdfOlustur(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                te_fis_detay te_F = GetFis(ref MR, tipi, ettn, "Banka fiş");
                if (MR.IsSuccess)
                {
                    string dataName = GetDataName(Request);
                    Sirket sen = WsBaglanFirma(dataName, 1);
                    int fisno = Convert.ToInt32(te_F.bag_fisno);
                    int fTip = Convert.ToInt32(te_F.bag_tipi);
                    FisKey fKey = new FisKey { tipi = (FisTip)fTip, yeni = false, fisno = fisno };
                    BankaFisTb fBaslik = new BankaFisTb(sen, fKey);
                    fBaslik.Getir(fKey);
                    if (fBaslik.KayitVar)
                    {
                        CariTb CKart = new CariTb(sen);
                        int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
                        string frxAdi = "";
                        // Any other bank document type leaves frxAdi empty.
                        if (fKey.tipi == FisTip.BankaTahsilatFisi)
                            frxAdi = "Banka Pos Tahsilat-Tekli.frx";
                        else if (fKey.tipi == FisTip.BankaKKartiOdemeFis)
                            frxAdi = "Banka Kredi Kartı Ödeme-Tekli.frx";

                        // BankaPdf only receives the header table, which it registers as both
                        // "fis" and "detay".
                        MR = BankaPdf(sen, fBaslik, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Banka kaydı bulunamadı.";
                    }
                }
            }
            catch (Exception ex) { ExFill(ex, MR); }

            return MR;
        }

        /// <summary>
        /// Produces a cash receipt PDF, mirroring the bank endpoint with the cash collection and
        /// payment templates.
        /// </summary>
        [Route("kasa-pdf-olustur"), HttpGet]
        public MobileResult KasaPdfOlustur(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                te_fis_detay te_F = GetFis(ref MR, tipi, ettn, "Kasa fiş");
                if (MR.IsSuccess)
                {
                    string dataName = GetDataName(Request);
                    Sirket sen = WsBaglanFirma(dataName, 1);
                    int fisno = Convert.ToInt32(te_F.bag_fisno);
                    int fTip = Convert.ToInt32(te_F.bag_tipi);
                    FisKey fKey = new FisKey { tipi = (FisTip)fTip, yeni = false, fisno = fisno };
                    KasaFisTb fBaslik = new KasaFisTb(sen, fKey);
                    fBaslik.Getir(fKey);
                    if (fBaslik.KayitVar)
                    {
                        CariTb CKart = new CariTb(sen);
                        int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
                        string frxAdi = "";
                        // Any other cash document type leaves frxAdi empty.
                        if (fKey.tipi == FisTip.KasaTahsilatFisi)
                            frxAdi = "Kasa Tahsilat Toplu-Tekli.frx";
                        else if (fKey.tipi == FisTip.KasaOdemeFisi)
                            frxAdi = "Kasa Ödeme Toplu-Tekli.frx";

                        MR = KasaPdf(sen, fBaslik, fKey.tipi, fKey.fisno, ettn, frxAdi, MR);
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Kasa kaydı bulunamadı.";
                    }
                }
            }
            catch (Exception ex) { ExFill(ex, MR); }

            return MR;
        }

        /// <summary>
        /// Replaces the data band's sort with the list stored in a .txt file that sits beside the
        /// template, for example "x.frx" reads "x.txt". It returns without change when the list is
        /// missing or empty, when the report has no pages, or when the first page has no bands.
        /// </summary>
        private void SiraAyarla(FastReport.Report fxRapor, string rprAdi)
        {
            MSiraList sList = new MSiraList().GetList(rprAdi.Replace(".frx", ".txt"), true);
            if (sList == null || sList.Count < 1) return;
            if (fxRapor.Pages.Count < 1) return;
            ReportPage page_0 = ((ReportPage)fxRapor.Pages[0]);
            if (page_0.Bands.Count < 1) return;
            // If the first band is a group header, the loop walks down to the innermost nested
            // group, and that group's Data band is the one sorted.
            GroupHeaderBand bnd = page_0.Bands[0] as GroupHeaderBand;
            while (bnd != null && bnd.NestedGroup != null) bnd = bnd.NestedGroup;
            // When the first band is not a group header it is cast to DataBand. If it is any other
            // band type, the cast throws, and the calling endpoint's catch reports the error.
            DataBand bnd2 = (bnd != null) ? bnd.Data : (DataBand)page_0.Bands[0];

            // The sort is applied only when the stored page and band names match the template, so
            // a list written for another layout is ignored.
            if (sList.page != page_0.Name || sList.band != bnd2.Name)
                return;

            // Sorts defined in the template are dropped and replaced entirely by the list entries,
            // in list order.
            bnd2.Sort.Clear();
            foreach (MSira mSir in sList)
            {
                Sort sort = new FastReport.Sort("[" + bnd2.DataSource.Name + "." + mSir.alan + "]");
                // For example, an entry with alan "tarih" and sec 2 on data source "cari" adds a
                // descending sort on "[cari.tarih]". Any sec value other than 2 sorts ascending.
                sort.Descending = mSir.sec == 2;
                bnd2.Sort.Add(sort);
            }
        }

        /// <summary>
        /// Prepares the report with Prepare(false) and exports it with the same PDF options as the
        /// statement endpoint. pdfAdi must already carry the .pdf extension here.
        /// </summary>
        private void CreatePdf(FastReport.Report fxRapor, string pdfAdi)
        {
            fxRapor.Prepare(false);
            FastReport.Export.Pdf.PDFExport pdfexport = new FastReport.Export.Pdf.PDFExport();
            pdfexport.ShowProgress = false;
            pdfexport.Compressed = true;
            pdfexport.AllowPrint = true;
            pdfexport.EmbeddingFonts = true;
            string strPath = AppDomain.CurrentDomain.BaseDirectory + "bin\\pdf\\" + pdfAdi;
            fxRapor.Export(pdfexport, strPath);
        }

        /// <summary>
        /// Gathers the invoice detail, plate, notes and archive rows, copies them into DataSet
        /// tables named for the template, adds VAT totals through MatrahEk, then loads the template
        /// and writes ettn.pdf.
        /// </summary>
        private MobileResult FaturaPdf(Sirket fsirket, FaturaTb fBaslik, CariTb CKart, FisTip fTip, int fisno, string ettn, string frxAdi, MobileResult MR)
        {
            FaturaDetayTb fDetay = new FaturaDetayTb(fsirket).Getir(fTip, fisno);
            CariPlakaTb CPlaka = new CariPlakaTb(fsirket);
            AciklamaTb fisNot = new AciklamaTb(fsirket);
            ArsivTb fArsiv = new ArsivTb(fsirket);
            int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
            // The header row must have an arac_plaka column; this read happens before the later
            // Columns.Contains check.
            CPlaka.Getir(fBaslik.Rows[0]["arac_plaka"].ToString(), carino);
            fisNot.Getir((short)fTip, fisno);
            fArsiv.Getir((short)fTip, fisno, false);

            DataSet dRapor = new DataSet();
            dRapor.DataSetName = fTip.ToString();
            // A null card passed by a caller is fetched again by the header's carino, so the
            // report always gets a "kart" table.
            if (CKart == null)
            {
                CKart = new CariTb(fsirket);
                CKart.Getir(carino);
            }
            if (CPlaka == null)
            {
                if (fBaslik.Columns.Contains("arac_plaka"))
                {
                    CPlaka = new CariPlakaTb(fsirket);
                    CPlaka.Getir(fBaslik.Rows[0]["arac_plaka"].ToString(), carino);
                }
            }
            if (fisNot == null)
            {
                fisNot = new AciklamaTb(fsirket);
                fisNot.Getir((short)fTip, fisno);
            }
            if (fArsiv == null)
            {
                fArsiv = new ArsivTb(fsirket);
                fArsiv.Getir((short)fTip, fisno, false);
            }
            // The table names kart, c_plaka, fis_not, arsiv, fis and detay are the names the
            // templates bind to. Each table is added as a copy through DtEkle.
            DtEkle(dRapor, CKart, "kart");
            DtEkle(dRapor, CPlaka, "c_plaka");
            DtEkle(dRapor, fisNot, "fis_not");
            DtEkle(dRapor, fArsiv, "arsiv");
            DtEkle(dRapor, fBaslik, "fis");
            DtEkle(dRapor, fDetay, "detay");
            // MatrahEk finds "fis" and "detay" by name, so it has to run after both copies are
            // added and before the template is loaded.
            MatrahEk(dRapor, fsirket);
            FastReport.Report frx = GetLoadReport(dRapor, fsirket, frxAdi, fTip, fisno);
            CreatePdf(frx, ettn + ".pdf");
            MR.IsSuccess = true;
            MR.Message = "OK";
            MR.Data = new { pdf = ettn + ".pdf" };
            return MR;
        }

        /// <summary>
        /// Adds VAT and tax base totals per rate to the single row of the "fis" table, counting
        /// only detail rows with dr_tip 0. It also appends up to fifteen linked waybill numbers to
        /// that row. The DataSet must contain "fis" with at least one row and "detay".
        /// </summary>
        public void MatrahEk(DataSet _dRapor, Sirket fsirket)
        {
            DataTable dtH = _dRapor.Tables["fis"];
            DataTable dtD = _dRapor.Tables["detay"];
            // If the detail table has no kdv_orn column, the method returns before any columns are
            // added or the row is edited.
            if (!dtD.Columns.Contains("kdv_orn")) return;
            dtH.Rows[0].BeginEdit();
            dtH.Columns.Add("kdv_m_00", typeof(Double));
            dtH.Columns.Add("kdv_m_01", typeof(Double));
            dtH.Columns.Add("kdv_m_08", typeof(Double));
            dtH.Columns.Add("kdv_m_18", typeof(Double));
            dtH.Columns.Add("kdv_00", typeof(Double));
            dtH.Columns.Add("kdv_01", typeof(Double));
            dtH.Columns.Add("kdv_08", typeof(Double));
            dtH.Columns.Add("kdv_18", typeof(Double));
            dtH.Columns.Add("r_nakit", typeof(Double));
            dtH.Columns.Add("r_kkart", typeof(Double));
            dtH.Columns.Add("r_pustu", typeof(Double));
            dtH.Columns.Add("r_yuvarla", typeof(Double));
            dtH.Columns.Add("r_bakiye", typeof(Double));
            string fltr = "dr_tip in (0)";
            // The column names do not match the filtered rates: kdv_08 sums rate 10 and kdv_18
            // sums rate 20. For example, two rate-20 rows with kdv_tutar 30 and 10 give kdv_18 =
            // 40.
            dtH.Rows[0]["kdv_00"] = ConvertF.DblX(dtD.Compute("SUM(kdv_tutar)", "kdv_orn=00 AND " + fltr));
            dtH.Rows[0]["kdv_01"] = ConvertF.DblX(dtD.Compute("SUM(kdv_tutar)", "kdv_orn=01 AND " + fltr));
            dtH.Rows[0]["kdv_08"] = ConvertF.DblX(dtD.Compute("SUM(kdv_tutar)", "kdv_orn=10 AND " + fltr));
            dtH.Rows[0]["kdv_18"] = ConvertF.DblX(dtD.Compute("SUM(kdv_tutar)", "kdv_orn=20 AND " + fltr));
            // The tax base column is net_tutar when the header's kdv_tip is 0, and ara_tutar for
            // any other value.
            string matrah = (ConvertF.IntX(dtH.Rows[0]["kdv_tip"]) == 0) ? "net_tutar" : "ara_tutar";
            dtH.Rows[0]["kdv_m_00"] = ConvertF.DblX(dtD.Compute("SUM(" + matrah + ")", "kdv_orn=00 AND " + fltr));
            dtH.Rows[0]["kdv_m_01"] = ConvertF.DblX(dtD.Compute("SUM(" + matrah + ")", "kdv_orn=01 AND " + fltr));
            dtH.Rows[0]["kdv_m_08"] = ConvertF.DblX(dtD.Compute("SUM(" + matrah + ")", "kdv_orn=10 AND " + fltr));
            dtH.Rows[0]["kdv_m_18"] = ConvertF.DblX(dtD.Compute("SUM(" + matrah + ")", "kdv_orn=20 AND " + fltr));

            using (DataTableM tbI = new DataTableM(fsirket))
            {
                // Up to fifteen waybills linked to this invoice through bag_tipi and bag_fisno are
                // read, with tarih formatted by SQL Server style 3, which is dd/mm/yy.
                tbI.cmdSQL = "SELECT TOP 15 belge_no, convert(varchar, tarih, 3)tarih FROM vw_irsaliye_fis WHERE bag_tipi= @tipi AND bag_fisno= @fisno";
                tbI.Getir("@tipi", dtH.Rows[0]["tipi"], "@fisno", dtH.Rows[0]["fisno"]);
                int i = 0, j = 0;
                foreach (DataRow R in tbI.Rows)
                {
                    // Waybills go five per column: entries 0 to 4 go to b_belge1, 5 to 9 to
                    // b_belge2, and 10 to 14 to b_belge3. Those columns are not added here, so the
                    // header table must already contain them whenever linked waybills exist.
                    if (j++ % 5 == 0) i++;
                    // Each entry is appended as "belge=tarih│". Concatenating onto a DBNull cell
                    // starts from empty text, because DBNull converts to an empty string.
                    dtH.Rows[0]["b_belge" + i.ToString()] += ConvertF.StrX(R["belge_no"]) + "=" + ConvertF.StrX(R["tarih"]) + "│";
                }
            }

            // This closes the edit opened with BeginEdit on the header row before the totals were
            // written.
            dtH.Rows[0].EndEdit();
        }

        /// <summary>
        /// Builds the waybill report the same way as the invoice report, except that MatrahEk is
        /// not called. The detail lookup needs the FisKey in addition to the type and number.
        /// </summary>
        private MobileResult IrsaliyePdf(Sirket fsirket, IrsaliyeTb fBaslik, FisKey fKey, CariTb CKart, FisTip fTip, int fisno, string ettn, string frxAdi, MobileResult MR)
        {
            IrsaliyeDetayTb fDetay = new IrsaliyeDetayTb(fsirket, fKey).Getir(fTip, fisno);
            CariPlakaTb CPlaka = new CariPlakaTb(fsirket);
            AciklamaTb fisNot = new AciklamaTb(fsirket);
            ArsivTb fArsiv = new ArsivTb(fsirket);
            int carino = Convert.ToInt32(fBaslik.Rows[0]["carino"]);
            CPlaka.Getir(fBaslik.Rows[0]["arac_plaka"].ToString(), carino);
            fisNot.Getir((short)fTip, fisno);
            fArsiv.Getir((short)fTip, fisno, false);

            DataSet dRapor = new DataSet();
            dRapor.DataSetName = fTip.ToString();
            if (CKart == null)
            {
                CKart = new CariTb(fsirket);
                CKart.Getir(carino);
            }
            if (CPlaka == null)
            {
                if (fBaslik.Columns.Contains("arac_plaka"))
                {
                    CPlaka = new CariPlakaTb(fsirket);
                    CPlaka.Getir(fBaslik.Rows[0]["arac_plaka"].ToString(), carino);
                }
            }
            if (fisNot == null)
            {
                fisNot = new AciklamaTb(fsirket);
                fisNot.Getir((short)fTip, fisno);
            }
            if (fArsiv == null)
            {
                fArsiv = new ArsivTb(fsirket);
                fArsiv.Getir((short)fTip, fisno, false);
            }
            DtEkle(dRapor, CKart, "kart");
            DtEkle(dRapor, CPlaka, "c_plaka");
            DtEkle(dRapor, fisNot, "fis_not");
            DtEkle(dRapor, fArsiv, "arsiv");
            DtEkle(dRapor, fBaslik, "fis");
            DtEkle(dRapor, fDetay, "detay");
            FastReport.Report fxRapor = GetLoadReport(dRapor, fsirket, frxAdi, fTip, fisno);
            CreatePdf(fxRapor, ettn + ".pdf");
            MR.IsSuccess = true;
            MR.Message = "OK";
            MR.Data = new { pdf = ettn + ".pdf" };
            return MR;
        }

        /// <summary>
        /// Bank receipts have no separate detail, so the header table is copied twice, as "fis" and
        /// as "detay", for the template to bind to.
        /// </summary>
        private MobileResult BankaPdf(Sirket fsirket, BankaFisTb fBaslik, FisTip fTip, int fisno, string ettn, string frxAdi, MobileResult MR)
        {
            DataSet dRapor = new DataSet();
            dRapor.DataSetName = fTip.ToString();
            DtEkle(dRapor, fBaslik, "fis");
            DtEkle(dRapor, fBaslik, "detay");
            FastReport.Report fxRapor = GetLoadReport(dRapor, fsirket, frxAdi, fTip, fisno);
            CreatePdf(fxRapor, ettn + ".pdf");
            MR.IsSuccess = true;
            MR.Message = "OK";
            MR.Data = new { pdf = ettn + ".pdf" };
            return MR;
        }

        /// <summary>
        /// Cash receipts follow the bank layout, with the header table registered as both "fis" and
        /// "detay".
        /// </summary>
        private MobileResult KasaPdf(Sirket fsirket, KasaFisTb fBaslik, FisTip fTip, int fisno, string ettn, string frxAdi, MobileResult MR)
        {
            DataSet dRapor = new DataSet();
            dRapor.DataSetName = fTip.ToString();
            DtEkle(dRapor, fBaslik, "fis");
            DtEkle(dRapor, fBaslik, "detay");
            FastReport.Report fxRapor = GetLoadReport(dRapor, fsirket, frxAdi, fTip, fisno);
            CreatePdf(fxRapor, ettn + ".pdf");
            MR.IsSuccess = true;
            MR.Message = "OK";
            MR.Data = new { pdf = ettn + ".pdf" };
            return MR;
        }

        private FastReport.Report GetLoadReport(DataSet ds, Sirket fsirket, string frxAdi, FisTip fTip, int fisno)
        {
            FastReport.Report fxRapor = new FastReport.Report();
            // The name has to be set before the path is built, because fxRapor.Name becomes the
            // template folder, for example SatisFaturasi.
            fxRapor.SetName(fTip.ToString());
            string frxFl = fsirket.AnaDizin + fsirket.TMakbuz + fxRapor.Name + "\\" + frxAdi;
            // The dictionary is emptied and registered data is dropped before Load, so only the
            // template's own definitions and the data registered below remain.
            fxRapor.Dictionary.Clear();
            fxRapor.Dictionary.ClearRegisteredData();
            fxRapor.Load(frxFl);
            // @Subeno is always passed as 0, while @Tipi carries the FisTip as a short and @Fisno
            // the document number.
            FrxParamEkle(fxRapor, "@Subeno", typeof(int), 0);
            FrxParamEkle(fxRapor, "@Tipi", typeof(short), (short)fTip);
            FrxParamEkle(fxRapor, "@Fisno", typeof(int), fisno);
            fxRapor.RegisterData(ds);
            return fxRapor;
        }

        /// <summary>
        /// The table is copied through DefaultView.ToTable, which keeps the view's current filter
        /// and sort and leaves the source table out of the DataSet. Because of this, BankaPdf and
        /// KasaPdf can add the same source table under two names.
        /// </summary>
        private void DtEkle(DataSet ds, DataTable dt, string tableName)
        {
            DataTable dtEk = dt.DefaultView.ToTable();
            dtEk.TableName = tableName;
            ds.Tables.Add(dtEk);
        }

        /// <summary>
        /// If the template does not define the parameter, it is added with the given type. An
        /// existing parameter only gets its value set, so the type declared in the template is
        /// kept.
        /// </summary>
        private void FrxParamEkle(FastReport.Report fxRapor, string key, Type typ, object val)
        {
            if (fxRapor.Dictionary.FindByName(key) == null)
            {
                FastReport.Data.Parameter par1 = new FastReport.Data.Parameter(key);
                par1.DataType = typ;
                par1.Value = val;
                fxRapor.Dictionary.Parameters.Add(par1);
            }
            else
            {
                fxRapor.SetParameterValue(key, val);
            }
        }
    }
}
