/*
 * Row shape for tb_adres used with Dapper.Contrib, whose Table attribute names the table for
 * insert, update and get calls. Each property is nullable, so a NULL column arrives as null
 * instead of a default.
 */
using Dapper.Contrib.Extensions;
using System;

namespace ellefen.YModels
{
    [Table("tb_adres")]
    public class tb_adres
    {
        /// <summary>
        /// Dapper matches columns to properties by name, so renaming a property needs the same
        /// column name or an alias in every query.
        /// </summary>
        public Int16? tablo { get; set; }
        public int? refno { get; set; }
        public Int16? sirano { get; set; }
        public string tanim { get; set; }
        public string sorumlu { get; set; }
        public int? subeno { get; set; }
        public int? ulkeno { get; set; }
        public int? ilno { get; set; }
        public int? ilceno { get; set; }
        public int? semtno { get; set; }
        public int? mahalleno { get; set; }
        public string cadde { get; set; }
        public string sokak { get; set; }
        public string site { get; set; }
        public string binano { get; set; }
        public string posta_kodu { get; set; }
        public string adres1 { get; set; }
        public string adres2 { get; set; }
        public string eposta { get; set; }
        public string web { get; set; }
        public string telefon_is { get; set; }
        public string telefon_cep { get; set; }
        public string telefon_ev { get; set; }
        public string faks { get; set; }
        public Int16? aitno_is { get; set; }
        public Int16? aitno_cep { get; set; }
        public Int16? aitno_ev { get; set; }
        public Int16? aitno_faks { get; set; }
        public string barkodu { get; set; }

        /// <summary>
        /// These five name strings sit beside the numeric ulkeno through mahalleno; without
        /// Write(false) Dapper.Contrib includes them in inserts and updates like every other
        /// property here.
        /// </summary>
        public string ulke { get; set; }
        public string il { get; set; }
        public string ilce { get; set; }
        public string semt { get; set; }
        public string mahalle { get; set; }
    }
}
