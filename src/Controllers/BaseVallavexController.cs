/*
 * Supplies the request setup and data helpers shared by the API controllers. Load reads an INI
 * path from raviyol.txt under bin and loads the company list and default connection string. It
 * then sets dbCon from the posno header's tb_pos entry or from the data header, and Param from the
 * kno header's tb_param row. GetCount and GetGenelTable call Load themselves, while GetFis,
 * GetSonKod and GetSonRef use dbCon as an earlier Load left it. GetFisNo uses the transaction's
 * own connection, WsBaglanFirma opens a Sirket for the name GetDataName returns, and ExFill turns
 * exceptions into failed results.
 */
using ellefen.Models;
using ellefen.YModels;
using System;
using System.Linq;
using System.Web.Http;
using Dapper;
using System.Data.SqlClient;
using System.IO;
using System.Net.Http;
using PetekKernel;

namespace ellefen.Controllers
{
    public class BaseVallavexController : ApiController
    {
        public string Message { get; set; }
        public string VallavexFirma { get; set; }
        /// <summary>
        /// Comma-split vallavex_firmalar values: the first entry is the default database, and the
        /// whole list limits what the data header may name.
        /// </summary>
        public string[] VallavexFirmalar { get; set; }
        public string VallavexIp { get; set; }

        public string DefaultConnectionString { get; set; }
        public string DefaultFirmaConnectionString { get; set; }

        public string ConnectionString { get; set; }
        public tb_param Param { get; set; }

        /// <summary>
        /// Connection the query helpers use: the per-pos string from tb_pos when one is found,
        /// otherwise a fresh GetConnection result.
        /// </summary>
        public SqlConnection dbCon { get; set; }


        public void LoadIni(string yol)
        {
            string firma = ReadIni.IniReadValue(yol, "connect", "vallavex_firmalar");
            // Split keeps surrounding spaces, so 'a, b' yields 'a' and ' b', and a data header of
            // 'b' would then fail the list check in GetConnection.
            VallavexFirmalar = firma.Split(',');
            VallavexFirma = VallavexFirmalar[0];
            VallavexIp = ReadIni.IniReadValue(yol, "connect", "vallavex_ip");
            DefaultConnectionString = ReadIni.IniReadValue(yol, "connect", "baglanti");
        }


        public void Load(HttpRequestMessage Request)
        {

            var vallavexYol = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "bin");
            string yol = "";
            if (File.Exists(Path.Combine(vallavexYol, "raviyol.txt")))
            {
                yol = File.ReadAllText(Path.Combine(vallavexYol, "raviyol.txt"));
            }
            LoadIni(yol);

            string w_posno = "";
            string w_kno = "";
            if (Request.Headers.Contains("posno"))
            {
                w_posno = Request.Headers.GetValues("posno").First();

            }
            if (Request.Headers.Contains("kno"))
            {
                w_kno = Request.Headers.GetValues("kno").First();

            }

            // Throws when a non-empty data header is not in VallavexFirmalar, so Load fails before
            // any query runs.
            DefaultFirmaConnectionString = GetConnection(Request)?.ConnectionString;

            // A positive posno looks up that pos's own connection string; when no row or an empty
            // value comes back, dbCon stays null for the fallback below.
            if (ConvertF.IntX(w_posno) > 0)
            {
                var cfirma = new SqlConnection(DefaultFirmaConnectionString);
                string tcp = cfirma?.Query<string>("select baglanti from tb_pos where posno=@posno", new { posno = w_posno }).FirstOrDefault();
                if (!string.IsNullOrEmpty(tcp))
                {
                    dbCon = new SqlConnection(tcp);
                }
            }

            if (ConvertF.IntX(w_kno) > 0)
            {
                var cfirma = new SqlConnection(DefaultFirmaConnectionString);
                // When no row matches, Param keeps whatever value it already had.
                var p = cfirma?.Query<tb_param>("select * from tb_param where kullanicino=@kno", new { kno = w_kno }).FirstOrDefault();
                if (p != null)
                {
                    Param = p;
                }
            }

            if(dbCon==null)
            {
                dbCon = GetConnection(Request);
            }
        }

        /// <summary>
        /// kullanicino is not read. The P fields are set through the type before a P is built over
        /// the connected Sirket, so they hold the values from the latest call.
        /// </summary>
        public Sirket WsBaglanFirma(string firma_kodu,int kullanicino=1)
        {
            Sirket sirket = new Sirket(BaglanY.Uygulama, firma_kodu);
            sirket.Baglan();

            P.VallavexFirma = firma_kodu;
            P.VallavexKullanici = "petek";
            new P(sirket).Getir(P.VallavexKullanici);

            return sirket;
        }

        /// <summary>
        /// A non-empty data header must equal a VallavexFirmalar entry, ignoring case, and then
        /// replaces InitialCatalog in the default connection string. Otherwise the text 'sistem;'
        /// becomes the first company name: with firmalar 'a,b', 'Initial Catalog=sistem;' turns
        /// into 'Initial Catalog=a;', and a string without 'sistem;' is used unchanged.
        /// </summary>
        SqlConnection GetConnection(HttpRequestMessage Request)
        {
            if (Request.Headers.Contains("data"))
            {
                var w_data = Request.Headers.GetValues("data").First();
                if (!string.IsNullOrEmpty(w_data))
                {
                    if (!VallavexFirmalar.Contains(w_data, StringComparer.OrdinalIgnoreCase))
                    {
                        throw new Exception("'" + w_data + "' firması tanımlı değil.");
                    }
                    var builder = new SqlConnectionStringBuilder(DefaultConnectionString);
                    builder.InitialCatalog = w_data;
                    return new SqlConnection(builder.ConnectionString);
                }
            }
            return new SqlConnection(DefaultConnectionString.Replace("sistem;", VallavexFirma + ";"));
        }
        /// <summary>
        /// Makes the same choice as GetConnection, a non-empty data header over the first
        /// configured name, but does not check the list itself.
        /// </summary>
        public string GetDataName(HttpRequestMessage Request)
        {
            string res = VallavexFirma;

            if (Request.Headers.Contains("data"))
            {
                var w_data = Request.Headers.GetValues("data").First();
                if (!string.IsNullOrEmpty(w_data))
                {
                    return w_data;
                }
            }
            return res;
        }
        /// <summary>
        /// Fills and returns the same MR instance; Message gets the stack trace, a newline, then
        /// the exception text.
        /// </summary>
        public MobileResult ExFill(Exception ex, MobileResult MR)
        {
            MR.Message = ex.StackTrace;
            MR.Message += Environment.NewLine;
            MR.Message += ex.Message;
            MR.IsSuccess = false;
            return MR;
        }
        /// <summary>
        /// where is appended after one space as SQL text, so it carries its own keyword. For
        /// example, GetCount("tb_pos", "where posno&gt;0") runs 'select coalesce(count(*),0) from
        /// tb_pos where posno&gt;0'. dbCon is closed and disposed after the query, so every call
        /// needs a fresh Load, which both helpers run first.
        /// </summary>
        public MobileResult GetCount(string tableName,string where = "")
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                var res = dbCon.Query<int>("select coalesce(count(*),0) from " + tableName +" "+ where).FirstOrDefault();
                dbCon.Close();
                dbCon.Dispose();
                MR.Data = res;
                MR.IsSuccess = true;
                MR.Message = string.Empty;
            }
            catch (Exception ex)
            {
                ExFill(ex, MR);
            }
            return MR;
        }
        /// <summary>
        /// Returns Dapper dynamic rows, one per table row, with the same where handling and
        /// connection disposal as GetCount.
        /// </summary>
        public MobileResult GetGenelTable(string tableName, string where = "")
        {
            MobileResult MR = new MobileResult();
            try
            {
                Load(Request);
                var res = dbCon.Query("select * from " + tableName + " " + where).ToList();
                dbCon.Close();
                dbCon.Dispose();
                MR.Data = res;
                MR.IsSuccess = true;
                MR.Message = string.Empty;
            }
            catch (Exception ex)
            {
                ExFill(ex, MR);
            }
            return MR;
        }

        public string GetSonKod(SqlTransaction trs, Tablo t)
        {
            var p = new DynamicParameters();
            p.Add("@return_value", dbType: System.Data.DbType.String, direction: System.Data.ParameterDirection.ReturnValue);
            p.Add("@tipi", ((int)t));
            p.Add("@guncelle", 1);
            p.Add("@skod", "");
            p.Add("@sonkod");
            // Adding @sonkod again replaces the earlier entry of that name, which leaves it as a
            // 20-character string output.
            p.Add("@sonkod", dbType: System.Data.DbType.String, direction: System.Data.ParameterDirection.Output, size: 20);
            dbCon.Execute("sp_sonkod", p, transaction: trs, commandType: System.Data.CommandType.StoredProcedure);
            var result = p.Get<string>("@sonkod");
            return result;
        }
        /// <summary>
        /// The number arrives as sp_sonfisno's return value rather than an output parameter, and
        /// the call runs on trs.Connection, not dbCon.
        /// </summary>
        public int GetFisNo(SqlTransaction trs, Models.FisTip t, int posno)
        {
            var p = new DynamicParameters();
            p.Add("@posno", posno);
            p.Add("@tipi", ((int)t));
            p.Add("@guncelle", 1);
            p.Add("@sonfis", dbType: System.Data.DbType.Int32, direction: System.Data.ParameterDirection.ReturnValue);
            trs.Connection.Execute("sp_sonfisno", p, transaction: trs, commandType: System.Data.CommandType.StoredProcedure);
            var result = p.Get<int>("@sonfis");
            return result;
        }
        public int GetSonRef(SqlTransaction trs, Tablo t)
        {
            // The update comes first and holds the counter row until the transaction ends, so a
            // concurrent transaction waits for it and then reads the next number.
            dbCon.Execute("update tb_sonref set refno=coalesce(refno,0)+1 where tablo=@tablo", new { tablo = (int)t }, transaction: trs);
            // Reading inside the same transaction sees the increment just made; a tablo with no
            // tb_sonref row updates nothing, and FirstOrDefault yields 0.
            int su_an = dbCon.Query<int>("select refno from tb_sonref where tablo=@tablo", new { tablo = (int)t }, transaction: trs).FirstOrDefault();
            return su_an;
        }


        /// <summary>
        /// First checks that any row exists for ettn and tipi, then that one of them has bag_fisno
        /// set. Only a linked row sets IsSuccess true and is returned. A missing or unlinked row
        /// returns null with IsSuccess false and a message that starts with mesajBaslik.
        /// </summary>
        public te_fis_detay GetFis(ref MobileResult MR,int tipi,string ettn,string mesajBaslik)
        {
            var fis = dbCon.Query<te_fis_detay>("select * from te_fis_detay where ettn_no=@ettn_no and tipi=@tipi", new { ettn_no = ettn, tipi = tipi }).FirstOrDefault();
            if (fis != null)
            {
                fis = dbCon.Query<te_fis_detay>("select * from te_fis_detay where ettn_no=@ettn_no and tipi=@tipi and bag_fisno is not null", new { ettn_no = ettn, tipi = tipi }).FirstOrDefault();
                if (fis != null)
                {
                    MR.IsSuccess = true;
                }
                else
                {
                    MR.IsSuccess = false;
                    MR.Message = mesajBaslik + " kaydı henüz entegre edilmedi. Daha sonra raporlardan işleminizi gerçekleştirebilirsiniz.";
                }
            }
            else
            {
                MR.IsSuccess = false;
                MR.Message = mesajBaslik + " kaydı henüz sunucuya aktarılmadı. Daha sonra raporlardan işleminizi gerçekleştirebilirsiniz.";
            }
            return fis;
        }

    }
}
