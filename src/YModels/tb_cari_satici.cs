/*
 * Dapper.Contrib row shape for tb_cari_satici, pairing nullable carino and saticino with a byte
 * oncelik.
 */
using Dapper.Contrib.Extensions;

namespace ellefen.YModels
{
    [Table("tb_cari_satici")]
    public class tb_cari_satici
    {
        public int? carino { get; set; }
        public int? saticino { get; set; }
        public byte? oncelik { get; set; }
    }
}
