/*
 * Serves four GET endpoints under the yonetici route prefix. Each one first calls the inherited
 * Load with the incoming request and wraps its outcome in a MobileResult. Control reports success
 * from the inherited Message alone. The three report actions each run one fixed aggregate SQL
 * query through Dapper on the inherited dbCon, close and dispose that connection, and return the
 * rows as Data. Any exception inside a try block is passed to ExFill together with that action's
 * result object.
 */
using Dapper;
using ellefen.Models;
using System;
using System.Linq;
using System.Web.Http;

namespace ellefen.Controllers
{
    [RoutePrefix("yonetici")]
    public class YoneticiController : BaseVallavexController
    {
        [Route("control")]
        [HttpGet]
        public MobileResult Control()
        {
            MobileResult result = new MobileResult();

            try
            {
                Load(this.Request);

                // Success depends only on Message after Load: null or "" gives IsSuccess true,
                // while any text gives false and is handed back unchanged as Message.
                result.IsSuccess = string.IsNullOrEmpty(Message);
                result.Message = Message;
            }
            catch (Exception ex)
            {
                ExFill(ex, result);
            }
            return result;
        }

        [Route("banka-ekstre-hizli")]
        public MobileResult GetBankaEkstreHizli()
        {
            MobileResult result = new MobileResult();
            try
            {
                Load(this.Request);

                // The Dapper arguments mean no parameters, no transaction, buffered results and
                // the default timeout. The left join keeps view rows whose bankano has no tb_banka
                // match, giving them a null adi, and sums borc, alacak, dborc and dalacak once per
                // bankano and name pair.
                var list = dbCon.Query("select vbeh.bankano,tb.banka_adi as adi,sum(vbeh.borc)borc,sum(vbeh.alacak)alacak,sum(vbeh.dborc)dborc,sum(vbeh.dalacak)dalacak from vr_banka_ekstre_hizli as vbeh left join tb_banka as tb on tb.bankano=vbeh.bankano group by vbeh.bankano,tb.banka_adi order by bankano asc", null, null, true, null).ToList();

                // ToList has already read every row into memory, so closing and disposing the
                // connection here leaves the returned list intact.
                dbCon.Close();
                dbCon.Dispose();
                result.Data = list;
                result.IsSuccess = true;
                result.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, result);
            }
            return result;
        }

        [Route("kasa-ekstre-hizli")]
        public MobileResult GetKasaEkstreHizli()
        {
            MobileResult result = new MobileResult();
            try
            {
                Load(this.Request);

                // This is the same shape as the bank query, grouped by kasano against tb_kasa, so
                // an unmatched kasano also yields a null adi.
                var list = dbCon.Query("select vbeh.kasano,tb.kasa_adi as adi,sum(vbeh.borc)borc,sum(vbeh.alacak)alacak,sum(vbeh.dborc)dborc,sum(vbeh.dalacak)dalacak from vr_kasa_ekstre_hizli as vbeh left join tb_kasa as tb on tb.kasano=vbeh.kasano group by vbeh.kasano,tb.kasa_adi order by kasano asc", null, null, true, null).ToList();

                dbCon.Close();
                dbCon.Dispose();
                result.Data = list;
                result.IsSuccess = true;
                result.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, result);
            }
            return result;
        }

        [Route("ravipos-hizli")]
        public MobileResult GetRaviposHizli()
        {
            MobileResult result = new MobileResult();
            try
            {
                Load(this.Request);

                // The tipi codes 761, 762 and 764 are written as literals, and they equal
                // FisTip.PosSatis, PosSIade and PosASiparis. Totals come back per posno, tipi and
                // belge_tip, ordered by posno only.
                var list = dbCon.Query("select sum(net_tutar)net_tutar,posno,tipi,belge_tip from te_fis_detay where dr_tip=10 and tipi in (761,762,764) group by posno,tipi,belge_tip order by posno", null, null, true, null).ToList();

                dbCon.Close();
                dbCon.Dispose();
                result.Data = list;
                result.IsSuccess = true;
                result.Message = string.Empty;

            }
            catch (Exception ex)
            {
                ExFill(ex, result);
            }
            return result;
        }
    }
}
