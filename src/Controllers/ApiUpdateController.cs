/*
 * Exposes GET update, which starts an updater executable at a fixed path with the -n argument when
 * that file exists, and reports the outcome in a MobileResult.
 */
using System.Diagnostics;
using System.IO;
using System.Web.Http;
using ellefen.Models;
namespace ellefen.Controllers
{
    public class ApiUpdateController : ApiController
    {
        [HttpGet]
        [Route("update")]
        public MobileResult Update()
        {
            MobileResult MR = new MobileResult();
            if (File.Exists(@"C:\Vallavex\vallavex-api-update.exe"))
            {
                Process p = new Process();
                p.StartInfo.FileName = @"C:\Vallavex\vallavex-api-update.exe";
                p.StartInfo.Arguments = "-n";
                p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                // Start returns without waiting for the updater to finish, so OK only means the
                // process was launched.
                p.Start();

                MR.IsSuccess = true;
                MR.Message = "OK";

            }
            else
            {
                // Both branches set IsSuccess true; only Message tells a launch apart from a
                // missing file.
                MR.IsSuccess = true;
                MR.Message = "Güncelleme Dosyası Bulunamadı.";
            }
            return MR;

        }



    }
}
