/*
 * An HTTP API for a mobile client, routed under "vallavex-m". It offers read-only lookup lists,
 * paged lists that each pair with a count endpoint, barcode lookup of a stock card, saving of
 * stock cards, current accounts (cari) and slips, a cari statement with debt aging, and a list of
 * report design files. Actions that query directly call base.Load(Request) first, and the code
 * after it relies on dbCon, Message, VallavexFirma and Param. Each action returns a MobileResult
 * whose IsSuccess, Message and Data describe the outcome, and exceptions are passed to ExFill.
 * Writes open dbCon and run inside one SqlTransaction, which is rolled back when an exception is
 * thrown.
 */
using Dapper;
using Dapper.Contrib.Extensions;
using FastReport;
using PetekKernel;
using ellefen.Models;
using ellefen.YModels;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using FisTip = ellefen.Models.FisTip;

namespace ellefen.Controllers
{
    /// <summary>
    /// Each action's Route is appended to this prefix, so the barcode lookup, for example, is
    /// reached at vallavex-m/get-stok.
    /// </summary>
    [RoutePrefix("vallavex-m")]
    public class VallavexMController : BaseVallavexController
    {
        /// <summary>
        /// Nothing is set up here. Each action calls base.Load(Request) itself, so per-request
        /// state is only ready inside an action.
        /// </summary>
        public VallavexMController() : base()
        {
        }

        #region Genel
        /// <summary>
        /// Lets the client check whether Load accepts the request. No table is read.
        /// </summary>
        [Route("control")]
        [HttpGet]
        public MobileResult Control()
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);
                // Load reports a problem by leaving text in Message. An empty Message is the only
                // success case, and that text is passed on as the reason.
                mobileResult.IsSuccess = string.IsNullOrEmpty(Message);
                mobileResult.Message = Message;
            }
            catch (Exception ex)
            {
                // Every catch in this controller hands the exception and the result to ExFill, so
                // a failure still returns a MobileResult rather than an HTTP error.
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Each lookup endpoint in this region passes a table or view name and a where clause to
        /// GetGenelTable, here with an empty clause. The "sistem.." prefix names a table in another
        /// database using SQL Server three-part naming with the default schema.
        /// </summary>
        [Route("get-kullanici")]
        public MobileResult GetKullaniciList()
        {
            return GetGenelTable("sistem..tb_kullanici", "");
        }

        /// <summary>
        /// Unlike the other lookups, this filter needs VallavexFirma, so Load is called before the
        /// where clause is built.
        /// </summary>
        [Route("get-kullanici-menu")]
        public MobileResult GetKullaniciMenuListe()
        {
            base.Load(Request);
            // Only the listed menu numbers are returned, and only those shown for the firm whose
            // code matches VallavexFirma. Load must run first to set VallavexFirma.
            return GetGenelTable("sistem..tb_menu", $"where mno in (100,1400,1461,460,2200,2261,2220,2222,2221,2224,2223,2240,2241,540,2622,2646,1443,2621,2645,500,2502,2522,2501,2521,420,1810,640,5000,4220,4227,4228,3400,3800,4240,4247,4248,3410,3810) and firmano=(select firmano from sistem..tb_firma where kodu='{VallavexFirma}') and goster=1");
        }

        /// <summary>
        /// This list and the POS series list use the same filter: rows with tipi above 669 that
        /// have a POS number.
        /// </summary>
        [Route("get-possonbelge")]
        public MobileResult GetSonBelgeListe()
        {
            return GetGenelTable("tb_sonbelge", "where tipi>669 and posno is not null");
        }

        [Route("get-posseri")]
        public MobileResult GetPosSeriListe()
        {
            return GetGenelTable("tb_pos_seri", "where tipi>669 and posno is not null");
        }

        [Route("get-banka")]
        public MobileResult GetBankaListe()
        {
            return GetGenelTable("tb_banka", "");
        }

        [Route("get-adres")]
        public MobileResult GetAdresListe()
        {
            // Only address rows with tipi 21 or 22 are returned.
            return GetGenelTable("te_adres_g", "where tipi in (21,22)");
        }

        [Route("get-birim")]
        public MobileResult GetBirimListe()
        {
            return GetGenelTable("tb_birim", "");
        }

        [Route("get-depo")]
        public MobileResult GetDepoListe()
        {
            return GetGenelTable("tb_depo", "");
        }

        [Route("get-kasa")]
        public MobileResult GetKasaListe()
        {
            return GetGenelTable("tb_kasa", "");
        }

        [Route("get-parametre")]
        public MobileResult GetParametreListe()
        {
            return GetGenelTable("tb_parametre", "");
        }

        [Route("get-param")]
        public MobileResult GetParamListe()
        {
            return GetGenelTable("tb_param", "");
        }

        [Route("get-pos")]
        public MobileResult GetPosListe()
        {
            return GetGenelTable("tb_pos", "");
        }

        [Route("get-fiyat")]
        public MobileResult GetFiyatListe()
        {
            return GetGenelTable("tb_fiyat", "");
        }

        [Route("get-satici")]
        public MobileResult GetSaticiListe()
        {
            return GetGenelTable("tb_satici", "");
        }

        [Route("get-satici-grup")]
        public MobileResult GetSaticiGrupListe()
        {
            return GetGenelTable("tb_satici_grup", "");
        }

        /// <summary>
        /// tipi is an optional comma-separated list of reftip values. When it is missing or empty,
        /// the whole tb_tanim table is returned.
        /// </summary>
        [Route("get-tanim")]
        public MobileResult GetTanimListe(string tipi = null)
        {
            if (string.IsNullOrEmpty(tipi))
            {
                return GetGenelTable("tb_tanim", "");
            }
            // Each entry is parsed as an int, and entries that fail to parse are dropped. For
            // example, "462, 12,abc" becomes "462,12", because int.TryParse accepts surrounding
            // spaces. Re-formatting the parsed values means only plain integers reach the SQL
            // text.
            var reftipler = tipi.Split(',')
                .Select(s => int.TryParse(s, out int reftip) ? (int?)reftip : null)
                .Where(r => r.HasValue)
                .Select(r => r.Value.ToString());
            // Builds a filter such as "where reftip in (462,12)" from the entries that survived
            // parsing.
            return GetGenelTable("tb_tanim", $"where reftip in ({string.Join(",", reftipler)})");
        }

        [Route("get-kisim")]
        public MobileResult GetKisimGrupListe()
        {
            return GetGenelTable("tb_kisim", "");
        }
        #endregion
        #region STOK
        /// <summary>
        /// The page number is 1-based. Rows are numbered by stokno with ROW_NUMBER, and only those
        /// inside the window for this page are returned. The matching total comes from
        /// get-stok-count.
        /// </summary>
        [Route("get-stok-liste")]
        public MobileResult GetStokListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // The window runs from (page-1)*pageSize+1 through page*pageSize. For example,
                // page 3 with pageSize 50 covers RowNum 101 through 150, and page 1 covers 1
                // through pageSize.
                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY stokno) AS RowNum, * FROM tb_stok) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                // The untyped Dapper Query returns dynamic rows. Each row carries every tb_stok
                // column plus the RowNum column.
                var dynamicList = dbCon.Query(query).ToList();

                // The connection is closed and disposed once the rows are read, so dbCon must not
                // be used after this point in the action.
                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Finds the barcode row first, follows its refno to the stock card, and then gathers the
        /// card's sub-category, category, all barcodes, prices and units into one response.
        /// </summary>
        [Route("get-stok")]
        [HttpGet]
        public MobileResult GetStok(string barkod)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // The barcode is passed as a parameter. If several rows share the value, the first
                // one returned is used.
                var _tb_barkod = dbCon.Query<tb_barkod>("select * from tb_barkod where barkodu=@barkod", new { barkod }).FirstOrDefault();
                if (_tb_barkod != null)
                {
                    var _stokno = _tb_barkod.refno;
                    var _tb_stok = dbCon.Query("select * from tb_stok where stokno=@stokno", new { stokno = _stokno }).FirstOrDefault();
                    // If no tb_stok row matches refno, _tb_stok is null and reading aktif_kisim
                    // from it throws. The catch then returns that failure through ExFill.
                    var _altkategori = dbCon.Query("select * from tb_kisim where kisimno=@kisimno", new { kisimno = _tb_stok.aktif_kisim }).FirstOrDefault();
                    object _kategori = null;
                    // The category is read only when the card has a grup_koduS. It is taken from
                    // tb_tanim rows with reftip 462, and _kategori stays null otherwise.
                    if (!string.IsNullOrEmpty(_tb_stok.grup_koduS))
                    {
                        _kategori = dbCon.Query("select * from tb_tanim where reftip=462 and refkodu=@grup_koduS", new { _tb_stok.grup_koduS }).FirstOrDefault();
                    }
                    // This list holds every barcode of the card, including the one that was
                    // scanned, which also appears on its own as _tb_barkod.
                    var _tb_barkod2 = dbCon.Query("select * from tb_barkod where refno=@stokno", new { stokno = _stokno }).ToList();
                    // The price and unit rows are joined to their definition tables to add codes
                    // and names. The left joins keep a row even when its definition is absent.
                    var _tb_stok_fiyat = dbCon.Query("select tsf.*,tf.fiyat_kodu,tf.fiyat_adi from tb_stok_fiyat as tsf left join tb_fiyat as tf on (tf.fiyatno=tsf.fiyatno) where stokno=@stokno", new { stokno = _stokno }).ToList();
                    var _tb_stok_birim = dbCon.Query("select tsb.*,tb.birim_kodu,tb.birim_adi from tb_stok_birim as tsb left join tb_birim as tb on (tb.birimno=tsb.birimno) where stokno=@stokno", new { stokno = _stokno }).ToList();

                    // The anonymous object's property names, such as _tb_stok and _tb_stok_fiyat,
                    // become the field names the client receives.
                    mobileResult.Data = new { _tb_stok, _altkategori, _kategori, _tb_barkod, _tb_barkod2, _tb_stok_fiyat, _tb_stok_birim };
                    dbCon.Close();
                    dbCon.Dispose();
                    mobileResult.IsSuccess = true;
                    mobileResult.Message = string.Empty;
                }
                else
                {
                    // An unknown barcode is not an exception. It returns IsSuccess false with this
                    // fixed message.
                    mobileResult.IsSuccess = false;
                    mobileResult.Message = "Barkoda ait stok bilgisi bulunamadı.";
                }
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }
        /// <summary>
        /// Returns stock quantities and values per branch and stock, computed from the slip lines
        /// rather than read from a stored balance. Paging works as in GetStokListe, but over the
        /// grouped rows ordered by stokno.
        /// </summary>
        [Route("get-stok-miktar-liste")]
        public MobileResult GetStokMiktarListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // Lines are summed per (subeno, stokno): giren is incoming quantity, cikan is
                // outgoing quantity, kmiktar is giren minus cikan, and ktutar is the per-line
                // remaining quantity times net_fiyat. For example, a line with gmiktar 10, cmiktar
                // 4 and net_fiyat 2.5 adds 6 to kmiktar and 15 to ktutar. Nulls count as 0,
                // cancelled slips (iptal=1) are left out, and types 500 to 510 count only when
                // bag_tipi is null. A detail line joins its slip through either the slip's subeno
                // or its xsubeno. NOLOCK reads without taking shared locks.
                string query = string.Format(
                    @"select * from (SELECT ROW_NUMBER() OVER (ORDER BY d.stokno) AS RowNum,d.subeno, d.stokno, 
sum(coalesce(gmiktar,0))giren, sum(coalesce(cmiktar,0))cikan, sum(coalesce(gmiktar,0) - coalesce(cmiktar,0))kmiktar,
SUM(coalesce(gtutar,0))giren_tut,
SUM(coalesce(ctutar,0))cikan_tut,
SUM((coalesce(gmiktar,0) - coalesce(cmiktar,0)) * coalesce(net_fiyat,0))ktutar
FROM tb_stok_fis f WITH (NOLOCK)
INNER JOIN tb_stok_fisdetay d WITH (NOLOCK) ON (f.subeno = d.subeno OR f.xsubeno = d.subeno) AND f.tipi = d.tipi AND f.fisno = d.fisno 
WHERE f.iptal=0 AND ((f.tipi in (500,501,502,503,504,505,506,507,508,509,510) AND f.bag_tipi is null) OR f.tipi not in (500,501,502,503,504,505,506,507,508,509,510)) /*irs*/
GROUP BY d.subeno, d.stokno) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Same paging scheme over tb_stok_birim ordered by stokno. The count comes from
        /// get-stok-birim-count.
        /// </summary>
        [Route("get-stok-birim-liste")]
        public MobileResult GetStokBirimListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY stokno) AS RowNum, * FROM tb_stok_birim) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Same paging scheme over tb_stok_fiyat. The count comes from get-stok-fiyat-count.
        /// </summary>
        [Route("get-stok-fiyat-liste")]
        public MobileResult GetStokFiyatListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY stokno) AS RowNum, * FROM tb_stok_fiyat) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Barcodes are numbered by refno, the stock number they point to, so a card's barcodes are
        /// adjacent unless a page boundary splits them.
        /// </summary>
        [Route("get-stok-barkod-liste")]
        public MobileResult GetStokBarkodListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY refno) AS RowNum, * FROM tb_barkod) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Saves a stock card from a barcode, the card and its price list. A positive Stok.stokno
        /// updates an existing card, and anything else creates a new one. Both paths require a
        /// barcode. On success, the saved card, barcode, prices and units are read back inside the
        /// same transaction and returned.
        /// </summary>
        [Route("add-stok")]
        [HttpPost]
        public MobileResult StokKayit(StokRequest StokRequest)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // BeginTransaction requires an open SqlConnection, so the connection is opened
                // explicitly here.
                dbCon.Open();
                using (SqlTransaction transaction = dbCon.BeginTransaction())
                {
                    try
                    {
                        // The ?. makes a null request take the same "barcode required" branch as
                        // an empty barcode.
                        if (!string.IsNullOrEmpty(StokRequest?.Barkod))
                        {
                            // stokno doubles as the outcome flag. Above 0, a card is read back and
                            // returned, and 0 leaves the failure message set by the branch that
                            // ran.
                            int? stokno = 0;
                            var barkod = string.Empty;
                            if (StokRequest is not null && StokRequest.Stok.stokno > 0)
                            {
                                stokno = StokRequest.Stok.stokno;
                                barkod = StokRequest.Barkod;

                                // Only the listed columns change, and the row must match both
                                // stokno and stok_kodu. If the code does not match, no card row is
                                // updated, but the price, unit and barcode steps below still run.
                                dbCon.Execute("update tb_stok set \r\n    stok_adi=@stok_adi,\r\n    grup_koduS=@grup_koduS,\r\n    aktif_kisim=@aktif_kisim,\r\n    alis_kdv=@alis_kdv,\r\n    satis_kdv=@satis_kdv,\r\n    psatis_kdv=@psatis_kdv,\r\n    aktif_birim=@aktif_birim \r\n    where stokno=@stokno and stok_kodu=@stok_kodu", StokRequest.Stok, transaction: transaction);
                                // Prices are replaced wholesale: every existing price row of the
                                // card is deleted, then the request's list is inserted as sent.
                                // Dapper.Contrib inserts a list one row per item.
                                dbCon.Execute("delete from tb_stok_fiyat where stokno=@stokno", StokRequest.Stok, transaction: transaction);

                                dbCon.Insert(StokRequest.StokFiyatListe, transaction: transaction);

                                // A unit row with factor 1 and priority 1 for the card's active
                                // unit. It is inserted below only when the card has no row for
                                // that unit yet.
                                tb_stok_birim stok_birim = new()
                                {
                                    stokno = stokno,
                                    birimno = StokRequest.Stok.aktif_birim,
                                    oncelik = 1,
                                    katsayi = 1,
                                    katsayi2 = 1,
                                    pasif = 0,
                                    agirlik = 0,
                                };
                                // bartip is the barcode's length, so a 13-character barcode gets
                                // bartip 13.
                                tb_barkod tb_barkod = new()
                                {
                                    refno = StokRequest.Stok.stokno,
                                    barkodu = StokRequest.Barkod,
                                    bartip = (byte)StokRequest.Barkod.Length,
                                    birimno = StokRequest.Stok.aktif_birim,
                                    cari = 0
                                };
                                // The barcode points at the first price row with fiyat_tip 1. It
                                // is null when the list has no such row.
                                tb_barkod.fiyatno = StokRequest.StokFiyatListe.Where(x => x.fiyat_tip == 1).FirstOrDefault()?.fiyatno;
                                tb_barkod.oncelik = 1;

                                // These checks pass the transaction, so they see rows already
                                // written by this request.
                                var stok_birim_d = dbCon.Query<tb_stok_birim>("select * from tb_stok_birim where stokno=@stokno and birimno=@aktif_birim", StokRequest.Stok, transaction: transaction, buffered: true).FirstOrDefault();
                                if (stok_birim_d == null)
                                {
                                    dbCon.Insert(stok_birim, transaction: transaction);
                                }

                                // The check is on the barcode value alone. If that barcode exists
                                // on any card, no barcode row is inserted.
                                var barkod_d = dbCon.Query<tb_barkod>("select * from tb_barkod where barkodu=@barkodu", new { barkodu = StokRequest.Barkod }, transaction: transaction, buffered: true).FirstOrDefault();
                                if (barkod_d == null)
                                {
                                    dbCon.Insert(tb_barkod, transaction: transaction);
                                }


                            }
                            else
                            {
                                var _barkod = StokRequest.Barkod;
                                var _barkod_d = dbCon.Query<tb_barkod>("select * from tb_barkod where barkodu=@barkodu", new { barkodu = _barkod }, transaction: transaction, buffered: true).FirstOrDefault();
                                // On create, a barcode that already exists is rejected, and stokno
                                // stays 0, so no data is returned and nothing is written.
                                if (_barkod_d == null)
                                {
                                    barkod = StokRequest.Barkod;
                                    var _tb_stok = StokRequest.Stok;
                                    var _tb_stok_fiyat = StokRequest.StokFiyatListe;
                                    // A missing card or price list skips the inserts, leaving
                                    // stokno at 0, so the client gets the price message below.
                                    if (_tb_stok != null && _tb_stok_fiyat is not null)
                                    {
                                        // The reference number and code come from GetSonRef and
                                        // GetSonKod inside this transaction. Any stokno or
                                        // stok_kodu the client sent is overwritten.
                                        _tb_stok.stokno = GetSonRef(transaction, Tablo.StokKart);
                                        // ToUpper uses the current thread culture for the name.
                                        _tb_stok.stok_adi = _tb_stok.stok_adi.ToUpper();
                                        stokno = _tb_stok.stokno;
                                        _tb_stok.stok_kodu = GetSonKod(transaction, Tablo.StokKart);
                                        _tb_stok.silen = null;
                                        // A new card always starts with psatis_kdv equal to
                                        // satis_kdv.
                                        _tb_stok.psatis_kdv = _tb_stok.satis_kdv;

                                        tb_barkod _tb_barkod = new()
                                        {
                                            refno = _tb_stok.stokno,
                                            barkodu = _barkod,
                                            bartip = (byte)_barkod.Length,
                                            birimno = _tb_stok.aktif_birim,
                                            cari = 0
                                        };
                                        _tb_barkod.fiyatno = _tb_stok_fiyat.Where(x => x.fiyat_tip == 1).FirstOrDefault()?.fiyatno;
                                        _tb_barkod.oncelik = 1;

                                        // The card, barcode, unit and prices are inserted only
                                        // when a price row of type 1 gave a positive fiyatno.
                                        // Otherwise nothing is inserted and stokno goes back to 0.
                                        if (_tb_barkod.fiyatno is not null && _tb_barkod.fiyatno > 0)
                                        {
                                            tb_stok_birim stok_birim = new()
                                            {
                                                stokno = _tb_stok.stokno,
                                                birimno = _tb_stok.aktif_birim,
                                                oncelik = 1,
                                                katsayi = 1,
                                                katsayi2 = 1,
                                                pasif = 0,
                                                agirlik = 0,
                                            };
                                            // The insert order is card, barcode, unit, then
                                            // prices. Before the prices are inserted, each one is
                                            // stamped with the new stokno and the active unit, and
                                            // with ekleme_tarih and ekleyen taken from the card
                                            // the client sent.
                                            dbCon.Insert(_tb_stok, transaction: transaction);
                                            dbCon.Insert(_tb_barkod, transaction: transaction);
                                            dbCon.Insert(stok_birim, transaction: transaction);
                                            _tb_stok_fiyat.ForEach(x => x.stokno = _tb_stok.stokno);
                                            _tb_stok_fiyat.ForEach(x => x.birimno = _tb_stok.aktif_birim);
                                            _tb_stok_fiyat.ForEach(x => x.ekleme_tarih = _tb_stok.ekleme_tarih);
                                            _tb_stok_fiyat.ForEach(x => x.ekleyen = _tb_stok.ekleyen);
                                            dbCon.Insert(_tb_stok_fiyat, transaction: transaction);
                                        }
                                        else
                                        {
                                            stokno = 0;
                                        }
                                    }
                                    // Also reached when the card or price list was null, and that
                                    // case gets the same message.
                                    if (stokno == 0)
                                    {
                                        mobileResult.IsSuccess = false;
                                        mobileResult.Message = "Üzgünüz, ancak ürün tanıtımı yapabilmemiz için fiyat tipi 1 olan bir fiyat girmeniz gerekmektedir. Lütfen fiyat bilgisini girerek tekrar deneyiniz.";
                                    }
                                }
                                else
                                {
                                    mobileResult.IsSuccess = false;
                                    mobileResult.Message = "Üzgünüz, ancak girdiğiniz barkod sistemimizde zaten kayıtlı başka bir ürünle ilişkilendirilmiş gibi görünüyor. Lütfen doğru ve benzersiz bir barkodu girdiğinizden emin olun.";
                                }
                            }
                            // The rows are read back with the transaction before it commits, so
                            // they include this request's writes and any database defaults.
                            if (stokno > 0)
                            {
                                var _tb_stok = dbCon.Query("select * from tb_stok where stokno=@stokno", new { stokno }, transaction: transaction, buffered: true).FirstOrDefault();
                                // The barcode is read back by both value and refno. After an
                                // update where the barcode belongs to another card, barkod in the
                                // response is null.
                                var _tb_barkod = dbCon.Query("select * from tb_barkod where barkodu=@barkodu and refno=@stokno", new { barkodu = barkod, stokno }, transaction: transaction, buffered: true).FirstOrDefault();
                                var _tb_stok_fiyat = dbCon.Query("select * from tb_stok_fiyat where stokno=@stokno", new { stokno }, transaction: transaction, buffered: true).ToList();
                                var _tb_stok_birim = dbCon.Query("select * from tb_stok_birim where stokno=@stokno", new { stokno }, transaction: transaction, buffered: true).ToList();
                                // The client receives the saved data under the keys stok, barkod,
                                // fiyatlar and birimler.
                                mobileResult.Data = new
                                {
                                    stok = _tb_stok,
                                    barkod = _tb_barkod,
                                    fiyatlar = _tb_stok_fiyat,
                                    birimler = _tb_stok_birim,
                                };
                                mobileResult.IsSuccess = true;
                                mobileResult.Message = string.Empty;
                            }
                        }
                        else
                        {
                            mobileResult.IsSuccess = false;
                            mobileResult.Message = "Üzgünüz, ancak ürün tanıtımı yapabilmemiz için bir barkod girmeniz gerekmektedir. Barkodsuz ürün tanıtımı yapılamamaktadır. Lütfen geçerli bir barkod girerek tekrar deneyiniz.";
                        }

                        // Only a saved card commits. The failure paths roll back, so a refused
                        // create also gives back the reference number and code it drew.
                        if (mobileResult.IsSuccess)
                            transaction.Commit();
                        else
                            transaction.Rollback();
                        // The using block disposes the transaction after this point, and the
                        // connection is closed here on both the commit and rollback paths.
                        dbCon.Close();
                        dbCon.Dispose();
                    }
                    catch (Exception ex)
                    {
                        // Any exception inside the transaction undoes every insert, update and
                        // delete of this request before the error is reported.
                        transaction.Rollback();
                        ExFill(ex, mobileResult);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures that happen before the transaction exists, such as in Load or
                // Open.
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }
        #endregion
        #region CARI
        /// <summary>
        /// Each cari is joined to its tb_adres rows with tablo 101 to add phone and address fields.
        /// The left join keeps a cari that has no such address, and a cari with several such rows
        /// appears once per row.
        /// </summary>
        [Route("get-cari-liste")]
        public MobileResult GetCariListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // When the connection string contains the fixed marker text, cari codes starting
                // with ASNT are excluded inside the numbered subquery. GetCariCount applies the
                // same filter, so the page count matches.
                string query = string.Format(
                    "select a.telefon_cep,a.adres1,a.il,a.ilce,c.* from (SELECT ROW_NUMBER() OVER (ORDER BY carino) AS RowNum, * FROM tb_cari {0}) as c left join tb_adres as a on (a.refno=c.carino and a.tablo=101) WHERE RowNum >= {1} AND RowNum <= ({2})",
                    (dbCon.ConnectionString.Contains("fenririo") ? "where tb_cari.cari_kodu not like 'ASNT%'" : ""), ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Same paging scheme over tb_cari_satici ordered by carino. The count comes from
        /// get-cari-satici-count.
        /// </summary>
        [Route("get-cari-satici-liste")]
        public MobileResult GetCariSaticiListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY carino) AS RowNum, * FROM tb_cari_satici) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Balances come from the vw_cari_t view, paged by carino, with the count from
        /// get-cari-bakiye-count.
        /// </summary>
        [Route("get-cari-bakiye-liste")]
        public MobileResult GetCariBakiyeListe(int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                string query = string.Format(
                    "select * from (SELECT ROW_NUMBER() OVER (ORDER BY carino) AS RowNum, * FROM vw_cari_t) as s WHERE RowNum >= {0} AND RowNum <= ({1})",
                    ((page - 1) * pageSize) + 1, page * pageSize);

                var dynamicList = dbCon.Query(query).ToList();

                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = dynamicList;
                mobileResult.IsSuccess = true;
                mobileResult.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Creates a cari together with one address, an optional identity row and an optional
        /// salesperson link, all in one transaction. The saved cari row is returned.
        /// </summary>
        [Route("add-cari")]
        [HttpPost]
        public MobileResult CariKayit(tb_cari Cari)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                dbCon.Open();
                using (SqlTransaction transaction = dbCon.BeginTransaction())
                {
                    try
                    {
                        // carino and cari_kodu are drawn inside the transaction, so a rollback
                        // also undoes them. Values sent by the client for these are replaced.
                        string cariKod = GetSonKod(transaction, Tablo.CariKart);
                        Cari.carino = GetSonRef(transaction, Tablo.CariKart);
                        Cari.cari_kodu = cariKod;
                        // A null cari_unvani throws here, which rolls back and returns the error.
                        Cari.cari_unvani = Cari.cari_unvani.ToUpper();
                        Cari.silen = 0;

                        // The address is keyed by the new carino and the CariKart table marker,
                        // and it is given sirano 1 and the label "Mobil Kart".
                        tb_adres adres = new()
                        {
                            refno = Cari.carino,
                            subeno = 0,
                            tanim = "Mobil Kart",
                            tablo = (short)Tablo.CariKart,
                        };
                        // The ?. keeps a missing address line as null instead of throwing.
                        adres.adres1 = Cari.adres1?.ToUpper();
                        adres.sirano = 1;
                        adres.telefon_cep = Cari.cep_telefon;
                        adres.eposta = Cari.eposta;
                        // The country, province and district numbers are cast to int? for the
                        // address. For the identity row below, they are cast to short?.
                        adres.ulkeno = (int?)Cari.ulkeno;
                        adres.ulke = Cari.ulke;
                        adres.ilno = (int?)Cari.ilno;
                        adres.il = Cari.il;
                        adres.ilceno = (int?)Cari.ilceno;
                        adres.ilce = Cari.ilce;

                        dbCon.Insert(Cari, transaction: transaction);
                        dbCon.Insert(adres, transaction: transaction);

                        // An identity row is added only when a tc_kimlikno is given and no
                        // tb_kimlik row has that number. An existing row is left as it is.
                        if (!string.IsNullOrEmpty(Cari.tc_kimlikno))
                        {
                            var kimlik_d = dbCon.Query<tb_kimlik>("select * from tb_kimlik where tc_kimlikno=@tc_kimlikno", new { tc_kimlikno = Cari.tc_kimlikno }, transaction: transaction, buffered: true).FirstOrDefault();
                            if (kimlik_d is null)
                            {
                                tb_kimlik kimlik = new()
                                {
                                    adi = Cari.cari_unvani,
                                    tc_kimlikno = Cari.tc_kimlikno,
                                    ilno = (short?)Cari.ilno,
                                    ilceno = (short?)Cari.ilceno,
                                    ulkeno = (short?)Cari.ulkeno,
                                };
                                dbCon.Insert(kimlik, transaction: transaction);
                            }
                        }
                        // Param is set by Load. When it is present, the new cari is linked to
                        // Param.saticino with priority 1. When it is absent, no link is made.
                        if (Param is not null)
                        {
                            tb_cari_satici cari_satici = new()
                            {
                                carino = Cari.carino,
                                oncelik = 1,
                                saticino = Param.saticino,
                            };
                            dbCon.Insert(cari_satici, transaction: transaction);
                        }
                        // Commit comes before the read-back, so the returned row reflects the
                        // committed state.
                        transaction.Commit();

                        // This query runs on the same connection but without the transaction,
                        // which has already committed.
                        mobileResult.Data = dbCon.Query("select * from tb_cari where carino=@carino", new { carino = Cari.carino }).FirstOrDefault();

                        dbCon.Close();
                        dbCon.Dispose();

                        mobileResult.IsSuccess = true;
                        mobileResult.Message = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        // Rolls back every insert of this request, including the drawn number and
                        // code.
                        transaction.Rollback();
                        ExFill(ex, mobileResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }
        #endregion
        #region CountPaging
        /// <summary>
        /// Each count here pairs with a paged list of the same source and filter, so the client can
        /// work out the number of pages. For example, 1234 rows with pageSize 100 gives 13 pages.
        /// </summary>
        [Route("get-stok-barkod-count")]
        public MobileResult GetStokBarkodCount()
        {
            return GetCount("tb_barkod", "");
        }

        [Route("get-stok-birim-count")]
        public MobileResult GetStokBirimCount()
        {
            return GetCount("tb_stok_birim", "");
        }

        [Route("get-stok-fiyat-count")]
        public MobileResult GetStokFiyatCount()
        {
            return GetCount("tb_stok_fiyat", "");
        }

        [Route("get-stok-count")]
        public MobileResult GetStokCount()
        {
            return GetCount("tb_stok", "");
        }

        [Route("get-stok-miktar-count")]
        public MobileResult GetStokMiktarCount()
        {
            // The derived table groups by (subeno, stokno), so the count equals the number of rows
            // GetStokMiktarListe can page through. The filter is repeated so the two stay aligned.
            return GetCount(@"(
    SELECT d.subeno
    FROM tb_stok_fis f WITH (NOLOCK)
    INNER JOIN tb_stok_fisdetay d WITH (NOLOCK) ON (f.subeno = d.subeno OR f.xsubeno = d.subeno) AND f.tipi = d.tipi AND f.fisno = d.fisno 
    WHERE f.iptal=0 AND ((f.tipi in (500,501,502,503,504,505,506,507,508,509,510) AND f.bag_tipi is null) OR f.tipi not in (500,501,502,503,504,505,506,507,508,509,510))
    GROUP BY d.subeno, d.stokno
)AS alt_sorgu;", "");
        }

        /// <summary>
        /// Load must run first because the filter depends on dbCon's connection string.
        /// </summary>
        [Route("get-cari-count")]
        public MobileResult GetCariCount()
        {
            base.Load(Request);
            return GetCount("tb_cari", (dbCon.ConnectionString.Contains("fenririo") ? "where tb_cari.cari_kodu not like 'ASNT%'" : ""));
        }

        [Route("get-cari-satici-count")]
        public MobileResult GetCariSaticiCount()
        {
            return GetCount("tb_cari_satici", "");
        }

        [Route("get-cari-bakiye-count")]
        public MobileResult GetCariBakiyeCount()
        {
            return GetCount("vw_cari_t", "");
        }

        #endregion
        #region Cari Ekstre

        /// <summary>
        /// Returns one page of a cari's statement lines, oldest first. fis_aciklama is cut to 20
        /// characters, belge_no to 16 characters with null turned into '', and arefno and
        /// bakiye_tip are fixed values.
        /// </summary>
        [Route("get-cari-ekstre-liste")]
        [HttpGet]
        public MobileResult GetCariEkstreList(int carino, int page, int pageSize)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // carino is passed as a parameter. Only the page bounds, which are ints, are
                // written into the SQL text.
                var sql = $@"
SELECT (1)arefno,carino,LEFT(fis_aciklama, 20)fis_aciklama,tarih,tipi,fisno,LEFT(coalesce(belge_no,''),16)belge_no,
borc,alacak,bakiye,('')bakiye_tip FROM 
(SELECT ROW_NUMBER() OVER (ORDER BY tarih asc) AS RowNum, * FROM vr_cari_ekstre_detay WHERE carino= @carino) as vr_cari_ekstre_detay 
WHERE carino= @carino and RowNum >= {((page - 1) * pageSize) + 1} AND RowNum <= ({page * pageSize}) 
ORDER BY tarih asc";

                // The same @carino value fills both the inner and the outer filter.
                var result = dbCon.Query(sql, new { carino }).ToList();
                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = result;
                mobileResult.IsSuccess = true;
                mobileResult.Message = "OK";
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Ages a cari's outstanding debt. The balance is allocated over the newest debit lines
        /// first, and the lines that make up the balance are returned with their due dates and day
        /// counts.
        /// </summary>
        [Route("get-cari-yaslandirma")]
        [HttpGet]
        public MobileResult GetCariYaslandirma(int carino)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // Totals include only lines dated before now. The HAVING clause returns a row only
                // when the rounded debits exceed the rounded credits, so a settled or credit cari
                // yields no row. borc_b is the positive balance or 0, alacak_b is the size of a
                // negative balance, and bakiye is the rounded absolute balance.
                var sql = $@"
SELECT carino,cari_kodu,cari_unvani,SUM(borc)borc, 
(case when SUM(bakiye)>0 then SUM(bakiye) else 0 end)borc_b, SUM(alacak)alacak, 
ABS(case when SUM(bakiye)<0 then SUM(bakiye) else 0 end)alacak_b, 
ABS(Round(SUM(bakiye),2))bakiye,
(case when Round(SUM(bakiye),2)>0 then 'B.Borc' when Round(SUM(bakiye),2)<0 then 'B.Alacak' else '' end)bakiye_tip, 
(0)adet, 
Convert(datetime,'1/1/1')vade_tarih 
FROM vr_cari_ekstre_detay
WHERE carino=@carino AND tarih< GETDATE()
GROUP BY carino,cari_kodu,cari_unvani HAVING Round(SUM(borc), 2) > Round(SUM(alacak), 2)";

                // FirstOrDefault is null when HAVING filtered the cari out, which leads to the "no
                // aging data" message.
                var ekstre = dbCon.Query(sql, new { carino }).FirstOrDefault();

                if (ekstre is not null)
                {
                    // Detail lines come from the debit side when borc_b is positive and from the
                    // credit side otherwise, newest due date first. The due date falls back to
                    // tarih. gun is the days from today to the due date, so a line due 10 days ago
                    // gives -10.
                    var detaySql = $@"
SELECT (b.uzun)fis_aciklama, 
belge_no, 
coalesce(vade_tarih,tarih)vade_tarih, 
DATEDIFF(day,getdate(),coalesce(vade_tarih,tarih))gun, 
fisno,  
borc,
alacak
FROM vr_cari_ekstre_hizli e, tb_fis_tip b 
WHERE e.tipi=b.tipi AND carino =  @carino  AND  " + (ekstre.borc_b > 0 ? "borc" : "alacak") + @" >0 
ORDER BY coalesce(vade_tarih,tarih) DESC, fisno DESC";
                    var detay = dbCon.Query(detaySql, new { carino }).ToList();
                    List<dynamic> stackDetay = new();
                    // bakiye starts at the outstanding total and is used up line by line, while
                    // borc accumulates the amount allocated so far.
                    double bakiye = (double)ekstre.borc_b;
                    double borc = 0;
                    int adet = 0;
                    foreach (var item in detay)
                    {
                        adet++;
                        double alacak = 0;
                        // Despite its name, alacak holds this line's amount on whichever side was
                        // selected.
                        if (ekstre.borc_b > 0)
                            alacak = (double)item.borc;
                        else
                            alacak = (double)item.alacak;
                        // A line is taken in full while the remaining balance exceeds it.
                        // Otherwise it is capped at what remains. For example, with a total of 250
                        // and lines of 100, 100 and 100, the allocations are 100, 100 and 50, and
                        // the remaining balance goes 150, 50, 0.
                        if (bakiye > alacak)
                        {
                            borc += alacak;
                            if (ekstre.borc_b > 0)
                                item.borc = alacak.ToString();
                            else
                                item.alacak = alacak.ToString();
                            bakiye = bakiye - alacak;
                        }
                        else
                        {
                            borc += bakiye;
                            if (ekstre.borc_b > 0)
                                item.borc = bakiye.ToString();
                            else
                                item.alacak = bakiye.ToString();
                            bakiye = 0;
                        }
                        // adet here is the balance still open at this line: the total plus this
                        // line's allocation minus the cumulative allocation. In the 250 example,
                        // it gives 250, 150 and 50.
                        stackDetay.Add(new
                        {
                            ekstre.cari_kodu,
                            item.fis_aciklama,
                            item.fisno,
                            item.belge_no,
                            item.vade_tarih,
                            item.gun,
                            borc = Convert.ToDouble(item.borc),
                            item.alacak,
                            adet = Math.Round(ekstre.bakiye + (ekstre.borc_b > 0 ? Convert.ToDouble(item.borc) : Convert.ToDouble(item.alacak)) - borc, 2)
                        });
                        // Lines older than the point where the balance runs out are not returned.
                        if (bakiye <= 0)
                        {
                            break;
                        }
                    }
                    // The allocated lines are attached to the summary row as Detay.
                    ekstre.Detay = stackDetay;
                    dbCon.Close();
                    dbCon.Dispose();
                    // adet is replaced by the number of returned lines as text, for example "3" in
                    // the 250 example.
                    ekstre.adet = stackDetay.Count.ToString();

                    mobileResult.Data = ekstre;
                    mobileResult.IsSuccess = true;
                    mobileResult.Message = "OK";
                }
                else
                {
                    mobileResult.IsSuccess = false;
                    mobileResult.Message = "Cariye ait yaşlandırma bilgisi bulunmamaktadır.";
                }
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Returns the lines of one slip, identified by type and number, in line order (sirano).
        /// </summary>
        [Route("get-cari-ekstre-detay-liste")]
        [HttpGet]
        public MobileResult GetCariEkstreDetayList(int tipi, int fisno)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                // Both keys are passed as parameters, and NoLock reads without taking shared
                // locks.
                var sql = $@"
SELECT sirano, aciklama, miktar, birim_kodu, bfiyat, isk_1, isk_2, isk_3, isk_4, isk_5, net_tutar, barkodu FROM vr_stok_ekstre_detay with(NoLock) 
WHERE tipi = @tipi AND fisno = @fisno ORDER BY sirano";
                var result = dbCon.Query(sql, new { tipi, fisno }).ToList();
                dbCon.Close();
                dbCon.Dispose();

                mobileResult.Data = result;
                mobileResult.IsSuccess = true;
                mobileResult.Message = "OK";
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        #endregion
        #region Fiş

        /// <summary>
        /// Saves a list of lines as one new slip. The first line supplies the type, POS, document
        /// series and document number. A new slip number is drawn and stamped on every line before
        /// all the lines are inserted together.
        /// </summary>
        [Route("fis-kayit")]
        [HttpPost]
        public MobileResult FisKayit(List<te_fis_detay> Data)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                dbCon.Open();
                using (SqlTransaction transaction = dbCon.BeginTransaction())
                {
                    try
                    {
                        // An empty list makes FirstOrDefault return null and this line throw, so
                        // the transaction rolls back and the error is returned.
                        var tip = Data.FirstOrDefault().tipi;
                        var posno = Data.FirstOrDefault().posno;
                        // The slip number is drawn per slip type and POS inside the transaction,
                        // so a rollback undoes it. Convert.ToInt32 turns a null posno into 0.
                        var fisno = GetFisNo(transaction, (FisTip)tip, Convert.ToInt32(posno));
                        string belge_seri = Data.FirstOrDefault().belge_seri;
                        string belge_no = Data.FirstOrDefault().belge_no;

                        // When a document series is given, the last-document row for that series,
                        // type and POS is updated to this document number before the lines are
                        // written.
                        if (!string.IsNullOrEmpty(belge_seri))
                        {
                            dbCon.Execute("update tb_sonbelge set belge_no=@belge_no where belge_seri=@belge_seri and tipi=@tipi and posno=@posno", new { belge_seri, belge_no, tipi = tip, posno }, transaction: transaction);
                        }

                        // All lines share the new slip number, and each is marked with kayit 1.
                        Data.ForEach(x => x.fisno = fisno);
                        Data.ForEach(x => x.kayit = 1);
                        dbCon.Insert(Data, transaction: transaction);
                        transaction.Commit();

                        dbCon.Close();
                        dbCon.Dispose();

                        mobileResult.IsSuccess = true;
                        mobileResult.Message = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        ExFill(ex, mobileResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        /// <summary>
        /// Saves a count as one new slip. It works like FisKayit but does not update the
        /// last-document table.
        /// </summary>
        [Route("yeni-sayim")]
        [HttpPost]
        public MobileResult YeniSayim(List<te_fis_detay> Data)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);

                dbCon.Open();
                using (SqlTransaction transaction = dbCon.BeginTransaction())
                {
                    try
                    {
                        // The type and POS of the first line choose the number sequence, and an
                        // empty list throws here and rolls back.
                        var fisno = GetFisNo(transaction, (FisTip)Data.FirstOrDefault().tipi, Convert.ToInt32(Data.FirstOrDefault().posno));

                        Data.ForEach(x => x.fisno = fisno);
                        // tarih is set to today's date with no time, and ekleme_tarih to the
                        // current time. Both come from the server clock, and client values are
                        // overwritten.
                        Data.ForEach(x => x.tarih = DateTime.Today);
                        Data.ForEach(x => x.ekleme_tarih = DateTime.Now);
                        Data.ForEach(x => x.kayit = 1);
                        dbCon.Insert(Data, transaction: transaction);
                        transaction.Commit();

                        dbCon.Close();
                        dbCon.Dispose();

                        mobileResult.IsSuccess = true;
                        mobileResult.Message = string.Empty;
                    }
                    catch (Exception ex)
                    {
                        transaction.Rollback();
                        ExFill(ex, mobileResult);
                    }
                }
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }
        #endregion

        #region Tasarım
        /// <summary>
        /// Seçilen tasarım klasöründeki frx dosyalarının listesi.
        /// </summary>
        /// <param name="klasorTip">TasarimTip</param>
        /// <returns>Frx Listesi</returns>
        [Route("get-tasarim-liste")]
        [HttpGet]
        public MobileResult GetTasarimListe(int klasorTip)
        {
            MobileResult mobileResult = new MobileResult();
            try
            {
                base.Load(Request);
                // The data name from the request selects the company, and the company's AnaDizin
                // is the root of the design folders.
                var dataName = base.GetDataName(Request);
                Sirket sirket = WsBaglanFirma(dataName, 1);

                // The folder is the company root followed by the relative path for the requested
                // design type.
                string dizin = sirket.AnaDizin + ConvertF.GetFrxYol((TasarimTip)klasorTip);
                // Only the top level of the folder is searched. A missing folder throws, and the
                // catch reports it through ExFill.
                string[] filePaths = Directory.GetFiles(dizin, "*.frx");
                List<VallavexFrx> frxList = new();
                foreach (string item in filePaths)
                {
                    // Each entry gives the file name for display and the full server path.
                    frxList.Add(new()
                    {
                        FrxAd = Path.GetFileName(item),
                        FrxYol = item
                    });
                }

                mobileResult.Data = frxList;
                mobileResult.IsSuccess = true;
                // Unlike the other actions, success carries Load's Message, which may be
                // non-empty.
                mobileResult.Message = Message;
            }
            catch (Exception ex)
            {
                ExFill(ex, mobileResult);
            }
            return mobileResult;
        }

        #endregion
    }
}
