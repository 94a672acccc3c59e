/*
 * Row shape for tb_stok used with Dapper.Contrib, where the Table attribute names the table. No
 * property carries Write(false), so every one of them is sent in inserts and updates. Every
 * property is nullable, so NULL columns arrive as null. Column names must match property names for
 * reads to fill them.
 */
using Dapper.Contrib.Extensions;
using System;

namespace ellefen.YModels
{
    [Table("tb_stok")]
    public class tb_stok
    {
        /// <summary>
        /// stokno shares its name and int? type with the stokno fields of tb_stok_birim,
        /// tb_stok_fiyat and vw_stok_t, so values pass between them without casts.
        /// </summary>
        public int? stokno { get; set; }
        public int? subeno { get; set; }
        public string stok_kodu { get; set; }
        public string stok_adi { get; set; }
        public string stok_adi_kisa { get; set; }
        public string stok_tanim { get; set; }
        public byte? iptal { get; set; }
        public byte? durum { get; set; }
        public byte? kart_tip { get; set; }
        public Int16? alis_gun { get; set; }
        public Int16? satis_gun { get; set; }
        /// <summary>
        /// Arithmetic on a null double? gives null under C# lifted operators, so sums over these
        /// fields need GetValueOrDefault or HasValue checks to avoid null results.
        /// </summary>
        public double? alis_kdv { get; set; }
        public double? satis_kdv { get; set; }
        public double? psatis_kdv { get; set; }
        public int? aktif_birim { get; set; }
        public int? aktif_alis { get; set; }
        public int? aktif_satis { get; set; }
        public byte? aktif_kisim { get; set; }
        public double? min_stok { get; set; }
        public double? max_stok { get; set; }
        public double? islem_puan { get; set; }
        public double? prim_oran { get; set; }
        public double? kar_oran { get; set; }
        public byte? receteli { get; set; }
        public double? fire_oran { get; set; }
        public double? otv_oran { get; set; }
        public int? carino { get; set; }
        public int? saticino { get; set; }
        public int? ureticino { get; set; }
        public int? depono { get; set; }
        public int? ana_stokno { get; set; }
        /// <summary>
        /// pluno is Int16?, narrower than the other numbers, so values above 32767 do not fit.
        /// </summary>
        public Int16? pluno { get; set; }
        public double? agirlik { get; set; }
        public double? kalori { get; set; }
        public string fiyat_grup { get; set; }
        public string koli_kodu { get; set; }
        public string sezon_kodu { get; set; }
        public string yetki_kodu { get; set; }
        public int? kategori_no { get; set; }
        public string grup_koduS { get; set; }
        public string ozel_koduS { get; set; }
        public string rapor_grupS { get; set; }
        public string ana_grupS { get; set; }
        public string tali_grupS { get; set; }
        public string alt_grupS { get; set; }
        public byte? terminal { get; set; }
        public byte? etiket_yaz { get; set; }
        public byte? hizli_menu { get; set; }
        public byte? hizli_sira { get; set; }
        public byte? fiyat_gir { get; set; }
        public byte? internet { get; set; }
        public int? internet_birim { get; set; }
        /// <summary>
        /// ekleyen, duzelten and silen are Int16? with DateTime? partners, the same types as in
        /// tb_cari, so values copy between the two classes directly.
        /// </summary>
        public Int16? ekleyen { get; set; }
        public DateTime? ekleme_tarih { get; set; }
        public Int16? duzelten { get; set; }
        public DateTime? duzeltme_tarih { get; set; }
        public Int16? silen { get; set; }
        public DateTime? silme_tarih { get; set; }
        public byte? coklu_urun { get; set; }
    }
}
