/*
 * Dapper.Contrib row shape for tb_stok_birim, holding nullable stokno, birimno, oncelik, pasif and
 * three double? values.
 */
using Dapper.Contrib.Extensions;

namespace ellefen.YModels
{
    [Table("tb_stok_birim")]
    public class tb_stok_birim
    {
        public int? stokno { get; set; }
        public int? birimno { get; set; }
        public byte? oncelik { get; set; }
        public byte? pasif { get; set; }
        public double? katsayi { get; set; }
        public double? katsayi2 { get; set; }
        public double? agirlik { get; set; }
    }
}
