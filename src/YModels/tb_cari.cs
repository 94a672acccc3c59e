/*
 * Row shape for tb_cari used with Dapper.Contrib. The properties without attributes are read from
 * and written to tb_cari by name. The ones marked Write(false) at the end are left out of inserts
 * and updates, so they get values only when a read query returns columns of those names. Every
 * property is nullable, so a NULL column gives null rather than zero or a default date.
 */
using Dapper.Contrib.Extensions;
using System;

namespace ellefen.YModels
{
    [Table("tb_cari")]
    public class tb_cari
    {
        /// <summary>
        /// Dapper matches columns to these properties by name without regard to case, so a rename
        /// here needs the same rename or an alias in every query.
        /// </summary>
        public int? carino { get; set; }
        public int? subeno { get; set; }
        public string cari_kodu { get; set; }
        public string cari_unvani { get; set; }
        public string yetkili { get; set; }
        public string yetkili_tanim { get; set; }
        /// <summary>
        /// The byte? fields hold 0 to 255; a column value the mapper cannot convert to byte makes
        /// the read throw.
        /// </summary>
        public byte? iptal { get; set; }
        public byte? durum { get; set; }
        public byte? kart_tip { get; set; }
        public byte? cari_tip { get; set; }
        public string tc_kimlikno { get; set; }
        public int? ust_carino { get; set; }
        public int? ref_carino { get; set; }
        public byte? alis_fiyatno { get; set; }
        public byte? satis_fiyatno { get; set; }
        public int? flistno { get; set; }
        public Int16? alis_odm { get; set; }
        public Int16? satis_odm { get; set; }
        /// <summary>
        /// Fractional fields here are double?, so values are binary floating point, unlike the
        /// decimal? figures in vw_cari_t.
        /// </summary>
        public double? alis_isk { get; set; }
        public double? satis_isk { get; set; }
        public int? dovizno { get; set; }
        public byte? stopaj_oran { get; set; }
        public byte? puan_oran { get; set; }
        public byte? ihbarno { get; set; }
        public double? teminat { get; set; }
        public double? risk_tutar { get; set; }
        public byte? risk_kontrol { get; set; }
        public Int16? adres_sirano { get; set; }
        public string grup_koduC { get; set; }
        public string ozel_koduC { get; set; }
        public string rapor_grupC { get; set; }
        public string ana_grupC { get; set; }
        public string tali_grupC { get; set; }
        public string alt_grupC { get; set; }
        public string bolge_kodu { get; set; }
        public string yetki_kodu { get; set; }
        public int? aktif_satici { get; set; }
        public Int16? rut_gunu { get; set; }
        public Int16? ziyaret_gunu { get; set; }
        public byte? e_fatura { get; set; }
        public byte? e_irsaliye { get; set; }
        public byte? e_arsiv { get; set; }
        public byte? e_kurum { get; set; }
        public string fatura_unvan { get; set; }
        public string posta_kutu { get; set; }
        public string posta_kutu_irs { get; set; }
        public byte? senaryo_fat { get; set; }
        public byte? senaryo_irs { get; set; }
        public string web_sifre { get; set; }
        public byte? parcali_d { get; set; }
        public byte? acik_hesap { get; set; }
        public byte? taksit_adet { get; set; }
        public byte? gecikme_hes { get; set; }
        public byte? opsiyon_gun { get; set; }
        /// <summary>
        /// Date fields stay null when the column is NULL, so readers must check HasValue or use
        /// GetValueOrDefault before using them.
        /// </summary>
        public DateTime? evlilik_tarih { get; set; }
        public byte? cocuk_adet { get; set; }
        public byte? cinsiyet { get; set; }
        public Int16? gorevno { get; set; }
        public Int16? egitimno { get; set; }
        public Int16? referansno { get; set; }
        public byte? abone_bayi { get; set; }
        public Int16? bayi_adet { get; set; }
        public double? bayi_fiyat { get; set; }
        public Int16? kisi_adet { get; set; }
        public string aciklama { get; set; }
        public byte? calisma_yili { get; set; }
        public double? aylik_gelir { get; set; }
        public DateTime? giris_tarih { get; set; }
        public DateTime? cikis_tarih { get; set; }
        public double? is_gun { get; set; }
        public double? is_saat { get; set; }
        public double? mesai_gun { get; set; }
        public double? mesai_saat { get; set; }
        public double? mesai_gun_k { get; set; }
        public double? mesai_saat_k { get; set; }
        public DateTime? giris_saat { get; set; }
        public DateTime? cikis_saat { get; set; }
        /// <summary>
        /// ekleyen, duzelten and silen are Int16?, so their numbers must fit in -32768 to 32767,
        /// narrower than the int? carino.
        /// </summary>
        public Int16? ekleyen { get; set; }
        public DateTime? ekleme_tarih { get; set; }
        public Int16? duzelten { get; set; }
        public DateTime? duzeltme_tarih { get; set; }
        public Int16? silen { get; set; }
        public DateTime? silme_tarih { get; set; }
        public string epostaC { get; set; }
        public string vergi_no { get; set; }
        public byte? cari_fiyat { get; set; }
        public string vergi_daire { get; set; }
        public string vergi_dkodu { get; set; }
        #region Yeni Alanlar //5.04.2021

        /// <summary>
        /// Write(false) keeps Dapper.Contrib from sending this property in Insert or Update, so a
        /// value set here is not stored through this class; it is filled only when a query returns
        /// an adres1 column.
        /// </summary>
        [Write(false)]
        public string adres1 { get; set; }
        [Write(false)]
        public string cep_telefon { get; set; }
        [Write(false)]
        public string is_telefon { get; set; }
        [Write(false)]
        public string eposta { get; set; }
        /// <summary>
        /// These numbers are long? here but int? in tb_adres, so copying one into tb_adres needs a
        /// cast and the value must fit in int.
        /// </summary>
        [Write(false)]
        public long? ulkeno { get; set; }
        [Write(false)]
        public string ulke { get; set; }
        [Write(false)]
        public long? ilno { get; set; }
        [Write(false)]
        public string il { get; set; }
        [Write(false)]
        public long? ilceno { get; set; }
        [Write(false)]
        public string ilce { get; set; }
        #endregion
    }
}
