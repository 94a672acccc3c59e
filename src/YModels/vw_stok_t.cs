/*
 * Plain class holding subeno, stokno and six double? values, with no Table attribute unlike the
 * tb_ classes; nulls arrive for NULL columns.
 */
namespace ellefen.YModels
{
    public class vw_stok_t
    {
        public int? subeno { get; set; }
        public int? stokno { get; set; }
        public double? giren { get; set; }
        public double? cikan { get; set; }
        public double? kmiktar { get; set; }
        public double? giren_tut { get; set; }
        public double? cikan_tut { get; set; }
        public double? ktutar { get; set; }
    } 
}
