/*
 * Dapper.Contrib row shape for tb_stok_fiyat; each object holds one fiyat for a stokno and
 * fiyatno, and StokRequest carries a list of them beside one tb_stok.
 */
using Dapper.Contrib.Extensions;
using System;

namespace ellefen.YModels
{
    [Table("tb_stok_fiyat")]
    public class tb_stok_fiyat
    {
        public int? stokno { get; set; }
        public int? fiyatno { get; set; }
        public double? fiyat { get; set; }
        public byte? fiyat_tip { get; set; }
        public byte? oncelik { get; set; }
        public byte? kilit { get; set; }
        /// <summary>
        /// birimno is double? here while tb_stok_birim and tb_barkod use int?, so comparing or
        /// copying between them needs a conversion.
        /// </summary>
        public double? birimno { get; set; }
        public byte? kdv_tip { get; set; }
        public byte? dovizno { get; set; }
        /// <summary>
        /// Five separate nullable doubles, each of which may be null independently.
        /// </summary>
        public double? isk_1 { get; set; }
        public double? isk_2 { get; set; }
        public double? isk_3 { get; set; }
        public double? isk_4 { get; set; }
        public double? isk_5 { get; set; }
        public short? ekleyen { get; set; }
        public DateTime? ekleme_tarih { get; set; }
        public short? duzelten { get; set; }
        public DateTime? duzeltme_tarih { get; set; }
        public double? fiyat_puan { get; set; }
    }
}
