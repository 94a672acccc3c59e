/*
 * Extension helpers: one maps a design type to a relative report file path, and the other three
 * turn any object into an int, double or string, replacing every exception with a default value.
 */
using System;
using static ellefen.Models.Enums;

namespace ellefen.Models
{
    public static class ConvertF
    {
        public static string GetFrxYol(this TasarimTip t)
        {
            // An enum value with no case falls through and returns the empty string, not null.
            string x = "";
            switch (t)
            {
                case TasarimTip.CariEkstre: x =  @"\Tasarim\frxRapor\friCariSec\Hareket Ekstresi Detaylı.frx"; break;
                case TasarimTip.StokEtiket: x =  @"\Tasarim\frxEtiket\friStokSec"; break;
            }
            return x;
        }

        public static int IntX(this object obj)
        {
            // Null input throws inside the try and yields 0, as does text that is not a whole
            // number or is out of int range; for example "12" gives 12 and "1.5" gives 0.
            try{return Convert.ToInt32(obj.ToString()); }
            catch (Exception){return 0;}
        }

        public static double DblX(this object obj)
        {
            // Parsing follows the thread's current culture, so the decimal separator depends on
            // server settings.
            try { return Convert.ToDouble(obj.ToString()); }
            catch (Exception) { return 0; }
        }

        public static string StrX(this object obj)
        {
            try { return obj.ToString(); }
            catch (Exception) { return ""; }
        }
    }
}
