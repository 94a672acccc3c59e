/*
 * Answers four GET checks under vallavex-m/kontrol on whether a document sent with a given tipi
 * and ettn has a FaturaTb, IrsaliyeTb, BankaFisTb or KasaFisTb record behind it. Each endpoint
 * runs the same chain. Load picks the database, GetFis requires a te_fis_detay row with bag_fisno,
 * and WsBaglanFirma connects a Sirket for the request's company. The table object is then fetched
 * with bag_tipi and bag_fisno, and its KayitVar chooses between OK and a not-found message. Any
 * exception becomes a failed result through ExFill.
 */
using System;

using System.Web.Http;
using Dapper;
using PetekKernel;
using FastReport;
using ellefen.Models;

namespace ellefen.Controllers
{
    [RoutePrefix("vallavex-m/kontrol")]
    public class FisKontrolController : BaseVallavexController
    {
        public FisKontrolController()
        {
        }

        [HttpGet]
        [Route("fatura-kontrol")]
        public MobileResult FaturaKontrol(int tipi,string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);

                // The last argument prefixes GetFis's failure messages. GetFis returns null
                // whenever it fails, so fis is only read inside the IsSuccess check below.
                var fis = GetFis(ref MR, tipi, ettn, "Fatura");

                if (MR.IsSuccess)
                {
                    // Same name that GetConnection accepted during Load: the data header if set,
                    // else the first configured company.
                    var firmaname = GetDataName(Request);
                  
                    Sirket sirket = WsBaglanFirma(firmaname);

                    // Convert maps a null bag_tipi to 0, so such a row is looked up as type 0;
                    // bag_fisno is non-null because GetFis filtered on it.
                    FaturaTb tb = new FaturaTb(sirket).Getir((PetekKernel.FisTip)Convert.ToInt16(fis.bag_tipi), Convert.ToInt32(fis.bag_fisno));
                    // KayitVar alone decides the outcome; the IsSuccess that GetFis set is
                    // overwritten either way.
                    if (tb.KayitVar)
                    {
                        MR.IsSuccess = true;
                        MR.Message = "OK";
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Fatura kaydı bulunamadı.";
                    }
                  


                }
            }
            catch (Exception ex )
            {
                // ExFill overwrites any message GetFis left, so the caller receives the stack
                // trace and exception text in MR.Message.
                ExFill(ex, MR);
            }
            return MR;

        }

        [HttpGet]
        [Route("irsaliye-kontrol")]
        public MobileResult IrsaliyeKontrol(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                var fis = GetFis(ref MR, tipi, ettn,"İrsaliye");

                if (MR.IsSuccess)
                {
                    var firmaname = GetDataName(Request);

                    Sirket sirket = WsBaglanFirma(firmaname);
                    // Unlike the FaturaTb check, the type and number here travel in a FisKey
                    // passed to Getir.
                    int fisno = Convert.ToInt32(fis.bag_fisno);
                    var k = new FisKey()
                    {
                        tipi = (PetekKernel.FisTip)Convert.ToInt16(fis.bag_tipi),
                        yeni = false,
                        fisno = fisno
                    };
                    IrsaliyeTb tb = new IrsaliyeTb(sirket);
                    tb.Getir(k);
                    if (tb.KayitVar)
                    {
                        MR.IsSuccess = true;
                        MR.Message = "OK";
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "İrsaliye kaydı bulunamadı.";
                    }
                    


                }
            }
            catch (Exception ex)
            {
                ExFill(ex, MR);
            }
            return MR;

        }


        [HttpGet]
        [Route("banka-kontrol")]
        public MobileResult BankaKontrol(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                var fis = GetFis(ref MR, tipi, ettn, "Banka fiş");

                if (MR.IsSuccess)
                {
                    var firmaname = GetDataName(Request);

                    Sirket sirket = WsBaglanFirma(firmaname);
                    int fisno = Convert.ToInt32(fis.bag_fisno);
                    var k = new FisKey()
                    {
                        tipi = (PetekKernel.FisTip)Convert.ToInt16(fis.bag_tipi),
                        yeni = false,
                        fisno = fisno
                    };

                    // BankaFisTb receives the key both in its constructor and in Getir.
                    BankaFisTb tb = new BankaFisTb(sirket,k);
                    tb.Getir(k);
                    if (tb.KayitVar)
                    {
                        MR.IsSuccess = true;
                        MR.Message = "OK";
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Banka fiş kaydı bulunamadı.";
                    }
                    


                }
            }
            catch (Exception ex)
            {
                ExFill(ex, MR);
            }
            return MR;

        }


        [HttpGet]
        [Route("kasa-kontrol")]
        public MobileResult KasaKontrol(int tipi, string ettn)
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                var fis = GetFis(ref MR, tipi, ettn, "Kasa fiş");

                if (MR.IsSuccess)
                {
                    var firmaname = GetDataName(Request);

                    Sirket sirket = WsBaglanFirma(firmaname);
                    int fisno = Convert.ToInt32(fis.bag_fisno);
                    var k = new FisKey()
                    {
                        tipi = (PetekKernel.FisTip)Convert.ToInt16(fis.bag_tipi),
                        yeni = false,
                        fisno = fisno
                    };

                    // Same key handling as the bank check, with KasaFisTb.
                    KasaFisTb tb = new KasaFisTb(sirket, k);
                    tb.Getir(k);
                    if (tb.KayitVar)
                    {
                        MR.IsSuccess = true;
                        MR.Message = "OK";
                    }
                    else
                    {
                        MR.IsSuccess = false;
                        MR.Message = "Kasa fiş kaydı bulunamadı.";
                    }
                   


                }
            }
            catch (Exception ex)
            {
                ExFill(ex, MR);
            }
            return MR;

        }



    }
}
