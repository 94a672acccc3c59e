/*
 * Carries a barcode string, one tb_stok record and its list of tb_stok_fiyat rows together in one
 * object.
 */
using ellefen.YModels;
using System.Collections.Generic;

namespace ellefen.Models
{
    public class StokRequest
    {
        public string Barkod { get; set; }
        public tb_stok Stok { get; set; }
        public List<tb_stok_fiyat> StokFiyatListe { get; set; }
    }
}
