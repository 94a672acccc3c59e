/*
 * Plain class of nullable numbers, byte flags, strings and dates, with no Table attribute and no
 * Dapper.Contrib using. Its property names must match column names for Dapper to fill them from a
 * query.
 */
using System;

namespace ellefen.YModels
{
    public class tb_param
    {
        public short? kullanicino { get; set; }
        public int? subeno { get; set; }
        public int? depono { get; set; }
        public int? kasano { get; set; } 
        public int? bankano { get; set; }
        public int? dovizno { get; set; }
        public int? saticino { get; set; }
        /// <summary>
        /// The byte? flags hold 0 to 255; null means the value was NULL or never set.
        /// </summary>
        public byte? ozel { get; set; }
        public byte? vallavex_posac { get; set; }
        public byte? vallavex_resac { get; set; }
        public byte? vallavex_kios { get; set; }
        public byte? urun_ipt_y { get; set; }
        public byte? iptal_y { get; set; }
        public byte? rapor_y { get; set; }
        public byte? gunluk_kasa { get; set; }
        public byte? takvim_ac { get; set; }
        public int? carino { get; set; }
        public string islem_kod { get; set; }
        public byte? cikis_y { get; set; }
        /// <summary>
        /// islem_y starts at 0 rather than null, so a new instance, or one filled by a query that
        /// has no islem_y column, reports 0 here while the other flags report null.
        /// </summary>
        public byte? islem_y { get; set; } = 0;
        public int? depono_i { get; set; }
        public short? pos_islem { get; set; }
        public int? pos_yetki { get; set; }
        public byte? yeni_siparis { get; set; }
        public int? kcarino { get; set; }
        public short? ekleyen { get; set; }
        public DateTime? ekleme_tarih { get; set; }
        public short? duzelten { get; set; }
        public DateTime? duzeltme_tarih { get; set; }
        public string belge_yetki { get; set; }
        public byte? afiyat_acik { get; set; }
        public byte? ikram_y { get; set; }
        public string fiyat_yetki { get; set; }
        public byte? sfiyat_sec { get; set; }
        public byte? sfiyat_acik { get; set; }
        public byte? yeni_stok { get; set; }
        public byte? yeni_cari { get; set; }
    }
}
