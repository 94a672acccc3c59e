/*
 * Maps rows of te_fis_detay for Dapper. Plain Query calls in GetFis fill it by matching column
 * names to these properties, and the Table and Key attributes serve Dapper.Contrib's CRUD helpers.
 * GetFis selects rows by ettn_no and tipi and treats a non-null bag_fisno as the link to the
 * target document, whose type is bag_tipi. Every column except arefno is nullable, so readers must
 * handle null, as the Convert calls in FisKontrolController do for bag_tipi.
 */
using Dapper.Contrib.Extensions;
using System;

namespace ellefen.Models
{
    /// <summary>
    /// Dapper.Contrib takes the table name from this attribute; hand-written queries name the table
    /// themselves.
    /// </summary>
    [Table("te_fis_detay")]
    public class te_fis_detay
    {
        /// <summary>
        /// With [Key], Dapper.Contrib treats arefno as generated by the database: Insert leaves it
        /// out and returns the new value, and Update and Delete match rows on it.
        /// </summary>
        [Key]
        public long arefno { get; set; }
        public int? posno { get; set; }
        /// <summary>
        /// Compared with the tipi query argument in GetFis, together with ettn_no.
        /// </summary>
        public short? tipi { get; set; }
        public int? fisno { get; set; }
        public DateTime? tarih { get; set; }
        public byte? aktarim { get; set; }
        public byte? entegre { get; set; }
        public int? carino { get; set; }
        public int? bankano { get; set; }
        public int? subeno { get; set; }
        public int? kasano { get; set; }
        public int? depono { get; set; }
        public int? xdepono { get; set; }
        public int? saticino { get; set; }
        public int? stokno { get; set; }
        public string barkodu { get; set; }
        public string seri_kodu { get; set; }
        public short? belge_tip { get; set; }
        public string belge_seri { get; set; }
        public string belge_no { get; set; }
        /// <summary>
        /// The value the check endpoints receive as ettn. GetFis takes the first row that matches
        /// it and tipi, so several rows may share it.
        /// </summary>
        public string ettn_no { get; set; }
        public DateTime? vade_tarih { get; set; }
        public string aciklama { get; set; }
        public string fis_not { get; set; }
        public byte? dr_tip { get; set; }
        public byte? ia_tip { get; set; }
        public byte? gc_tip { get; set; }
        public double? miktar { get; set; }
        public int? birimno { get; set; }
        public double? katsayi { get; set; }
        public double? katsayi2 { get; set; }
        public int? fiyatno { get; set; }
        public double? bfiyat { get; set; }
        public double? btutar { get; set; }
        public double? tutar { get; set; }
        public byte? kdv_tip { get; set; }
        public double? kdv_orn { get; set; }
        public double? isk_1 { get; set; }
        public double? isk_2 { get; set; }
        public double? isk_3 { get; set; }
        public double? isk_4 { get; set; }
        public double? isk_5 { get; set; }
        public double? isk_g1 { get; set; }
        public double? isk_g2 { get; set; }
        public double? isk_g3 { get; set; }
        public double? isk_g4 { get; set; }
        public double? isk_g5 { get; set; }
        public double? isk_tutar_1 { get; set; }
        public double? isk_tutar_2 { get; set; }
        public double? isk_tutar_3 { get; set; }
        public double? isk_tutar_4 { get; set; }
        public double? isk_tutar_5 { get; set; }
        public double? isk_tutar_g1 { get; set; }
        public double? isk_tutar_g2 { get; set; }
        public double? isk_tutar_g3 { get; set; }
        public double? isk_tutar_g4 { get; set; }
        public double? isk_tutar_g5 { get; set; }
        public double? isk_tutar { get; set; }
        public double? isk_tutar_g { get; set; }
        public double? ara_tutar { get; set; }
        public double? kdv_tutar { get; set; }
        public double? net_tutar { get; set; }
        public double? net_fiyat { get; set; }
        public int? dovizno { get; set; }
        public double? alinan { get; set; }
        public byte? od_tip { get; set; }
        public short? ekleyen { get; set; }
        public DateTime? ekleme_tarih { get; set; }
        public short? silen { get; set; }
        public DateTime? silme_tarih { get; set; }
        public byte? pesin { get; set; }
        public byte? kayit { get; set; }
        public byte? yz_tip { get; set; }
        public byte? sip_yaz { get; set; }
        public byte? ipt_yaz { get; set; }
        public short? masano { get; set; }
        public double? otv_orn { get; set; }
        public double? otv_tutar { get; set; }
        public double? stp_orn { get; set; }
        public double? stp_tutar { get; set; }
        public double? tev_orn { get; set; }
        public double? tev_tutar { get; set; }
        public int? sip_fisno { get; set; }

        public short? sip_sirano { get; set; }
        public double? sip_miktar { get; set; }
        public string seri_detay { get; set; }
        public double? dkur { get; set; }
        public double? dfiyat { get; set; }

        /// <summary>
        /// The check endpoints convert it with Convert.ToInt16 and cast it to PetekKernel.FisTip;
        /// null becomes 0.
        /// </summary>
        public short? bag_tipi { get; set; }

        /// <summary>
        /// Null until linked. While it is null, GetFis reports the document as not yet integrated;
        /// otherwise it hands this number to the table lookup.
        /// </summary>
        public int? bag_fisno { get; set; }
        public double? sgk_orn { get; set; }
        public double? sgk_tutar { get; set; }
        public double? miktar_b { get; set; }
        public double? bor_orn { get; set; }
        public double? bor_tutar { get; set; }
        public byte? isk_tip { get; set; }
        public double? ind_tutar { get; set; }
        public string satir_not { get; set; }
        public byte? kamp_tip { get; set; }
        public long? kamp_arefno { get; set; }
        public byte? smarketno { get; set; }
        public string gib_no { get; set; }
        public double? islem_puan { get; set; }
        public short? aktif_adres { get; set; }
        public int? basvuruno { get; set; }
    }

}
