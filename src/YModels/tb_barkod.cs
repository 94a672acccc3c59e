/*
 * Dapper.Contrib row shape for tb_barkod, holding a barcode string with nullable refno, birimno
 * and fiyatno numbers; the byte fields hold 0 to 255.
 */
using Dapper.Contrib.Extensions;

namespace ellefen.YModels
{
    [Table("tb_barkod")]
    public class tb_barkod
    {
        public string barkodu { get; set; }
        public int? refno { get; set; }
        public byte? bartip { get; set; }
        public int? birimno { get; set; }
        public int? fiyatno { get; set; }
        public byte? oncelik { get; set; }
        public byte? cari { get; set; }
        public string urun_ozellik { get; set; }
    }
}
